// Stand-in for the engine's UnityEngine.EventSystems.Physics2DRaycaster: casts the pointer's ray
// from the camera on its object into the 2D physics scene.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    [RequireComponent(typeof(Camera))]
    public class Physics2DRaycaster : PhysicsRaycaster
    {
        protected Physics2DRaycaster()
        {
        }

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Camera camera = eventCamera;
            if (camera == null)
                return;
            Ray ray = camera.ScreenPointToRay(eventData.position);
            float distance = camera.farClipPlane - camera.nearClipPlane;
            RaycastHit2D[] hits = new RaycastHit2D[16];
            int count = Physics2D.GetRayIntersectionNonAlloc(ray, hits, distance, finalEventMask);
            while (count == hits.Length)
            {
                hits = new RaycastHit2D[hits.Length * 2];
                count = Physics2D.GetRayIntersectionNonAlloc(ray, hits, distance, finalEventMask);
            }
            for (int i = 0; i < count; i++)
            {
                RaycastHit2D hit = hits[i];
                SpriteRenderer spriteRenderer = hit.collider.gameObject.GetComponent<SpriteRenderer>();
                RaycastResult result = new RaycastResult();
                result.gameObject = hit.collider.gameObject;
                result.module = this;
                result.distance = Vector3.Distance(camera.transform.position, hit.transform.position);
                result.worldPosition = hit.point;
                result.worldNormal = hit.normal;
                result.screenPosition = eventData.position;
                result.index = resultAppendList.Count;
                result.sortingLayer = spriteRenderer != null ? spriteRenderer.sortingLayerID : 0;
                result.sortingOrder = spriteRenderer != null ? spriteRenderer.sortingOrder : 0;
                resultAppendList.Add(result);
            }
        }
    }
}
