// Stand-in for the engine's UnityEngine.UI.GraphicRaycaster: finds the graphics of its canvas
// under a pointer, the one drawn last (on top) first.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        protected GraphicRaycaster()
        {
        }

        public override Camera eventCamera
        {
            get
            {
                Canvas canvas = GetComponent<Canvas>();
                return canvas != null ? canvas.worldCamera : null;
            }
        }

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Camera camera = eventCamera;
            Graphic[] graphics = GetComponentsInChildren<Graphic>();
            List<RaycastResult> hits = new List<RaycastResult>();
            for (int depth = 0; depth < graphics.Length; depth++)
            {
                Graphic graphic = graphics[depth];
                RectTransform rectTransform = graphic.rectTransform;
                if (!graphic.raycastTarget || !graphic.IsActive() || rectTransform == null)
                    continue;
                Vector3 worldPoint;
                if (!PointerOnPlane(camera, rectTransform, eventData.position, out worldPoint))
                    continue;
                Vector3 local = rectTransform.InverseTransformPoint(worldPoint);
                if (!rectTransform.rect.Contains(new Vector2(local.x, local.y)))
                    continue;
                RaycastResult result = new RaycastResult();
                result.gameObject = graphic.gameObject;
                result.module = this;
                result.distance = camera != null ? Vector3.Distance(camera.transform.position, worldPoint) : 0.0f;
                result.worldPosition = worldPoint;
                result.worldNormal = -rectTransform.forward;
                result.screenPosition = eventData.position;
                result.depth = depth;
                hits.Add(result);
            }
            // Children are drawn after their parents and later siblings after earlier ones.
            hits.Sort((a, b) => b.depth.CompareTo(a.depth));
            foreach (RaycastResult hit in hits)
            {
                RaycastResult result = hit;
                result.index = resultAppendList.Count;
                resultAppendList.Add(result);
            }
        }

        /// <summary>
        /// Where the pointer meets the plane of the element: on an overlay canvas the screen is
        /// the canvas, else the camera's ray through the pointer is cut with the element's plane.
        /// </summary>
        private static bool PointerOnPlane(Camera camera, RectTransform rectTransform, Vector2 screenPosition, out Vector3 worldPoint)
        {
            if (camera == null)
            {
                worldPoint = new Vector3(screenPosition.x, screenPosition.y, rectTransform.position.z);
                return true;
            }
            Ray ray = camera.ScreenPointToRay(screenPosition);
            Vector3 normal = rectTransform.forward;
            float facing = Vector3.Dot(ray.direction, normal);
            worldPoint = Vector3.zero;
            if (Mathf.Approximately(facing, 0.0f))
                return false;
            float distance = Vector3.Dot(rectTransform.position - ray.origin, normal) / facing;
            if (distance < 0.0f)
                return false;
            worldPoint = ray.origin + ray.direction * distance;
            return true;
        }
    }
}
