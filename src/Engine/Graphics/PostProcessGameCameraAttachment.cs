using UnityEngine;
using Engine.Graphics.PostProcessing;

namespace Engine.Graphics
{
	//! Component to attach to the top level game camera to manage and bind in the post processing databases, settings and binding MOs.
	public class PostProcessGameCameraAttachment : MonoBehaviour
	{
		
		//! The current post-processing settings group.
		[System.NonSerialized]
		private PostProcessStack m_currentPostProcessSettingsGroup;
		
		//! A reference to the class instance which will communicate with the VFX system.
		[System.NonSerialized]
		private VFXCameraAttachment m_vfxCameraAttachment;
		
		/// <summary>
		/// Slot 0 holds the pre-transparent binding and slot 1 the post-transparent one. Either
		/// slot stays null when that component is not on this object.
		/// </summary>
		[System.NonSerialized]
		private PostProcessCameraBinding[] m_cameraBindings = new PostProcessCameraBinding[2];

		public PostProcessStack CurrentPostProcessSettings
		{
			get
			{
				return m_currentPostProcessSettingsGroup;
			}
			
			// Bindings are enabled only while a stack is set. Assigning null turns every present
			// binding off, so no effect stage runs.
			set
			{
				m_currentPostProcessSettingsGroup = value;
				
				if (m_currentPostProcessSettingsGroup != null)
				{
					for (int i=0; i<m_cameraBindings.Length; ++i)
					{
						if (m_cameraBindings[i] != null)
						{
							m_cameraBindings[i].enabled = true;
						}
					}
				}
				else
				{
					for (int i=0; i<m_cameraBindings.Length; ++i)
					{
						if (m_cameraBindings[i] != null)
						{
							m_cameraBindings[i].enabled = false;
						}
					}
				}
			}
		}

		//! Get the VFX camera attachment component.
		public VFXCameraAttachment VFXAttachment
		{
			get
			{
				return m_vfxCameraAttachment;
			}
		}

		private void Awake()
		{
			m_cameraBindings[0] = GetComponent<PostProcessCameraBinding_PreTransparent>();
			m_cameraBindings[1] = GetComponent<PostProcessCameraBinding_PostTransparent>();
			// Searches from the parent, so this camera must have a parent transform or this line
			// throws.
			m_vfxCameraAttachment = transform.parent.GetComponentInChildren<VFXCameraAttachment>();
		}
	}
}
