/*
 * Keeps each listed building sitting on terrain or ocean. Every frame it casts a ray down onto the
 * building and moves it to the nearest tagged hit point.
 */
using UnityEngine;

public class PlaceableExtraConstructionAdjustment : MonoBehaviour
{
    private PlaceableObject pobject;

    public Transform[] buildings;

    private RaycastHit[] hits;
    private float currentDist;

    void Start()
    {
        pobject = GetComponent<PlaceableObject>();
    }

    void Update()
    {
        // This component follows the PlaceableObject's enabled state, so it stops updating once
        // that component is disabled.
        enabled = pobject.enabled;

        for (int i = 0; i < buildings.Length; i++)
        {
            hits = null;
            currentDist = Mathf.Infinity;

            // The ray starts 500 units above the building's current position, so surfaces higher
            // than that are missed.
            hits = Physics.RaycastAll(new Ray(buildings[i].position + Vector3.up * 500, Vector3.down));

            if (hits != null)
            {
                for (int j = 0; j < hits.Length; j++)
                {
                    if (hits[j].transform.CompareTag("Terrain") || hits[j].transform.CompareTag("Ocean"))
                    {
                        if (float.IsInfinity(currentDist))
                        {
                            buildings[i].position = hits[j].point;
                            currentDist = hits[j].distance;
                        }
                        else if (currentDist > hits[j].distance)
                        {
                            buildings[i].position = hits[j].point;
                            currentDist = hits[j].distance;
                        }
                    }
                }
            }
        }
    }
}
