/*
 * Plays the configured zoom effect on the camera logic of the context's owner, walking from the
 * owner to its player flow and then to its camera logic, and stopping at the first null.
 */
using UnityEngine;

namespace GameDesign
{
    [System.Serializable]
    public class GDActionPlayCameraZoomEffect : GDAction
    {
        // Private members
        [SerializeField]
        private Gameplay.CameraZoomEffect m_zoomEffect;

        /// <summary>
        /// Play Zoomeffect
        /// </summary>
        /// <param name="context"></param>
        public override void Execute(ref GDContext context)
        {
            GDEntrantObject owner = context.Owner;
            if (owner != null && owner.PlayerFlow != null)
            {
                Engine.CameraLogic cameraLogic = owner.PlayerFlow.PlayerCameraLogic;
                if (cameraLogic != null)
                {
                    // Only the owner's camera is affected; no objects are selected.
                    cameraLogic.PlayZoomEffect(m_zoomEffect);
                }
            }
        }    
    }
}
