using UnityEngine;

namespace LORREDOR.Collision
{
    /// <summary>
    /// Intersection of a ray (half-line) with an axis-aligned box, by the slab method.
    /// </summary>
    public static class Ray3AABB3Intersection
    {
        /// <summary>
        /// Does the ray hit the box [min, max]?
        /// </summary>
        public static bool Test(EisemannRay ray, Vector3 min, Vector3 max)
        {
            float tEnter, tExit;
            return Clip(ray, min, max, out tEnter, out tExit);
        }

        /// <summary>
        /// Does the ray hit the box [min, max]? If so, intersection is the point where the ray enters the box
        /// (the ray origin if it starts inside).
        /// </summary>
        public static bool Get(EisemannRay ray, Vector3 min, Vector3 max, out Vector3 intersection)
        {
            float tEnter, tExit;
            if (!Clip(ray, min, max, out tEnter, out tExit))
            {
                intersection = Vector3.zero;
                return false;
            }
            intersection = new Vector3(ray.x + tEnter * ray.i, ray.y + tEnter * ray.j, ray.z + tEnter * ray.k);
            return true;
        }

        /// <summary>
        /// Does the ray hit the box [min, max]? If so, t is the ray parameter where it enters the box (0 if it starts inside).
        /// </summary>
        public static bool Get(EisemannRay ray, Vector3 min, Vector3 max, out float t)
        {
            float tExit;
            if (!Clip(ray, min, max, out t, out tExit))
            {
                t = 0f;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Every ray starts with the interval [0, +infinity), so hits behind the origin are ignored
        /// and tEnter stays 0 when the origin is inside the box. Each axis can only narrow this
        /// interval. &amp;&amp; stops at the first axis that empties it.
        /// </summary>
        private static bool Clip(EisemannRay ray, Vector3 min, Vector3 max, out float tEnter, out float tExit)
        {
            tEnter = 0f;
            tExit = float.PositiveInfinity;
            return ClipAxis(ray.x, ray.i, min.x, max.x, ref tEnter, ref tExit)
                && ClipAxis(ray.y, ray.j, min.y, max.y, ref tEnter, ref tExit)
                && ClipAxis(ray.z, ray.k, min.z, max.z, ref tEnter, ref tExit);
        }

        private static bool ClipAxis(float origin, float direction, float min, float max, ref float tEnter, ref float tExit)
        {
            // float.Epsilon is the smallest positive float, so only zero or subnormal components
            // take this branch. Any other component is divided below.
            if (Mathf.Abs(direction) < float.Epsilon)
            {
                // parallel to the slab: inside it or never
                return origin >= min && origin <= max;
            }
            float t0 = (min - origin) / direction;
            float t1 = (max - origin) / direction;
            // A negative direction reaches max before min, so the pair is swapped to keep t0 as
            // the entry.
            if (t0 > t1)
            {
                float swap = t0;
                t0 = t1;
                t1 = swap;
            }
            // Intersect with the interval of the earlier axes. The latest entry and the earliest
            // exit win.
            if (t0 > tEnter)
            {
                tEnter = t0;
            }
            if (t1 < tExit)
            {
                tExit = t1;
            }
            // Example: origin 0, direction 2, slab [4, 6] gives t0 = 2, t1 = 3. With tEnter 0 and
            // tExit infinity so far, the interval becomes [2, 3].
            return tEnter <= tExit;
        }
    }
}
