// Stand-in for the engine's UnityEngine.EventSystems.PhysicsRaycaster: casts the pointer's ray
// from the camera on its object into the 3D physics scene, nearest hit first.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    [RequireComponent(typeof(Camera))]
    public class PhysicsRaycaster : BaseRaycaster
    {
        protected const int kNoEventMaskSet = -1;

        [SerializeField]
        protected LayerMask m_EventMask = kNoEventMaskSet;

        protected PhysicsRaycaster()
        {
        }

        public override Camera eventCamera
        {
            get { return GetComponent<Camera>(); }
        }

        /// <summary>The layers whose objects may take pointer events.</summary>
        public LayerMask eventMask
        {
            get { return m_EventMask; }
            set { m_EventMask = value; }
        }

        /// <summary>The layers the ray may hit: the camera's culling mask and the event mask both.</summary>
        public int finalEventMask
        {
            get { return eventCamera != null ? eventCamera.cullingMask & m_EventMask : kNoEventMaskSet; }
        }

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Camera camera = eventCamera;
            if (camera == null)
                return;
            Ray ray = camera.ScreenPointToRay(eventData.position);
            float distance = camera.farClipPlane - camera.nearClipPlane;
            RaycastHit[] hits = new RaycastHit[16];
            int count = Physics.RaycastNonAlloc(ray, hits, distance, finalEventMask);
            while (count == hits.Length)
            {
                hits = new RaycastHit[hits.Length * 2];
                count = Physics.RaycastNonAlloc(ray, hits, distance, finalEventMask);
            }
            Array.Sort(hits, 0, count, Comparer<RaycastHit>.Create((a, b) => a.distance.CompareTo(b.distance)));
            for (int i = 0; i < count; i++)
            {
                RaycastHit hit = hits[i];
                RaycastResult result = new RaycastResult();
                result.gameObject = hit.collider.gameObject;
                result.module = this;
                result.distance = hit.distance;
                result.worldPosition = hit.point;
                result.worldNormal = hit.normal;
                result.screenPosition = eventData.position;
                result.index = resultAppendList.Count;
                resultAppendList.Add(result);
            }
        }
    }
}
