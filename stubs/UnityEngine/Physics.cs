// Stand-in for the Unity engine (not the engine itself): colliders, rigidbodies, joints and ray/sphere casts against collider boxes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;

        // The stand-in's own settings: the box tested by casts, in the collider's local space.
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        internal virtual void GetLocalBox(out Vector3 boxCenter, out Vector3 boxSize) { boxCenter = center; boxSize = size; }
    }

    public class BoxCollider : Collider { }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;

        internal override void GetLocalBox(out Vector3 boxCenter, out Vector3 boxSize)
        {
            boxCenter = center;
            // A sphere collider is cast against as a cube with sides of twice the radius, which
            // also reaches its corners; Unity tests the sphere itself, so a cast that passes near
            // a corner hits here but not in Unity.
            boxSize = Vector3.one * (radius * 2);
        }
    }

    public class MeshCollider : Collider
    {
        public bool convex;

        // The bounds of the MeshFilter's mesh vertices, else the unit box.
        internal override void GetLocalBox(out Vector3 boxCenter, out Vector3 boxSize)
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            Vector3[] v = filter != null && filter.mesh != null ? filter.mesh.vertices : null;
            // A mesh collider is cast against as the box around its vertices, whether convex or
            // not; Unity tests the mesh's own surface, so a cast through an empty corner of that
            // box hits here but not in Unity.
            if (v == null || v.Length == 0) { base.GetLocalBox(out boxCenter, out boxSize); return; }
            Vector3 min = v[0], max = v[0];
            foreach (Vector3 p in v)
            {
                min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
                max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
            }
            boxCenter = (min + max) * 0.5f;
            boxSize = max - min;
        }
    }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
        FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public RigidbodyConstraints constraints;
        public float mass = 1;
        public float drag;

        /// <summary>
        /// Velocity changes at once, by force / mass times Time.deltaTime, so the change shows on
        /// the very next read. In Unity, the force is collected and applied during the next physics
        /// step, over the fixed time step.
        /// </summary>
        public void AddForce(Vector3 force) { velocity += force / mass * Time.deltaTime; }
    }

    public class Joint : Component
    {
        public Rigidbody connectedBody;
    }

    public class CharacterJoint : Joint
    {
        public bool enableProjection;
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity)
        {
            RaycastHit[] hits = Cast(ray, 0, maxDistance, false);
            hitInfo = hits.Length > 0 ? hits[0] : default;
            return hits.Length > 0;
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity) => Cast(ray, 0, maxDistance, true);

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity) =>
            Cast(new Ray(origin, direction), 0, maxDistance, true);

        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity)
        {
            RaycastHit[] hits = Cast(ray, radius, maxDistance, false);
            hitInfo = hits.Length > 0 ? hits[0] : default;
            return hits.Length > 0;
        }

        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = Mathf.Infinity) => Cast(ray, radius, maxDistance, true);

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Mathf.Infinity) =>
            Cast(new Ray(origin, direction), radius, maxDistance, true);

        // One physics step: every non-kinematic rigidbody on an active object moves by its velocity (less the
        // frozen axes), then drag slows it. No gravity, collisions or joints are simulated.
        internal static void Simulate(float deltaTime)
        {
            foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>())
            {
                Vector3 v = body.velocity;
                if ((body.constraints & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0;
                if ((body.constraints & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0;
                if ((body.constraints & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0;
                if (v != Vector3.zero) body.transform.position += v * deltaTime;
                body.velocity *= Mathf.Clamp01(1 - body.drag * deltaTime);
            }
        }

        // Collisions are not simulated, so there is nothing to ignore.
        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true) { }

        // Every enabled collider on an active object, as a box in its local space (inflated by the radius
        // for sphere casts); hits sorted by distance. A collider the cast starts inside of is left out,
        // except by the *All sphere cast, which reports it at distance 0 and point zero as the engine does.
        static RaycastHit[] Cast(Ray ray, float radius, float maxDistance, bool all)
        {
            var hits = new List<RaycastHit>();
            foreach (Collider col in Object.FindObjectsOfType<Collider>())
            {
                if (!col.enabled) continue;
                Transform t = col.transform;
                col.GetLocalBox(out Vector3 c, out Vector3 s);
                Vector3 o = t.InverseTransformPoint(ray.origin);
                Vector3 d = t.InverseTransformPoint(ray.origin + ray.direction) - o;
                // The radius in local units along each axis.
                Vector3 scale = new Vector3((t.TransformPoint(Vector3.right) - t.TransformPoint(Vector3.zero)).magnitude,
                    (t.TransformPoint(Vector3.up) - t.TransformPoint(Vector3.zero)).magnitude,
                    (t.TransformPoint(Vector3.forward) - t.TransformPoint(Vector3.zero)).magnitude);
                Vector3 half = s * 0.5f + new Vector3(radius / scale.x, radius / scale.y, radius / scale.z);

                float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
                int axis = -1; float side = 0;
                bool miss = false;
                for (int i = 0; i < 3 && !miss; i++)
                {
                    float oi = i == 0 ? o.x - c.x : i == 1 ? o.y - c.y : o.z - c.z;
                    float di = i == 0 ? d.x : i == 1 ? d.y : d.z;
                    float hi = i == 0 ? half.x : i == 1 ? half.y : half.z;
                    if (Math.Abs(di) < 1e-12f) { miss = Math.Abs(oi) > hi; continue; }
                    float t1 = (-hi - oi) / di, t2 = (hi - oi) / di;
                    float sgn = -1;
                    if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; sgn = 1; }
                    if (t1 > enter) { enter = t1; axis = i; side = sgn; }
                    if (t2 < exit) exit = t2;
                    if (enter > exit) miss = true;
                }
                if (miss || exit < 0) continue;

                var hit = new RaycastHit { collider = col };
                if (enter < 0 || axis < 0)
                {
                    if (!all || radius <= 0) continue;
                    hit.distance = 0;
                    hit.point = Vector3.zero;
                    hit.normal = -ray.direction;
                }
                else
                {
                    if (enter > maxDistance) continue;
                    Vector3 n = axis == 0 ? new Vector3(side, 0, 0) : axis == 1 ? new Vector3(0, side, 0) : new Vector3(0, 0, side);
                    hit.normal = t.TransformDirection(n).normalized;
                    hit.distance = enter;
                    hit.point = ray.GetPoint(enter) - hit.normal * radius;
                }
                hits.Add(hit);
            }
            // Both the RaycastAll and SphereCastAll overloads return their hits nearest first
            // here; Unity does not promise any order for these arrays.
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            if (!all && hits.Count > 1) hits.RemoveRange(1, hits.Count - 1);
            return hits.ToArray();
        }
    }
}
