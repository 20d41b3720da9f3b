/*
 * Starts a highlight camera transition for a player's vehicle. The selected owner must be a
 * GDVehicleObject. Its player's camera logic must also be the current logic on GameCamera0. Only
 * then is the scene camera logic for the referenced camera object found and the highlight started
 * with the configured curve and duration. Either failed check logs a message and returns without
 * touching the camera.
 */
using UnityEngine;
using Engine;

namespace GameDesign
{
	public class GDActionStartHighlightCamera : GDAction
	{
		[Tooltip("This object should point to the player whose camera is going to be animated.")]
		[SerializeField]
		private GDObjectSelectorSingle m_cameraOwner = GDObjectSelectorSingle.CurrentObject;

		[SerializeField]
		private InterSceneReference m_camera = new InterSceneReference();

		[SerializeField]
		private float m_transitionDuration = 1.0f;

		[SerializeField]
		private CurveCameraTransition m_transition = new CurveCameraTransition("HighlightCameraTransition");

		public override void Execute(ref GDContext context)
		{
			GDObject cameraOwner = context.SelectObject(m_cameraOwner);
			// The cast yields null both for a non-vehicle object and for a missing selection.
			GDVehicleObject vehicleCameraOwner = cameraOwner as GDVehicleObject;
			if(vehicleCameraOwner == null)
			{
				Engine.DebugLog.LogWarningChannel("Design", "Can only use StartHighlightCamera on vehicle objects for the player. This GDObject (" + cameraOwner.name + ") is not a GDVehicleObject.");
				return;
			}

			CameraLogic playerCameraLogic = cameraOwner.Context.Owner.PlayerFlow.PlayerCameraLogic;

			// Both checks must hold: the player has camera logic, and it is the logic currently
			// driving GameCamera0.
			if(playerCameraLogic != null && CameraManager.Instance().GetCurrentCameraLogic(CameraID.GameCamera0) == playerCameraLogic)
			{			
				GameObject highlightCameraObject = m_camera.GetGameObject();

				Camera highlightCameraComponent = highlightCameraObject.GetComponent<Camera>();
				// Looks up the scene camera logic from the Camera component on the referenced
				// GameObject; that logic is what the highlight transitions to.
				CameraLogicSceneCam sceneCameraLogic = CameraManager.Instance().FindSceneCameraLogic( highlightCameraComponent );

				CameraManager.Instance().StartCameraHighlight(CameraID.GameCamera0, sceneCameraLogic, m_transition, m_transitionDuration);
			}
			else
			{
				Engine.DebugLog.LogErrorChannel("Design", "Can only start the highlight transition when player's camera controller is being used and it's assigned to the current camera. This GDObject (" + cameraOwner.name + ") is not the player's one.");
				return;
			}
		}
	}
}
