/*
 * Stops the highlight camera transition for a player's vehicle, blending back with the configured
 * curve and duration. The selected owner must be a GDVehicleObject. Its player's camera logic must
 * also be the current logic on GameCamera0. Otherwise a warning is logged and nothing changes.
 */
using UnityEngine;
using Engine;

namespace GameDesign
{
	public class GDActionStopHighlightCamera : GDAction
	{
		[Tooltip("This object should point to the player whose camera is going to be animated.")]
		[SerializeField]
		private GDObjectSelectorSingle m_cameraOwner = GDObjectSelectorSingle.CurrentObject;

		[SerializeField]
		private float m_transitionDuration = 1.0f;

		[SerializeField]
		private CurveCameraTransition m_transition = new CurveCameraTransition("HighlightCameraTransition");

		public override void Execute(ref GDContext context)
		{
			GDObject cameraOwner = context.SelectObject(m_cameraOwner);
			GDVehicleObject vehicleCameraOwner = cameraOwner as GDVehicleObject;
			if(vehicleCameraOwner == null)
			{
				Engine.DebugLog.LogWarningChannel("Design", "Can only use StopHighlightCamera on vehicle objects for the player. This GDObject (" + cameraOwner.name + ") is not a GDVehicleObject.");
				return;
			}

			CameraLogic playerCameraLogic = cameraOwner.Context.Owner.PlayerFlow.PlayerCameraLogic;

			// Same gate as starting: the player's camera logic must exist and be the one currently
			// driving GameCamera0.
			if(playerCameraLogic != null && CameraManager.Instance().GetCurrentCameraLogic(CameraID.GameCamera0) == playerCameraLogic)
			{			
				// Only the camera ID is passed, not a scene camera, so whichever highlight is
				// active on GameCamera0 is stopped.
				CameraManager.Instance().StopCameraHighlight(CameraID.GameCamera0, m_transition, m_transitionDuration);
			}
			else
			{
				Engine.DebugLog.LogWarningChannel("Design", "Can only stop the highlight transition when player's camera controller is being used and it's assigned to the current camera. This GDObject (" + cameraOwner.name + ") is not the player's one.");
				return;
			}
		}
	}
}
