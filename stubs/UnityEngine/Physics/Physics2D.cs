// Stand-in for the engine's Physics2D: queries answered from the 2D colliders that exist.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Physics2D
    {
        public const int DefaultRaycastLayers = -5;

        /// <summary>The 2D colliders that a 3D ray meets, nearest first, up to the length of results.</summary>
        public static int GetRayIntersectionNonAlloc(Ray ray, RaycastHit2D[] results, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            List<RaycastHit2D> hits = new List<RaycastHit2D>();
            foreach (SceneData scene in SceneManager.LoadedScenes())
            {
                foreach (GameObject root in scene.m_roots.ToArray())
                {
                    foreach (Collider2D collider in root.GetComponentsInChildren<Collider2D>())
                    {
                        if (!collider.isActiveAndEnabled || (layerMask & (1 << collider.gameObject.layer)) == 0)
                            continue;
                        RaycastHit2D hit = new RaycastHit2D();
                        if (!collider.Intersect(ray, distance, out hit.m_Distance, out hit.m_Point, out hit.m_Normal))
                            continue;
                        hit.m_Collider = collider;
                        hits.Add(hit);
                    }
                }
            }
            hits.Sort((a, b) => a.m_Distance.CompareTo(b.m_Distance));
            int count = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < count; i++)
                results[i] = hits[i];
            return count;
        }
    }
}
