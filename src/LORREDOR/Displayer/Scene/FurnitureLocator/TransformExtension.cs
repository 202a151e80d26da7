using UnityEngine;
using System.Collections.Generic;

namespace LORREDOR.Displayer.Scene.FurnitureLocator
{
    /// <summary>
    /// Transform specific extension functionnalities
    /// </summary>
    public static class TransformExtension
    {
        /// <summary>
        /// Reference all transform children renderer bounds returns true if any enabled in hierarchy
        /// </summary>
        /// <param name="t"></param>
        /// <param name="bounds"></param>
        /// <returns></returns>
        public static bool ActiveMeshRendererBounds(this Transform t, out Bounds bounds)
        {
            // Includes t's own renderers. By default, renderers on inactive GameObjects are
            // skipped.
            Renderer[] renderers = t.GetComponentsInChildren<Renderer>();
            bounds = new Bounds();
            bool result = false;
            // on fait la union entre toutes les boite englobante actuellement affiche
            for (int i = 0; i < renderers.Length; ++i)
            {
                if (renderers[i].enabled)
                {
                    if (result)
                    {
                        bounds.Encapsulate(renderers[i].bounds);
                    }
                    else
                    {
                        // The first enabled renderer seeds the union. Encapsulating into the
                        // default Bounds would pull in the world origin.
                        bounds = renderers[i].bounds;
                    }
                    result = true;
                }
            }
            // When this is false, bounds is the zero-sized default at the origin.
            return result;
        }

        /// <summary>
        /// Retreive every children with in there parents a specific token
        /// </summary>
        /// <param name="root"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static List<Transform> ChildrenByName(this Transform root, string name)
        {
            // Queue
            Queue<Transform> queue = new Queue<Transform>();
            // Breadth-first, with root included. Results come in that order.
            List<Transform> results = new List<Transform>();
            queue.Enqueue(root);
            while (queue.Count > 0)
            {
                Transform t = queue.Dequeue();
                // Only the transform name is lower-cased, so pass name in lower case. An empty
                // name matches every transform.
                if (t.name.ToLower().Contains(name))
                {
                    results.Add(t);
                }
                // for each child of queued transform we enqueues it
                for (int i = 0; i < t.childCount; ++i)
                {
                    queue.Enqueue(t.GetChild(i));
                }
            }
            return results;
        }
    }
}
