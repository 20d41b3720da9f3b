// Stand-in for the engine's Camera. Plain: there is no display or GPU; a camera keeps its settings,
// computes its view and projection from its transform and settings, maps between world, viewport
// and screen points, keeps the command buffers attached to it, and, when rendered, sends its
// scripts the render messages (OnPreCull, OnPreRender, OnPostRender, OnRenderImage), and the
// scripts of the renderers it sees OnWillRenderObject, with Camera.current set, running its
// command buffers in between.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public partial class Camera : Behaviour
    {
        private static Camera s_current;

        static Camera()
        {
            EngineLoop.s_renderCameras = RenderAll;
        }

        private readonly Dictionary<CameraEvent, List<CommandBuffer>> m_commandBuffers = new Dictionary<CameraEvent, List<CommandBuffer>>();
        private bool m_hasProjectionMatrix;
        private Matrix4x4 m_projectionMatrix;
        private Rect m_rect = new Rect(0.0f, 0.0f, 1.0f, 1.0f);

        public float fieldOfView { get; set; } = 60.0f;

        public float nearClipPlane { get; set; } = 0.3f;

        public float farClipPlane { get; set; } = 1000.0f;

        public float depth { get; set; }

        public int cullingMask { get; set; } = -1;

        public CameraClearFlags clearFlags { get; set; }

        public Color backgroundColor { get; set; }

        public RenderingPath renderingPath { get; set; }

        /// <summary>The path the camera renders with: the one it is set to.</summary>
        public RenderingPath actualRenderingPath => renderingPath;

        public bool hdr { get; set; }

        public bool useOcclusionCulling { get; set; }

        public DepthTextureMode depthTextureMode { get; set; }

        /// <summary>The texture the camera renders to; null for the screen.</summary>
        public RenderTexture targetTexture { get; set; }

        /// <summary>The camera rendering now; null outside a camera's render.</summary>
        public static Camera current
        {
            get { return s_current; }
        }

        /// <summary>The enabled cameras of the loaded scenes, in the order they render (by depth).</summary>
        internal static Camera[] AllCameras
        {
            get
            {
                List<Camera> cameras = new List<Camera>(FindObjectsOfType<Camera>());
                cameras.RemoveAll(camera => !camera.isActiveAndEnabled);
                // A stable sort keeps the scene order for cameras of equal depth.
                List<KeyValuePair<int, Camera>> ordered = new List<KeyValuePair<int, Camera>>();
                for (int i = 0; i < cameras.Count; i++)
                    ordered.Add(new KeyValuePair<int, Camera>(i, cameras[i]));
                ordered.Sort((a, b) => a.Value.depth != b.Value.depth ? a.Value.depth.CompareTo(b.Value.depth) : a.Key.CompareTo(b.Key));
                return ordered.ConvertAll(p => p.Value).ToArray();
            }
        }

        #region Viewport

        /// <summary>The viewport as a share of the target (0..1).</summary>
        public Rect rect
        {
            get { return m_rect; }
            set { m_rect = value; }
        }

        /// <summary>The viewport in pixels of the target.</summary>
        private Rect PixelRect
        {
            get
            {
                float xMin = Mathf.Clamp01(m_rect.xMin);
                float yMin = Mathf.Clamp01(m_rect.yMin);
                float xMax = Mathf.Clamp01(m_rect.xMax);
                float yMax = Mathf.Clamp01(m_rect.yMax);
                int width = targetTexture != null ? targetTexture.width : Screen.width;
                int height = targetTexture != null ? targetTexture.height : Screen.height;
                return new Rect(xMin * width, yMin * height, (xMax - xMin) * width, (yMax - yMin) * height);
            }
        }

        public int pixelWidth
        {
            get { return (int)PixelRect.width; }
        }

        public int pixelHeight
        {
            get { return (int)PixelRect.height; }
        }

        public float aspect
        {
            get
            {
                Rect pixels = PixelRect;
                return pixels.height > 0.0f ? pixels.width / pixels.height : 1.0f;
            }
        }

        #endregion

        #region Matrices

        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (m_hasProjectionMatrix)
                    return m_projectionMatrix;
                return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
            }
            set
            {
                m_projectionMatrix = value;
                m_hasProjectionMatrix = true;
            }
        }

        public void ResetProjectionMatrix()
        {
            m_hasProjectionMatrix = false;
        }

        public Matrix4x4 nonJitteredProjectionMatrix { get; set; }

        /// <summary>World to view space: the camera looks down its negative z, as in the engine.</summary>
        public Matrix4x4 worldToCameraMatrix
        {
            get { return Matrix4x4.Scale(new Vector3(1.0f, 1.0f, -1.0f)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse; }
        }

        private Matrix4x4 CameraToWorldMatrix
        {
            get { return worldToCameraMatrix.inverse; }
        }

        #endregion

        #region Points

        private Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 view = worldToCameraMatrix.MultiplyPoint(position);
            Vector4 clip = projectionMatrix * new Vector4(view.x, view.y, view.z, 1.0f);
            float w = Mathf.Abs(clip.w) > 1e-12f ? clip.w : 1e-12f;
            return new Vector3((clip.x / w + 1.0f) * 0.5f, (clip.y / w + 1.0f) * 0.5f, -view.z);
        }

        private Vector3 ViewportToView(float x, float y, float ndcZ)
        {
            Matrix4x4 inverse = projectionMatrix.inverse;
            Vector4 clip = new Vector4(x * 2.0f - 1.0f, y * 2.0f - 1.0f, ndcZ, 1.0f);
            Vector4 view = inverse * clip;
            return new Vector3(view.x / view.w, view.y / view.w, view.z / view.w);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return ViewportToScreenPoint(WorldToViewportPoint(position));
        }

        private Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect pixels = PixelRect;
            return new Vector3((position.x - pixels.x) / pixels.width, (position.y - pixels.y) / pixels.height, position.z);
        }

        private Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect pixels = PixelRect;
            return new Vector3(pixels.x + position.x * pixels.width, pixels.y + position.y * pixels.height, position.z);
        }

        private Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 near = CameraToWorldMatrix.MultiplyPoint(ViewportToView(position.x, position.y, -1.0f));
            Vector3 far = CameraToWorldMatrix.MultiplyPoint(ViewportToView(position.x, position.y, 1.0f));
            return new Ray(near, (far - near).normalized);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return ViewportPointToRay(ScreenToViewportPoint(position));
        }

        #endregion

        #region Command buffers

        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
            List<CommandBuffer> buffers;
            if (!m_commandBuffers.TryGetValue(evt, out buffers))
            {
                buffers = new List<CommandBuffer>();
                m_commandBuffers[evt] = buffers;
            }
            buffers.Add(buffer);
        }

        public void RemoveCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
            List<CommandBuffer> buffers;
            if (m_commandBuffers.TryGetValue(evt, out buffers))
                buffers.RemoveAll(b => b == buffer);
        }

        /// <summary>Runs the attached command buffers, event by event in the engine's order.</summary>
        private void RunCommandBuffers()
        {
            List<CameraEvent> events = new List<CameraEvent>(m_commandBuffers.Keys);
            events.Sort();
            foreach (CameraEvent evt in events)
            {
                foreach (CommandBuffer buffer in m_commandBuffers[evt].ToArray())
                    buffer.Execute(this);
            }
        }

        #endregion

        #region Rendering

        /// <summary>
        /// Renders the camera as the engine would, with nothing to draw: its scripts get OnPreCull
        /// and OnPreRender, the command buffers run at their events, the scripts get OnPostRender,
        /// then the image effects (OnRenderImage) are chained from the camera's image to its target.
        /// </summary>
        private void Render()
        {
            Camera previous = s_current;
            s_current = this;
            try
            {
                SendToScripts("OnPreCull");
                SendWillRenderObject();
                SendToScripts("OnPreRender");
                RunCommandBuffers();
                SendToScripts("OnPostRender");
                RunImageEffects();
            }
            finally
            {
                s_current = previous;
            }
        }

        /// <summary>Renders every enabled camera, by depth; the player loop calls this where the cameras render.</summary>
        internal static void RenderAll()
        {
            foreach (Camera camera in AllCameras)
            {
                if (camera != null && camera.isActiveAndEnabled)
                    camera.Render();
            }
        }

        /// <summary>
        /// Tells the scripts on each enabled renderer in the camera's culling mask that the camera is
        /// about to draw it.
        /// </summary>
        private void SendWillRenderObject()
        {
            foreach (Renderer renderer in FindObjectsOfType<Renderer>())
            {
                if (!renderer.enabled || !renderer.gameObject.activeInHierarchy || (cullingMask & (1 << renderer.gameObject.layer)) == 0)
                    continue;
                foreach (MonoBehaviour behaviour in renderer.GetComponents<MonoBehaviour>())
                {
                    if (behaviour.isActiveAndEnabled)
                        EngineLoop.Send(behaviour, "OnWillRenderObject");
                }
            }
        }

        private void SendToScripts(string methodName)
        {
            foreach (MonoBehaviour behaviour in GetComponents<MonoBehaviour>())
            {
                if (behaviour.isActiveAndEnabled)
                    EngineLoop.Send(behaviour, methodName);
            }
        }

        private void RunImageEffects()
        {
            List<MonoBehaviour> effects = new List<MonoBehaviour>();
            foreach (MonoBehaviour behaviour in GetComponents<MonoBehaviour>())
            {
                MethodInfo method = EngineLoop.FindMethod(behaviour.GetType(), "OnRenderImage");
                if (behaviour.isActiveAndEnabled && method != null && method.GetParameters().Length == 2)
                    effects.Add(behaviour);
            }
            if (effects.Count == 0)
                return;
            List<RenderTexture> temporaries = new List<RenderTexture>();
            RenderTexture source = RenderTexture.GetTemporary(pixelWidth, pixelHeight, 24, hdr ? RenderTextureFormat.DefaultHDR : RenderTextureFormat.Default);
            temporaries.Add(source);
            for (int i = 0; i < effects.Count; i++)
            {
                RenderTexture destination = targetTexture;
                if (i < effects.Count - 1)
                {
                    destination = RenderTexture.GetTemporary(pixelWidth, pixelHeight, 0, hdr ? RenderTextureFormat.DefaultHDR : RenderTextureFormat.Default);
                    temporaries.Add(destination);
                }
                EngineLoop.Send(effects[i], "OnRenderImage", source, destination);
                source = destination;
            }
            foreach (RenderTexture temporary in temporaries)
                RenderTexture.ReleaseTemporary(temporary);
        }

        #endregion
    }
}
