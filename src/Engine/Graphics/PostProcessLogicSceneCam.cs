/*
 * Logic for one scene camera that takes its settings from the PostProcessStack component on that
 * camera. It reassigns that stored component on activation and on each Update.
 */
using UnityEngine;

namespace Engine.Graphics
{
	public class PostProcessLogicSceneCam : PostProcessLogic
	{
		Camera										m_cameraComponent						= null;
		PostProcessStack							m_postProcessSceneCameraStack			= null;

		public PostProcessLogicSceneCam(Camera cameraComponent)
		{
			m_cameraComponent			= cameraComponent;
			// This is null when the camera has no such component; settings then stay null and
			// effect add and remove calls are ignored.
			m_postProcessSceneCameraStack	= cameraComponent.GetComponent<PostProcessStack>();

			if (m_postProcessSceneCameraStack != null)
			{
				m_postProcessSettings	= m_postProcessSceneCameraStack;
			}
		}

		public Camera CameraComponent								{ get { return m_cameraComponent; } }
		public PostProcessStack PostProcessSceneCameraStack			{ get { return m_postProcessSceneCameraStack; } }
		
		public override string GetEditorName()
		{
			return "Post Process Scene Camera: " + m_cameraComponent.gameObject.name;
		}

		public override void OnInitialise()
		{
		}

		public override void OnActivate(PostProcessLogic previousLogic)
		{  
			base.OnActivate(previousLogic);

			m_postProcessSettings		= m_postProcessSceneCameraStack;
		}

		/// <summary>
		/// Does not call base.Update, so ActiveDuration is not advanced for this logic.
		/// </summary>
		public override void Update()
		{  
			m_postProcessSettings		= m_postProcessSceneCameraStack;
		}
	}
}
