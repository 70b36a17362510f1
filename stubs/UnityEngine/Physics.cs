// Stand-in for UnityEngine's physics: colliders (BoxCollider, CharacterController as a capsule),
// Rigidbody (state only, no integration), LayerMask, and Physics.Raycast / CheckCapsule, which
// test the enabled colliders of active scene objects geometrically.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Unity's Collider has no Distance method; here it is the one geometric test that Raycast and
    /// CheckCapsule use for every collider shape.
    /// </summary>
    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;

        /// <summary>World distance from the point to the collider, 0 inside it.</summary>
        internal abstract float Distance(Vector3 point);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override float Distance(Vector3 point)
        {
            var p = transform.InverseTransformPoint(point) - center;
            var closest = new Vector3(Mathf.Clamp(p.x, -size.x / 2, size.x / 2), Mathf.Clamp(p.y, -size.y / 2, size.y / 2), Mathf.Clamp(p.z, -size.z / 2, size.z / 2));
            return Vector3.Distance(point, transform.TransformPoint(closest + center));
        }
    }

    public class CharacterController : Collider
    {
        public float height = 2f;
        public float radius = 0.5f;

        /// <summary>
        /// The capsule here is always centred on the object's position. Unity's CharacterController
        /// has a center setting that shifts it, and this stub has none.
        /// </summary>
        internal override float Distance(Vector3 point)
        {
            var half = Vector3.up * Mathf.Max(0f, height / 2 - radius);
            return Mathf.Max(0f, Physics.SegmentDistance(point, transform.TransformPoint(-half), transform.TransformPoint(half)) - radius);
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public bool isKinematic;
        public bool useGravity = true;
        public bool detectCollisions = true;
    }

    public struct RaycastHit
    {
        public Collider collider;
        public Vector3 point;
        public float distance;
    }

    public static class LayerMask
    {
        static readonly Dictionary<string, int> layers = new Dictionary<string, int> { { "Default", 0 }, { "Tools", 20 } };
        public static int NameToLayer(string name) => layers.TryGetValue(name, out var i) ? i : -1;
    }

    public static class Physics
    {
        static IEnumerable<Collider> Colliders(int layerMask) => GameObject.all
            .Where(g => g.InScene && g.activeInHierarchy && (layerMask & (1 << g.layer)) != 0)
            .SelectMany(g => g.components.OfType<Collider>()).Where(c => c.enabled);

        internal static float SegmentDistance(Vector3 p, Vector3 a, Vector3 b)
        {
            var ab = b - a;
            var t = ab.magnitude < 1e-6f ? 0f : Mathf.Clamp01(Vector3.Dot(p - a, ab) / Vector3.Dot(ab, ab));
            return Vector3.Distance(p, a + ab * t);
        }

        /// <summary>The smallest value of a convex function on [lo, hi], and where it is.</summary>
        static float Minimum(Func<float, float> f, float lo, float hi, out float at)
        {
            for (int i = 0; i < 80; i++)
            {
                float m1 = lo + (hi - lo) / 3, m2 = hi - (hi - lo) / 3;
                if (f(m1) < f(m2)) hi = m2; else lo = m1;
            }
            at = (lo + hi) / 2;
            return f(at);
        }

        /// <summary>The nearest collider along the ray; one that the ray starts inside is not hit.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = -1)
        {
            hitInfo = default;
            var dir = direction.normalized;
            // This stub searches a ray only up to 10000 units. Unity's Raycast with the default
            // infinite maxDistance has no such limit.
            var max = Math.Min(maxDistance, 10000f);
            foreach (var c in Colliders(layerMask))
            {
                float F(float t) => c.Distance(origin + dir * t);
                if (F(0) <= 1e-4f || Minimum(F, 0, max, out var lo) > 1e-4f) continue;
                float hi = lo;
                lo = 0;
                for (int i = 0; i < 60; i++)
                {
                    var mid = (lo + hi) / 2;
                    if (F(mid) <= 1e-4f) hi = mid; else lo = mid;
                }
                if (hitInfo.collider == null || hi < hitInfo.distance)
                    hitInfo = new RaycastHit { collider = c, point = origin + dir * hi, distance = hi };
            }
            return hitInfo.collider != null;
        }

        public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask = -1) =>
            Colliders(layerMask).Any(c => Minimum(s => c.Distance(start + (end - start) * s), 0, 1, out _) <= radius);
    }
}
