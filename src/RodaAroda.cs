using UnityEngine;

/// <summary>
/// Spins the object continuously about direction, at speed degrees per second scaled by each
/// component.
/// </summary>
public class RodaAroda : MonoBehaviour
{

    public Vector3 direction;

    public float speed;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        transform.Rotate(direction * (Time.deltaTime * speed));
    }
}
