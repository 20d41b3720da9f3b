/*
 * Two event-system raycasters, one for 2D and one for 3D physics, that reuse a cached hit array
 * instead of allocating new hits on every pointer raycast. Each builds a ray from the event camera
 * through the pointer position, limited to the camera's far minus near clip distance. Each turns
 * every hit into a RaycastResult appended after whatever earlier raycasters added. The 2D version
 * takes sorting layer and order from a SpriteRenderer on the hit object. The 3D version sorts hits
 * nearest first and leaves sorting fields at zero. Both arrays start at 16 entries.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;


namespace Engine.UI
{
    [RequireComponent(typeof(Camera))]
    [AddComponentMenu("Event/Physics 2D Raycaster NoAlloc")]
    public class Phhysics2DRaycasterNoAlloc : Physics2DRaycaster
    {
        const int c_cachedResultsArrayStartSize = 16;

        RaycastHit2D[] m_cachedResultsArray = new RaycastHit2D[c_cachedResultsArrayStartSize];

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            // Without an event camera there is no ray to build, so nothing is appended.
            if (eventCamera == null)
                return;

            var ray = eventCamera.ScreenPointToRay(eventData.position);
            // The ray length is the depth of the camera's clip range. For example, near 0.3 and
            // far 1000 give 999.7.
            float dist = eventCamera.farClipPlane - eventCamera.nearClipPlane;
            int results = Physics2D.GetRayIntersectionNonAlloc(ray, m_cachedResultsArray, dist, finalEventMask);
            if (results > m_cachedResultsArray.Length)
            {
                int newSize = results * 2;
                m_cachedResultsArray = new RaycastHit2D[newSize];
                results = Physics2D.GetRayIntersectionNonAlloc(ray, m_cachedResultsArray, dist, finalEventMask);
            }

            // No hits leaves resultAppendList unchanged.
            if (results != 0)
            {
                for (int i = 0, imax = results; i < imax; ++i)
                {
                    // A SpriteRenderer is optional. Without one, sortingLayer and sortingOrder are
                    // left at 0.
                    var sr = m_cachedResultsArray[i].collider.gameObject.GetComponent<SpriteRenderer>();
                    // Distance is measured from the camera to the hit object's transform position,
                    // not to the hit point. index continues from the list's current count, so
                    // results from several raycasters stay numbered in order.
                    var result = new RaycastResult
                    {
                        gameObject = m_cachedResultsArray[i].collider.gameObject,
                        module = this,
                        distance = Vector3.Distance(eventCamera.transform.position, m_cachedResultsArray[i].transform.position),
                        worldPosition = m_cachedResultsArray[i].point,
                        worldNormal = m_cachedResultsArray[i].normal,
                        screenPosition = eventData.position,
                        index = resultAppendList.Count,
                        sortingLayer = sr != null ? sr.sortingLayerID : 0,
                        sortingOrder = sr != null ? sr.sortingOrder : 0
                    };

                    resultAppendList.Add(result);
                }
            }
        }
    }

    [RequireComponent(typeof(Camera))]
    [AddComponentMenu("Event/Physics Raycaster NoAlloc")]
    public class PhysicsRaycasterNoAlloc : PhysicsRaycaster
    {
        const int c_cachedResultsArrayStartSize = 16;

        RaycastHit[] m_cachedResultsArray = new RaycastHit[c_cachedResultsArrayStartSize];

        /// <summary>
        /// Created once and reused for every sort in Raycast.
        /// </summary>
        RaycastSortComparer m_raycastComparer = new RaycastSortComparer();

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            if (eventCamera == null)
                return;

            var ray = eventCamera.ScreenPointToRay(eventData.position);
            float dist = eventCamera.farClipPlane - eventCamera.nearClipPlane;
            int results = Physics.RaycastNonAlloc(ray, m_cachedResultsArray, dist, finalEventMask);
            if (results > m_cachedResultsArray.Length)
            {
                int newSize = results * 2;
                m_cachedResultsArray = new RaycastHit[newSize];
                results = Physics.RaycastNonAlloc(ray, m_cachedResultsArray, dist, finalEventMask);
            }

            // Only the first results entries are sorted. Entries past that point are left over
            // from earlier calls and are never read.
            if (results > 1)
            {
                Array.Sort(m_cachedResultsArray, 0, results, m_raycastComparer);
            }

            if (results != 0)
            {
                for (int i = 0, imax = results; i < imax; ++i)
                {
                    // Unlike the 2D raycaster, this uses the hit's own distance along the ray, and
                    // sorting layer and order are always 0.
                    var result = new RaycastResult
                    {
                        gameObject = m_cachedResultsArray[i].collider.gameObject,
                        module = this,
                        distance = m_cachedResultsArray[i].distance,
                        worldPosition = m_cachedResultsArray[i].point,
                        worldNormal = m_cachedResultsArray[i].normal,
                        screenPosition = eventData.position,
                        index = resultAppendList.Count,
                        sortingLayer = 0,
                        sortingOrder = 0
                    };

                    resultAppendList.Add(result);
                }
            }
        }

        /// <summary>
        /// Orders hits by ascending distance, so the nearest hit comes first in the appended
        /// results.
        /// </summary>
        class RaycastSortComparer : IComparer<RaycastHit>
        {
            public int Compare(RaycastHit x, RaycastHit y)
            {
                return x.distance.CompareTo(y.distance);
            }
        }
    }
}
