/*
 * Starts a highlight on the main game camera using an extrapolating camera logic. It does so only
 * while the selected player's own camera logic is the current logic on GameCamera0. The
 * extrapolate logic is created on first use, given m_dampening, and cached in m_cameraLogic for
 * later executions.
 */
using UnityEngine;
using Gameplay;
using Engine;

namespace GameDesign
{
    public class GDActionStartExtrapolationHighlightCamera : GDAction
    {
        [SerializeField]
        [Tooltip("This object should point to the player whose camera is going to be animated.")]
        GDObjectSelectorSingle m_cameraOwner = GDObjectSelectorSingle.CurrentObject;
        CameraLogicExtrapolate m_cameraLogic;
        [SerializeField]
        float m_dampening = 1.0f;

        public override void Execute(ref GDContext context)
        {
            GDObject cameraOwner = context.SelectObject(m_cameraOwner);
            var cameraLogic = cameraOwner.Context.Owner.PlayerFlow.PlayerCameraLogic;
            if(cameraLogic != null && Engine.CameraManager.Instance().GetCurrentCameraLogic(CameraID.GameCamera0) == cameraLogic)
            {
                // Created once per action instance, so later changes to m_dampening are not
                // applied to it.
                if(m_cameraLogic == null)
                {
                    m_cameraLogic = Engine.CameraManager.Instance().CreateCameraLogic<CameraLogicExtrapolate>();
                    m_cameraLogic.Dampening = m_dampening;
                } 

                CameraManager.Instance().StartCameraHighlight(CameraID.GameCamera0, m_cameraLogic);
            }
        }
    }
}
