using System;
using System.Collections.Generic;
using UnityEngine;
using Engine.Graphics;

namespace Engine.UI
{
    /// <summary>
    /// The root of one frontend world scene (a scene named "WS_" plus a level name): its cameras,
    /// the places the menus put cars and other objects, and the objects the menus switch on and
    /// off. The FrontendWorldSceneSystem shows one such scene at a time; the others stay hidden.
    /// </summary>
    public class UiFrontendWorldScene : MonoBehaviour
    {
        public enum ECamera
        {
            Default,
            OneCar,
            FourCars,
            SixCars,
            VictoryPodium,
            VictoryTeam,
            LootBox,
        }

        public enum EPosition
        {
            OneCar,
            FourCars,
            SixCars,
            VictoryPodium,
            VictoryTeam,
            LootBox,
            Garage,
        }

        public enum EObjects
        {
            Podium,
            LootBox,
        }

        /// <summary>
        /// A camera of the scene. Its logic and post process logic are the ones the camera manager
        /// made for the camera when the scene loaded.
        /// </summary>
        [Serializable]
        public class UiSceneCamera
        {
            public ECamera m_id;
            public Camera m_camera;

            [NonSerialized] public CameraLogic m_logic;
            [NonSerialized] public PostProcessLogic m_postProcess;
        }

        [Serializable]
        public class UiScenePositionList
        {
            public EPosition m_id;
            public List<UiFrontendScenePositions> m_positions = new List<UiFrontendScenePositions>();
        }

        [Serializable]
        public class UiSceneObject
        {
            public EObjects m_id;
            public UiControl m_object;
        }

        [SerializeField] private List<UiSceneCamera> m_cameras = new List<UiSceneCamera>();
        [SerializeField] private List<UiScenePositionList> m_positions = new List<UiScenePositionList>();
        [SerializeField] private List<UiSceneObject> m_objects = new List<UiSceneObject>();

        private UiSystemBase m_uiSystem = null;

        public UiSystemBase UiSystem
        {
            get { return m_uiSystem; }
            set { m_uiSystem = value; }
        }

        /// <summary>
        /// The hash of the scene's name, the name the FrontendWorldSceneSystem loads it under.
        /// </summary>
        public int GetSceneId()
        {
            return HashUtils.HashString(gameObject.scene.name);
        }

        /// <summary>
        /// Called once the scene is loaded and registered: the scene stays hidden until opened.
        /// </summary>
        public void Initialise()
        {
            int count = m_objects.Count;
            for (int i = 0; i < count; ++i)
            {
                if (m_objects[i].m_object != null)
                {
                    m_objects[i].m_object._Initialise();
                }
            }

            if (gameObject.activeSelf)
            {
                gameObject.SetActive(false);
            }
        }

        public void Shutdown()
        {
            int count = m_objects.Count;
            for (int i = 0; i < count; ++i)
            {
                if (m_objects[i].m_object != null)
                {
                    m_objects[i].m_object._Shutdown();
                }
            }
        }

        public void Open()
        {
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }
        }

        public void Close()
        {
            if (gameObject.activeSelf)
            {
                gameObject.SetActive(false);
            }
        }

        public void OnUILoadingGroupLoadFinish()
        {
            // The cameras of the scene are known to the camera manager once its group has loaded.
            int count = m_cameras.Count;
            for (int i = 0; i < count; ++i)
            {
                FindCameraLogic(m_cameras[i]);
            }
        }

        /// <summary>
        /// A scene that is about to unload is hidden; its camera logics go with it.
        /// </summary>
        public void OnUILoadingGroupUnloadStart()
        {
            int count = m_cameras.Count;
            for (int i = 0; i < count; ++i)
            {
                m_cameras[i].m_logic = null;
                m_cameras[i].m_postProcess = null;
            }
        }

        /// <summary>
        /// Null when the scene has no camera for the id, or the camera manager has none for it.
        /// </summary>
        public UiSceneCamera GetSceneCamera(ECamera id)
        {
            int count = m_cameras.Count;
            for (int i = 0; i < count; ++i)
            {
                UiSceneCamera sceneCamera = m_cameras[i];
                if (sceneCamera.m_id == id)
                {
                    FindCameraLogic(sceneCamera);
                    return sceneCamera.m_logic != null ? sceneCamera : null;
                }
            }

            return null;
        }

        /// <summary>
        /// The index-th place of the given list, or null past its end.
        /// </summary>
        public UiFrontendScenePositions GetCarPosition(EPosition id, int index)
        {
            int count = m_positions.Count;
            for (int i = 0; i < count; ++i)
            {
                UiScenePositionList list = m_positions[i];
                if (list.m_id == id)
                {
                    if (index >= 0 && index < list.m_positions.Count)
                    {
                        return list.m_positions[index];
                    }
                    return null;
                }
            }

            return null;
        }

        public UiControl GetObject(EObjects id)
        {
            int count = m_objects.Count;
            for (int i = 0; i < count; ++i)
            {
                if (m_objects[i].m_id == id)
                {
                    return m_objects[i].m_object;
                }
            }

            return null;
        }

        private void FindCameraLogic(UiSceneCamera sceneCamera)
        {
            if (sceneCamera.m_logic == null && sceneCamera.m_camera != null && CameraManager.Instance() != null)
            {
                CameraLogicSceneCam logic = CameraManager.Instance().FindSceneCameraLogic(sceneCamera.m_camera);
                if (logic != null)
                {
                    sceneCamera.m_logic = logic;
                    sceneCamera.m_postProcess = logic.SceneCamera.AttachedPostProcessLogic;
                }
            }
        }
    }
}
