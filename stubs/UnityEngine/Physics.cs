// Stand-in for the game engine's colliders and ray casts (the project's own physics runs on its Bullet layer).
// Box colliders keep their size, centre and trigger flag; Physics.Raycast tests the ray analytically against the
// enabled box colliders of the active objects, in their transforms, and reports the nearest hit.

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        /// <summary>The distance along the ray to the collider's surface, with the surface normal there.</summary>
        internal virtual bool Intersect(Ray ray, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            return false;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override bool Intersect(Ray ray, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            Matrix4x4 toLocal = transform.worldToLocalMatrix;
            Vector3 origin = toLocal.MultiplyPoint3x4(ray.origin);
            Vector3 dir = toLocal.MultiplyVector(ray.direction);
            Vector3 min = center - size * 0.5f, max = center + size * 0.5f;
            float tNear = float.NegativeInfinity, tFar = float.PositiveInfinity;
            int axis = -1;
            float sign = 0f;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(dir[i]) < 1e-12f)
                {
                    if (origin[i] < min[i] || origin[i] > max[i]) return false;
                    continue;
                }
                float t1 = (min[i] - origin[i]) / dir[i], t2 = (max[i] - origin[i]) / dir[i];
                float entrySign = -1f;
                if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; entrySign = 1f; }
                if (t1 > tNear) { tNear = t1; axis = i; sign = entrySign; }
                if (t2 < tFar) tFar = t2;
                if (tNear > tFar || tFar < 0f) return false;
            }
            if (tNear < 0f) return false;
            Vector3 localHit = origin + dir * tNear;
            distance = Vector3.Distance(ray.origin, transform.localToWorldMatrix.MultiplyPoint3x4(localHit));
            var localNormal = Vector3.zero;
            if (axis >= 0) localNormal[axis] = sign;
            normal = transform.rotation * localNormal;
            return true;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        public Transform transform => collider != null ? collider.transform : null;
    }

    public static class Physics
    {
        const int IgnoreRaycastLayer = 2;

        /// <summary>The nearest hit of the ray with the enabled colliders (triggers too) outside the Ignore Raycast layer.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit();
            float best = Mathf.Infinity;
            bool found = false;
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled || c.gameObject.layer == IgnoreRaycastLayer) continue;
                if (!c.Intersect(ray, out float distance, out Vector3 normal) || distance > best) continue;
                best = distance;
                found = true;
                hitInfo = new RaycastHit { point = ray.GetPoint(distance), normal = normal, distance = distance, collider = c };
            }
            return found;
        }
    }
}
