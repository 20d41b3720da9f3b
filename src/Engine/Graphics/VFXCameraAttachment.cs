using UnityEngine;

namespace Engine.Graphics
{
	/// <summary>
	/// Sits on the rig's VFX depth camera, the child that draws the visual effects into the same
	/// target as the main camera. Init finds that main camera among its siblings; from then on the
	/// VFX camera follows the main camera's lens, viewport and target every frame. The post-process
	/// bindings find this component on the rig and hand it to each effect's render calls.
	/// </summary>
	public class VFXCameraAttachment : MonoBehaviour
	{
		private Camera				m_vfxCamera			= null;
		private Camera				m_mainCamera		= null;

		/// <summary>
		/// Call once the rig is complete: the main camera is the first other camera under the
		/// same parent.
		/// </summary>
		public void Init()
		{
			m_vfxCamera = GetComponent<Camera>();
			m_mainCamera = null;

			Transform parent = transform.parent;
			if (parent == null)
			{
				return;
			}

			for (int i = 0; i < parent.childCount && m_mainCamera == null; ++i)
			{
				Camera camera = parent.GetChild(i).GetComponent<Camera>();
				if (camera != null && camera != m_vfxCamera)
				{
					m_mainCamera = camera;
				}
			}
		}

		private void LateUpdate()
		{
			if (m_vfxCamera == null || m_mainCamera == null)
			{
				return;
			}

			m_vfxCamera.fieldOfView = m_mainCamera.fieldOfView;
			m_vfxCamera.nearClipPlane = m_mainCamera.nearClipPlane;
			m_vfxCamera.farClipPlane = m_mainCamera.farClipPlane;
			m_vfxCamera.rect = m_mainCamera.rect;
			m_vfxCamera.targetTexture = m_mainCamera.targetTexture;
		}
	}
}
