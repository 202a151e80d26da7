// Stand-in for the Unity engine: Collider, MeshCollider, RaycastHit and Physics.Raycast (a real ray test against mesh colliders).
namespace UnityEngine
{
    public partial class Collider : Component
    {
        public Collider() { }
        public bool enabled { get; set; } = true;
    }

    public partial class MeshCollider : Collider
    {
        public MeshCollider() { }
        public Mesh sharedMesh { get; set; }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            float best = maxDistance;
            bool found = false;
            // Only MeshCollider components are tested, triangle by triangle; Unity's
            // Physics.Raycast also hits box, sphere, capsule and other colliders.
            foreach (var c in Object.FindObjectsOfType<MeshCollider>())
            {
                Mesh mesh = c.sharedMesh;
                if (!c.enabled || mesh == null) continue;
                Matrix4x4 toWorld = c.transform.localToWorldMatrix;
                Vector3[] v = mesh.vertices;
                int[] t = mesh.triangles;
                for (int i = 0; i + 2 < t.Length; i += 3)
                {
                    if (!Intersect(ray, toWorld.MultiplyPoint3x4(v[t[i]]), toWorld.MultiplyPoint3x4(v[t[i + 1]]),
                            toWorld.MultiplyPoint3x4(v[t[i + 2]]), out float d) || d > best) continue;
                    best = d;
                    found = true;
                    hitInfo = new RaycastHit { collider = c, distance = d, point = ray.origin + ray.direction * d };
                }
            }
            return found;
        }

        // Moller-Trumbore; like Unity's mesh colliders, only front faces (clockwise seen from the ray) are hit.
        private static bool Intersect(Ray ray, Vector3 a, Vector3 b, Vector3 c, out float distance)
        {
            distance = 0f;
            Vector3 e1 = b - a, e2 = c - a, p = Vector3.Cross(ray.direction, e2);
            float det = Vector3.Dot(e1, p);
            if (det < 1e-12f) return false;
            float inv = 1f / det;
            Vector3 s = ray.origin - a;
            float u = Vector3.Dot(s, p) * inv;
            if (u < 0f || u > 1f) return false;
            Vector3 q = Vector3.Cross(s, e1);
            float w = Vector3.Dot(ray.direction, q) * inv;
            if (w < 0f || u + w > 1f) return false;
            distance = Vector3.Dot(e2, q) * inv;
            return distance >= 0f;
        }
    }
}
