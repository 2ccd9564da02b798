/*
 * Samples chained cubic Bézier curves through control point transforms into the attached
 * LineRenderer each frame, in edit mode too. Start fixes the curve count once, Update redraws from
 * the transforms' current positions and logs any exception, and the static helpers sample one
 * curve from plain vectors.
 */
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
[ExecuteInEditMode]
public class Bezier : MonoBehaviour
{
    public Transform[] controlPoints;
    public LineRenderer lineRenderer;

    private int curveCount = 0;
    private int layerOrder = 0;
    private int SEGMENT_COUNT = 50;

    private void Start()
    {
        if (!lineRenderer)
            lineRenderer = GetComponent<LineRenderer>();
        lineRenderer.sortingLayerID = layerOrder;
        // Needs 3n+1 points for n curves; e.g. 7 points give 2 curves, and leftover points are
        // ignored (6 points give 1).
        curveCount = (controlPoints.Length - 1) / 3;
    }

    private void Update()
    {
        try
        {
            DrawCurve();
        }
        catch (System.Exception e) { Debug.LogError(e); }
    }

    private void DrawCurve()
    {
        for (int j = 0; j < curveCount; j++)
        {
            // Starting at i = 1 makes t run from 1/50 to 1, so a curve's t = 0 point is left to
            // the previous curve's end; curve j fills indices j*50 to j*50+49, e.g. j = 1, i = 1
            // writes index 50.
            for (int i = 1; i <= SEGMENT_COUNT; i++)
            {
                float t = i / (float)SEGMENT_COUNT;
                // Curves share endpoints: curve 1 reads points 3 to 6, its first point being curve
                // 0's last.
                int nodeIndex = j * 3;
                Vector3 point = CalculateCubicBezierPoint(t, controlPoints[nodeIndex].position, controlPoints[nodeIndex + 1].position, controlPoints[nodeIndex + 2].position, controlPoints[nodeIndex + 3].position);
                // Growing positionCount before each write keeps the index in range; it ends at
                // curveCount*50.
                lineRenderer.positionCount = ((j * SEGMENT_COUNT) + i);
                lineRenderer.SetPosition((j * SEGMENT_COUNT) + (i - 1), point);
            }
        }
    }

    /// <summary>
    /// Only pos[0..3] are read since the curve count is 1; a fractional count such as 10.5 gives 10
    /// points with t up to 10/10.5.
    /// </summary>
    public static Vector3[] GetDrawVector3s(float SEGMENT_COUNT, Vector3[] pos)
    {
        float curveCount = 1f;

        var positions = new Vector3[(int)SEGMENT_COUNT];

        for (int j = 0; j < curveCount; j++)
        {
            for (int i = 1; i <= SEGMENT_COUNT; i++)
            {
                float t = i / SEGMENT_COUNT;
                int nodeIndex = j * 3;
                Vector3 point = CalculateCubicBezierPoint(t, pos[nodeIndex], pos[nodeIndex + 1], pos[nodeIndex + 2], pos[nodeIndex + 3]);
                positions[j * (int)SEGMENT_COUNT + (i - 1)] = point;
            }
        }
        return positions;
    }

    /*
        B(t) = (1-t)^3P0 + 3(1-t)^2tP1 +3(1-t)t^2P2 + t^3P3, t ∈[0,1]
    */
    public static Vector3 CalculateCubicBezierPoint(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
    {
        // Expands B(t) with u = 1 - t; at t = 0.5 the four weights are 0.125, 0.375, 0.375 and
        // 0.125.
        float u = 1 - t;
        float tt = t * t;
        float uu = u * u;
        float uuu = uu * u;
        float ttt = tt * t;

        Vector3 p = uuu * p0; //first term
        p += 3 * uu * t * p1; //second term
        p += 3 * u * tt * p2; //third term
        p += ttt * p3; //fourth term

        return p;
    }
}
