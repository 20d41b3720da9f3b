// Stand-in for the engine's UnityEngine.EventSystems.RaycastResult: one hit that a raycaster
// found under a pointer, as the game's raycasters fill it in.
namespace UnityEngine.EventSystems
{
    public struct RaycastResult
    {
        public GameObject gameObject;
        public BaseRaycaster module;
        public float distance;
        public float index;
        public int sortingLayer;
        public int sortingOrder;
        public Vector3 worldPosition;
        public Vector3 worldNormal;
        public Vector2 screenPosition;
    }
}
