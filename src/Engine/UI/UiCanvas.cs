/*
 * A component that sits beside a Canvas, registers with its owning UiPage, and adjusts the canvas
 * each LateUpdate according to its render mode. In Awake, screen-overlay canvases are moved to the
 * origin and put on layer 29. After that they are enabled or disabled each frame to match the
 * chosen camera, unless ForceActive keeps them on. In-world canvases with Billboard set copy the
 * camera's rotation each frame. The camera is the owner page's camera; failing that, the UI
 * module's current camera when AlwaysUseActiveUiCamera is set; otherwise GameCamera0.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Engine.UI
{
	public class UiCanvas : MonoBehaviour
	{
		public UiCanvas() {}
			
		/// <summary>
		/// ePrototypeScreenspace gets no per-frame handling in LateUpdate.
		/// </summary>
		public enum ERenderMode
		{
			ePrototypeScreenspace = 0,
			eScreenOverlay = 1,
			eInWorld = 2,
		}

		[SerializeField]
		private ERenderMode m_renderMode;
		[SerializeField]
		private bool m_billboard;
		[SerializeField]
		private bool m_alwaysUseActiveUiCamera;
		[SerializeField]
		private bool m_forceActive;

		private UiPage m_ownerPage = null;
		
		private Canvas m_canvas = null;
        private GraphicRaycaster m_canvasRaycaster = null;
		private Transform m_canvasTransform = null;
		

		public ERenderMode RenderMode
		{
			get { return m_renderMode; }
			set { m_renderMode = value; }
		}

		public bool Billboard
		{
			get { return m_billboard; }
			set { m_billboard = value; }
		}

		public bool AlwaysUseActiveUiCamera
		{
			get { return m_alwaysUseActiveUiCamera; }
			set { m_alwaysUseActiveUiCamera = value; }
		}

		public bool ForceActive
		{
			get { return m_forceActive; }
			set { m_forceActive = value; }
		}
		
		public void Awake()
		{
			// get components and save them locally
			m_canvas = GetComponent<Canvas>();
			// Awake needs a Canvas on the same GameObject, because its transform is read straight
			// away.
			m_canvasTransform = m_canvas.transform;
			// The raycaster is optional; SetPointerInputEnabled checks it for null.
			m_canvasRaycaster = GetComponent<GraphicRaycaster>();

			// find the owner page and register this canvas with it
			m_ownerPage = GetComponentInParent<UiPage>();
			if(m_ownerPage != null)
			{
				// Matched by UnregisterUICanvas in OnDestroy.
				m_ownerPage.RegisterUICanvas(this);
			}
				
            
			// configure overlay canvases
			if(m_renderMode == ERenderMode.eScreenOverlay)
			{
				m_canvas.transform.position = Vector3.zero;
				m_canvas.gameObject.layer = 29;
			}
		}

		public void OnDestroy()
		{
			if(m_ownerPage != null)
			{
				m_ownerPage.UnregisterUICanvas(this);
			}
		}

		private void LateUpdate()
		{
			if(m_renderMode == ERenderMode.eScreenOverlay)
			{
				UpdateCanvasEnabledState();
			}
			else if(m_renderMode == ERenderMode.eInWorld && Billboard)
			{
				BillboardCanvas();
			}
		}

        public void SetPointerInputEnabled(bool inputEnabled)
        {
            if (m_canvasRaycaster != null) 
            {
                m_canvasRaycaster.enabled = inputEnabled;
            }
        }

		private void UpdateCanvasEnabledState()
		{
			if(m_forceActive)
			{
				// ForceActive only switches the canvas on; clearing the flag lets the camera check
				// take over on the next frame.
				if(m_canvas.enabled == false) 
				{
					m_canvas.enabled = true;
				}
			}	
			else
			{
				var camId = CameraID.GameCamera0;

				if(m_ownerPage != null)
				{
					camId = m_ownerPage.GetCameraId();
				}
				else if (m_alwaysUseActiveUiCamera)
				{
					camId = EngineUiModule.Instance().GetCurrentCamera();
				}

				var isCameraEnabled = CameraManager.Instance().GetCamera(camId).IsEnabled();

				// The canvas follows the camera's enabled flag and is written only when the two
				// differ.
				if(isCameraEnabled != m_canvas.enabled)
				{
					m_canvas.enabled = isCameraEnabled;
				}
			}
		}

		private void BillboardCanvas()
		{
			if(m_canvas == null) return;
				
			var camId = CameraID.GameCamera0;

			if(m_ownerPage != null)
			{
				camId = m_ownerPage.GetCameraId();
			}
			else if (m_alwaysUseActiveUiCamera)
			{
				camId = EngineUiModule.Instance().GetCurrentCamera();
			}

			var rendercamera = CameraManager.Instance().GetCamera(camId);
				
			if(rendercamera != null)
			{
				// copy the camera's rotation so the canvas always faces the camera
				GenericTransform camTransform = rendercamera.GetTransform();
				// Only the rotation is copied, so the canvas faces the same way as the camera
				// while its position stays where it is.
				m_canvasTransform.rotation = camTransform.Rotation;
			}
		}
	}
}
