/*
 * Keeps a child camera from passing through terrain, river or ocean surfaces. It sphere-casts from
 * this object along one chosen local axis and moves the camera along that axis to just short of
 * the nearest tagged hit. With a hit the camera jumps there at once; with no hit it eases toward
 * maxDistance minus distanceFromWall. Update writes origin, direction and currentHitDistance,
 * which OnDrawGizmos reads to draw the probe sphere.
 */
using UnityEngine;

public class CameraWallPass : MonoBehaviour
{
    public float sphereRadius;
    public float maxDistance;
    public float movementSmoothness;
    public float distanceFromWall;
    public float directionMultiplier = -1;

    public bool xAxis, yAxis, zAxis;

    Vector3 origin;
    Vector3 direction;

    float currentHitDistance;

    Transform cam;
    Vector3 camDest;

    bool hitWall;

    void Start()
    {
        // The camera must be the first child, since every Update moves it in local space.
        cam = transform.GetChild(0);
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(origin + direction * currentHitDistance, sphereRadius);
    }

    void Update()
    {
        origin = transform.position;

        // The axis checks run z, then x, then y, so if several flags are set the last one wins the
        // direction. The default multiplier of -1 casts backward.
        if (zAxis)
            direction = transform.forward * directionMultiplier;

        if (xAxis)
            direction = transform.right * directionMultiplier;

        if (yAxis)
            direction = transform.up * directionMultiplier;

        RaycastHit[] hits = Physics.SphereCastAll(origin, sphereRadius, direction, maxDistance);
        // Negative infinity marks that no tagged hit has been seen yet. float.IsInfinity is true
        // for it, so the first tagged hit is always taken.
        float currentDist = Mathf.NegativeInfinity;

        if (hits != null)
        {
            for (int i = 0; i < hits.Length; i++)
            {
                if (hits[i].transform.CompareTag("Terrain") || hits[i].transform.CompareTag("River") || hits[i].transform.CompareTag("Ocean"))
                {
                    if (float.IsInfinity(currentDist))
                    {
                        currentDist = hits[i].distance;
                    }
                    else if (currentDist > hits[i].distance)
                    {
                        currentDist = hits[i].distance;
                    }
                }
            }
        }

        if (!float.IsInfinity(currentDist))
        {
            hitWall = true;
            // Worked example on z: a hit at 10 with distanceFromWall 1 gives currentHitDistance 9;
            // with localPosition.z 2, camDest.z is (9 - 2) * -1 = -7.
            currentHitDistance = currentDist - distanceFromWall;

            if (zAxis)
                camDest.z = (currentHitDistance - transform.localPosition.z) * directionMultiplier;

            if (xAxis)
                camDest.x = (currentHitDistance - transform.localPosition.x) * directionMultiplier;

            if (yAxis)
                camDest.y = (currentHitDistance - transform.localPosition.y) * directionMultiplier;
        }
        else
        {
            hitWall = false;
            currentHitDistance = maxDistance - distanceFromWall;

            if (zAxis)
                camDest.z = (currentHitDistance - transform.localPosition.z) * directionMultiplier;

            if (xAxis)
                camDest.x = (currentHitDistance - transform.localPosition.x) * directionMultiplier;

            if (yAxis)
                camDest.y = (currentHitDistance - transform.localPosition.y) * directionMultiplier;
        }

        // The axes not being driven keep the camera's current local values, so only the chosen
        // axis moves.
        if (zAxis)
            camDest.x = cam.transform.localPosition.x;

        if (zAxis)
            camDest.y = cam.transform.localPosition.y;

        if (xAxis)
            camDest.z = cam.transform.localPosition.z;

        if (xAxis)
            camDest.y = cam.transform.localPosition.y;

        if (yAxis)
            camDest.x = cam.transform.localPosition.x;

        if (yAxis)
            camDest.z = cam.transform.localPosition.z;

        // Snapping on a hit stops the camera from easing through the wall. The free case moves a
        // fraction deltaTime * movementSmoothness of the gap each frame, e.g. 0.02 * 5 = 10%.
        if (hitWall)
            cam.transform.localPosition = camDest;
        else
            cam.transform.localPosition = Vector3.Lerp(cam.transform.localPosition, camDest, Time.deltaTime * movementSmoothness);
    }
}
