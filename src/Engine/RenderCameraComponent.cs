/*
 * A Unity component that acts as the render camera for a rig of child Camera objects. Awake
 * gathers the direct child cameras, disables any whose name ends in VFXDepth, and takes the one
 * ending in MainCamera as the main camera and post-process target. Setters push the transform to
 * this object and lens, enable state and viewport to every gathered camera. Getters read from the
 * main camera alone.
 */
using System.Collections.Generic;

using UnityEngine;

using Engine.Graphics;


namespace Engine
{
    public class RenderCameraComponent : MonoBehaviour, IRenderCamera
    {
        private Camera m_mainCamera = null;
        private List<Camera> m_cameraComponents = null;
        private PostProcessGameCameraAttachment m_createdGameCameraPostProcessAttachment = null;

        public float RenderScale
        {
            get
            {
                return m_renderScale;
            }
            set
            {
                m_renderScale = value;
                UpdateCameraViewports();
            }
        }

        /// <summary>
        /// Fraction of the viewport each camera draws into, applied around the screen center by
        /// UpdateCameraViewports.
        /// </summary>
        private float m_renderScale = 1.0f;

        /// <summary>
        /// The unscaled viewport as last passed to SetViewport; the cameras themselves hold the
        /// scaled version.
        /// </summary>
        private Rect m_viewport = new Rect();

        public CameraType GetCameraType()
        {
            return CameraType.Core;
        }
        public string GetName()
        {
            return gameObject.name;
        }

        public void SetData(CameraLogicData data)
        {
            // The transform goes onto this object, so the child cameras follow through the
            // hierarchy, while the lens values are set on each camera.
            data.Transform.CopyToLocal(transform);
            for (int i = 0; i < m_cameraComponents.Count; i++)
            {
                m_cameraComponents[i].fieldOfView = data.FieldOfView;
                m_cameraComponents[i].nearClipPlane = data.NearClip;
                m_cameraComponents[i].farClipPlane = data.FarClip;
            }
        }

        public void SetPostProcessData(PostProcessStack ppStack)
        {
            if (m_createdGameCameraPostProcessAttachment != null)
            {
                m_createdGameCameraPostProcessAttachment.CurrentPostProcessSettings = ppStack;
            }
        }

        public void SetTransform(GenericTransform genericTransform)
        {
            genericTransform.CopyToLocal(transform);
        }

        public void SetFieldOfView(float fov)
        {
            for (int i = 0; i < m_cameraComponents.Count; i++)
            {
                m_cameraComponents[i].fieldOfView = fov;
            }
        }

        public void SetViewport(Rect rect)
        {
            m_viewport = rect;
            UpdateCameraViewports();
        }

        public void SetRenderScale(float renderScale)
        {
            RenderScale = renderScale;
        }

        public Camera GetCameraObject()
        {
            return m_mainCamera;
        }

        public bool IsEnabled()
        {
            // Reports the main camera's state only, while SetEnabled toggles every gathered
            // camera.
            if (m_mainCamera == null)
                return false;
            return m_mainCamera.enabled;
        }

        public void SetEnabled(bool enabled)
        {
            for (int i = 0; i < m_cameraComponents.Count; i++)
            {
                m_cameraComponents[i].enabled = enabled;
            }
        }

        public GenericTransform GetTransform()
        {
            return new GenericTransform(transform);
        }

        public float GetFieldOfView()
        {
            if (m_mainCamera == null)
                return 0f;
            return m_mainCamera.fieldOfView;
        }

        /// <summary>
        /// Returns the main camera's rect, which is the scaled viewport rather than the one stored
        /// in m_viewport.
        /// </summary>
        public Rect GetViewport()
        {
            if (m_mainCamera == null)
                return new Rect();
            return m_mainCamera.rect;
        }

        private void Awake()
        {
            m_cameraComponents = new List<Camera>(4);

            // Only direct children are searched, and the list keeps them in child order.
            for (int i = 0; i < transform.childCount; i++)
            {
                Transform child = transform.GetChild(i);
                GameObject childGO = child.gameObject;

                Camera camera = childGO.GetComponent<Camera>();
                if (camera != null)
                {
                    if (childGO.name.EndsWith("VFXDepth"))
                    {
                        camera.enabled = false;
                    }
                    else
                    {
                        // Awake expects a child whose name ends in MainCamera. If several match,
                        // the last one becomes the main camera.
                        if (childGO.name.EndsWith("MainCamera"))
                        {
                            m_createdGameCameraPostProcessAttachment = childGO.GetComponent<PostProcessGameCameraAttachment>();
                            m_mainCamera = camera;
                        }
                        m_cameraComponents.Add(camera);
                    }
                }
            }

            // The MainCamera tag is what Unity's Camera.main looks up.
            m_mainCamera.tag = "MainCamera";
        }
        
        

        private void UpdateCameraViewports()
        {
            // A scale of exactly 1 copies the stored viewport as it is.
            if(m_renderScale != 1)
            {
                Rect rect = ScaleRect(m_viewport, m_renderScale);

                for(int i = 0; i < m_cameraComponents.Count; i++)
                {
                    Camera camera = m_cameraComponents[i];
                    camera.rect = rect;
                }
            }
            else
            {
                for(int i = 0; i < m_cameraComponents.Count; i++)
                {
                    Camera camera = m_cameraComponents[i];
                    camera.rect = m_viewport;
                }
            }

        }

        private Rect ScaleRect(Rect rect, float scale)
        {
            // Scales about the screen center (0.5, 0.5), not the rect's own center. Example: the
            // full rect (0, 0, 1, 1) at 0.5 becomes (0.25, 0.25, 0.5, 0.5), and the top half (0,
            // 0.5, 1, 0.5) becomes (0.25, 0.5, 0.5, 0.25). Rect is a struct passed by value, so
            // m_viewport is not changed.
            rect.width = rect.width * scale;
            rect.height = rect.height * scale;
            rect.x = (rect.x - 0.5f) * scale + 0.5f;
            rect.y = (rect.y - 0.5f) * scale + 0.5f;


            return rect;


        }
    }
}
