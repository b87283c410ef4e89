// Stand-in for Unity's physics: colliders keep their shapes and raycasts test them (boxes and spheres, in each collider's local space); nothing is simulated.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public abstract class Collider : Component
    {
        internal static readonly List<Collider> s_All = new List<Collider>();
        protected Collider() { s_All.Add(this); }
        public bool enabled = true;
        public Vector3 center;
        internal abstract Vector3 LocalSize { get; }
        // Distance along a ray given in local space (direction not normalized, so t is the world distance); < 0 for a miss.
        internal abstract float LocalHit(Vector3 o, Vector3 d);

        // World-axis box around the collider; empty when disabled or inactive, as in Unity.
        public Bounds bounds
        {
            get
            {
                if (!enabled || !gameObject.activeInHierarchy) return default;
                var e = Vector3.Scale(LocalSize, transform.lossyScale) * 0.5f;
                var r = transform.rotation;
                Vector3 A(Vector3 v) => new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));
                return new Bounds(transform.TransformPoint(center), 2f * (A(r * new Vector3(e.x, 0, 0)) + A(r * new Vector3(0, e.y, 0)) + A(r * new Vector3(0, 0, e.z))));
            }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
        internal override Vector3 LocalSize => size;
        internal override float LocalHit(Vector3 o, Vector3 d)
        {
            float t0 = 0f, t1 = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float lo = center[i] - size[i] * 0.5f, hi = center[i] + size[i] * 0.5f;
                if (d[i] == 0f) { if (o[i] < lo || o[i] > hi) return -1f; continue; }
                float a = (lo - o[i]) / d[i], b = (hi - o[i]) / d[i];
                t0 = Math.Max(t0, Math.Min(a, b)); t1 = Math.Min(t1, Math.Max(a, b));
            }
            return t0 > 0f && t0 <= t1 ? t0 : -1f;
        }
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
        internal override Vector3 LocalSize => Vector3.one * (2f * radius);
        internal override float LocalHit(Vector3 o, Vector3 d)
        {
            var p = o - center;
            float a = Vector3.Dot(d, d), b = Vector3.Dot(p, d), c = Vector3.Dot(p, p) - radius * radius, disc = b * b - a * c;
            float t = disc < 0f ? -1f : (-b - MathF.Sqrt(disc)) / a;
            return t > 0f ? t : -1f;
        }
    }

    public struct RaycastHit
    {
        public Collider collider;
        public Vector3 point;
    }

    public static class Physics
    {
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results) => RaycastNonAlloc(ray, results, float.PositiveInfinity);
        // Hits of enabled colliders on active objects outside layer 2 (Ignore Raycast), in no particular order; a ray starting inside a collider does not hit it.
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance)
        {
            int n = 0;
            Collider.s_All.RemoveAll(c => c == null);
            foreach (var c in Collider.s_All)
            {
                if (n == results.Length) break;
                if (!c.enabled || c.gameObject == null || !c.gameObject.activeInHierarchy || c.gameObject.layer == 2) continue;
                var t = c.transform;
                var o = t.InverseTransformPoint(ray.origin);
                float d = c.LocalHit(o, t.InverseTransformPoint(ray.origin + ray.direction) - o);
                if (d >= 0f && d <= maxDistance) results[n++] = new RaycastHit { collider = c, point = ray.GetPoint(d) };
            }
            return n;
        }
        public static void Simulate(float step) { }
    }
}
