// Stand-in for the engine's UnityEngine.EventSystems.PhysicsRaycaster: the base of a raycaster
// that finds the 3D physics objects under a pointer, seen through the camera on its object. The
// game's own raycaster does the cast; this part keeps the layers that may take pointer events.
namespace UnityEngine.EventSystems
{
    [RequireComponent(typeof(Camera))]
    public abstract class PhysicsRaycaster : BaseRaycaster
    {
        private const int c_everyLayer = -1;

        [SerializeField]
        protected LayerMask m_EventMask = c_everyLayer;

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
            get { return eventCamera != null ? eventCamera.cullingMask & m_EventMask : c_everyLayer; }
        }
    }
}
