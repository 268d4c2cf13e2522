// Stand-in for UnityEngine's physics queries: rays hit sphere colliders, nothing else (no physics engine here).
using System;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        public Transform transform => collider != null ? collider.transform : null;
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
        public virtual bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { hitInfo = default; return false; }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        float WorldRadius { get { var s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))); } }
        public override Bounds bounds => new Bounds(transform.TransformPoint(center), Vector3.one * (2 * WorldRadius));
        public override bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            if (!enabled || !gameObject.activeInHierarchy) return false;
            Vector3 c = transform.TransformPoint(center), oc = ray.origin - c, d = ray.direction;
            float r = WorldRadius, b = Vector3.Dot(oc, d), q = Vector3.Dot(oc, oc) - r * r, disc = b * b - q;
            if (disc < 0) return false;
            // A ray that starts inside the sphere reports its exit point here, whereas Unity's
            // raycasts do not detect colliders that contain the ray origin.
            float s = (float)Math.Sqrt(disc), t = -b - s;
            if (t < 0) t = -b + s;
            if (t < 0 || t > maxDistance) return false;
            var p = ray.GetPoint(t);
            hitInfo = new RaycastHit { point = p, distance = t, normal = (p - c).normalized, collider = this };
            return true;
        }
    }

    public static class LayerMask
    {
        static readonly string[] s_layers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Interaction" };
        public static int NameToLayer(string layerName) => Array.IndexOf(s_layers, layerName) is int i && i >= 0 && layerName != "" ? i : -1;
    }

    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity)
        {
            hitInfo = default;
            bool any = false;
            var ray = new Ray(origin, direction);
            // No layer mask is applied, so colliders on the Ignore Raycast layer are hit too,
            // unlike Unity's default raycast mask.
            foreach (Collider c in Object.FindObjectsOfType(typeof(Collider)))
                if (c.Raycast(ray, out var h, maxDistance) && (!any || h.distance < hitInfo.distance)) { hitInfo = h; any = true; }
            return any;
        }
    }
}
