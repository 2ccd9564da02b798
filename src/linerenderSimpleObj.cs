/*
 * Runs in the editor too, drawing the LineRenderer through this object's children in order.
 * makePermanentLocal chooses whether the points are in local or world space.
 */
using UnityEngine;

[ExecuteInEditMode]
public class linerenderSimpleObj : MonoBehaviour
{
    public bool makePermanentLocal;
    LineRenderer lineRenderer;
    // Use this for initialization
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if (makePermanentLocal)
        {
            // positionCount follows the child count each frame. In local mode, the points move
            // with this object's transform.
            if (lineRenderer != null)
            {
                lineRenderer.positionCount = transform.childCount;
                lineRenderer.useWorldSpace = false;
                for (int i = 0; i < transform.childCount; i++)
                {
                    lineRenderer.SetPosition(i, transform.GetChild(i).localPosition);
                }
            }
            else {
                // The renderer is fetched lazily, so the line only updates from the frame after it
                // is found.
                lineRenderer = GetComponent<LineRenderer>();
            }
        }
        else {
            if (lineRenderer != null)
            {
                lineRenderer.positionCount = transform.childCount;
                lineRenderer.useWorldSpace = true;
                for (int i = 0; i < transform.childCount; i++)
                {
                    lineRenderer.SetPosition(i, transform.GetChild(i).position);
                }
            }
            else {
                lineRenderer = GetComponent<LineRenderer>();
            }
        }
    }
}
