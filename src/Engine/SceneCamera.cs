/*
 * Wraps a Camera found in a scene as a render camera. The constructor builds a scene-camera logic
 * and a post-process logic for the same Camera, so the logic reads from the camera that SetData
 * writes to. The preloaded flag only decides which camera type is reported.
 */
using UnityEngine;
using Engine.Audio;
using Engine.Graphics;


namespace Engine
{
    public class SceneCamera : IRenderCamera
    {
        private Camera m_cameraComponent;
        private CameraLogicSceneCam m_attachedLogic;
        private PostProcessLogicSceneCam m_attachedPostProcessLogic;
        private bool m_preloadedSceneCamera;
        private PostProcessGameCameraAttachment m_createdGameCameraPostProcessAttachment;

        public SceneCamera(Camera cameraComponent, bool preloadedSceneCamera)
        {
            m_cameraComponent = cameraComponent;
            m_preloadedSceneCamera = preloadedSceneCamera;
            m_attachedLogic = new CameraLogicSceneCam(cameraComponent, this);
            m_attachedPostProcessLogic = new PostProcessLogicSceneCam(cameraComponent);
            // May be null, in which case SetPostProcessData ignores the stack.
            m_createdGameCameraPostProcessAttachment = cameraComponent.GetComponent<PostProcessGameCameraAttachment>();
        }

        public CameraLogicSceneCam AttachedLogic { get { return m_attachedLogic; } }
        public PostProcessLogicSceneCam AttachedPostProcessLogic { get { return m_attachedPostProcessLogic; } }

        public CameraType GetCameraType()
        {
            return ((m_preloadedSceneCamera) ? CameraType.Preloaded : CameraType.Scene);
        }


        public string GetName()
        {
            // Names take the form: scene name, a dot, then object name.
            return string.Format("{0}.{1}", m_cameraComponent.gameObject.scene.name, m_cameraComponent.gameObject.name);
        }


        /// <summary>
        /// Only the transform and field of view are written here; the clip planes stay as the
        /// Camera has them, and CopyTo is used rather than CopyToLocal.
        /// </summary>
        public void SetData(CameraLogicData data)
        {
            if (m_cameraComponent != null)
            {
                data.Transform.CopyTo(m_cameraComponent.transform);
                m_cameraComponent.fieldOfView = data.FieldOfView;
            }
        }

        public void SetPostProcessData(PostProcessStack ppStack)
        {
            if (m_createdGameCameraPostProcessAttachment != null)
            {
                m_createdGameCameraPostProcessAttachment.CurrentPostProcessSettings = ppStack;
            }
        }

        public void SetTransform(GenericTransform transform)
        {
            transform.CopyTo(m_cameraComponent.transform);
        }


        public void SetFieldOfView(float fov)
        {
            m_cameraComponent.fieldOfView = fov;
        }


        /// <summary>
        /// The rect is applied as given, with no render scale.
        /// </summary>
        public void SetViewport(Rect rect)
        {
            m_cameraComponent.rect = rect;
        }


        public Camera GetCameraObject()
        {
            return m_cameraComponent;
        }
        
        /// <summary>
        /// Always returns null.
        /// </summary>
        public Camera GetCameraObject_UI()
        {
            return null;
        }


        public bool IsEnabled()
        {
            return m_cameraComponent.enabled;
        }


        /// <summary>
        /// Only SetData and SetEnabled check for a missing Camera; the other members use it
        /// directly.
        /// </summary>
        public void SetEnabled(bool enabled)
        {
            if (m_cameraComponent != null)
            {
                m_cameraComponent.enabled = enabled;
            }
        }

        public GenericTransform GetTransform()
        {
            return new GenericTransform(m_cameraComponent.transform);
        }

        public float GetFieldOfView()
        {
            return m_cameraComponent.fieldOfView;
        }

        public Rect GetViewport()
        {
            return m_cameraComponent.rect;
        }

        /// <summary>
        /// Has no effect for scene cameras.
        /// </summary>
        public void SetRenderScale(float renderScale)
        {

        }
    }
}
