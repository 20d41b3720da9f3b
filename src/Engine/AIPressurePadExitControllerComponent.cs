/*
 * Posts an off-pressure-pad request for a vehicle that leaves this trigger. This happens when the
 * pressure pad in the parent hierarchy is not available and AIManager reports that the vehicle is
 * sitting on a pressure pad. Unlike the activation trigger, this makes no AI or NPC check.
 */
namespace Engine
{
    using AI;
    using GameDesign;
    using UnityEngine;

    [ExecuteInEditMode]
    public class AIPressurePadExitControllerComponent : MonoBehaviour
    {
        #region Public Methods

        public void OnTriggerExit( Collider other )
        {
            GDVehicleObject vehicle = other.gameObject.GetComponent<GDVehicleObject>();
            GDContraptionObjectPressurePad pressurePad = GetComponentInParent<GDContraptionObjectPressurePad>();

            if ( vehicle && !AIManager.Instance().PressurePadAvaliable( pressurePad ) && AIManager.Instance().VehicleSittingOnAPressurePad( vehicle ) )
            {
                AIManager.Instance().Blackboard.PostRequest( vehicle, Blackboard.ERequestType.OffPressurePad );
            }
        }

        #endregion Public Methods
    }
}
