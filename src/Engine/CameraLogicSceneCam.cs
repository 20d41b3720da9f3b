/*
 * Mirrors a Unity Camera in the scene into camera logic data. The constructor, each activation and
 * every active frame copy its transform, field of view and clip planes, with the audio transform
 * set to match. Whatever moves that Camera therefore drives this logic.
 */
using UnityEngine;


namespace Engine
{
    public class CameraLogicSceneCam : CameraLogic
    {
        private Camera m_cameraComponent;
        private SceneCamera m_sceneCam;

        public CameraLogicSceneCam(Camera cameraComponent, SceneCamera sceneCam)
        {
            m_cameraComponent = cameraComponent;
            m_sceneCam = sceneCam;
            // Copying here makes Data valid before the logic is first activated.
            CopyDataFromCameraComponent();
        }

        public Camera CameraComponent { get { return m_cameraComponent; } }
        public SceneCamera SceneCamera { get { return m_sceneCam; } }
        public override string GetEditorName()
        {
            return "Scene Camera: " + m_cameraComponent.gameObject.name;
        }
        public override void OnInitialise()
        {
        }


        public override void OnActivate(CameraLogic previousLogic)
        {
            base.OnActivate(previousLogic);
            CopyDataFromCameraComponent();
        }

        public override void Update()
        {
            if (IsActive)
            {
                CopyDataFromCameraComponent();
            }
        }


        private void CopyDataFromCameraComponent()
        {
            // With no Camera, the data keeps whatever values it already had.
            if (m_cameraComponent != null)
            {
                m_data.Transform.CopyFrom(m_cameraComponent.transform);
                m_data.FieldOfView = m_cameraComponent.fieldOfView;
                m_data.NearClip = m_cameraComponent.nearClipPlane;
                m_data.FarClip = m_cameraComponent.farClipPlane;

                m_data.AudioTransform = m_data.Transform;
            }
        }
    }
}
