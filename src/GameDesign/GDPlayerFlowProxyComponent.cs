/*
 * Sits on a vehicle object and relays its lifecycle and events to the player flow component of the
 * owning entrant, which it reaches through m_self.Context.Owner.PlayerFlow. When the vehicle
 * becomes valid, it notifies the flow and ends the camera highlight if GameCamera0 is running the
 * player's camera logic. Enabling or disabling the PlayerControllable modification turns the
 * owner's pad rumble on or off.
 */
using Engine;

namespace GameDesign
{
    public class GDPlayerFlowProxyComponent : GDComponent
    {
        //--------------------------------------------------------------------------------------------------------------
        public override void InitialiseComponent( GDObject self )
        {
            base.InitialiseComponent( self );
            self.OnObjectDestroyed += OnDestroyObject;
            self.OnOnCustomEventTriggered += OnCustomEventTriggered;
            self.OnModificationEnabled += OnModificationEnabled;
            self.OnModificationDisabled += OnModificationDisabled;
        }

        //--------------------------------------------------------------------------------------------------------------
        public override void OnBecomeValid()
        {
            base.OnBecomeValid();

            // The flow is notified first, before the camera check reads PlayerCameraLogic, which
            // returns null when the owner has no flow.
            m_self.Context.Owner.PlayerFlow.OnVehicleBecomesValid();

            CameraLogic cameraLogic = m_self.Context.Owner.PlayerFlow.PlayerCameraLogic;
            if( cameraLogic != null )
            {
                // StopCameraHighlight is called only when GameCamera0 is currently driven by this
                // player's camera logic, so a camera showing any other logic is left as it is.
                if( ( ( CameraManager.Instance().GetCurrentCameraLogic( CameraID.GameCamera0 ) ) == cameraLogic ) )
                {
                    CameraManager.Instance().StopCameraHighlight( CameraID.GameCamera0, null, 0f );
                }
            }
        }

        //--------------------------------------------------------------------------------------------------------------
        public void OnDestroyObject( GDStatusChangeType statusChangeType, ref GDContext context )
        {
            // The vehicle's destruction reaches the owner's flow as OnVehicleDestroyed, which is
            // separate from the handler for the entrant object's own destruction.
            m_self.Context.Owner.PlayerFlow.OnVehicleDestroyed( statusChangeType, ref context );
        }

        //--------------------------------------------------------------------------------------------------------------
        public void OnCustomEventTriggered( GDActionCustomEvent.ECustomEvent type, ref GDContext context )
        {
            // This goes through OnVehicleCustomEventTriggered, which passes the event on to the
            // level flow as well.
            m_self.Context.Owner.PlayerFlow.OnVehicleCustomEventTriggered( type, ref context );
        }

        //--------------------------------------------------------------------------------------------------------------
        public void OnModificationEnabled( GDModification modification )
        {
			if( modification == GDModification.PlayerControllable )
			{
                // Rumble follows controllability: it is on while PlayerControllable is enabled and
                // off once that modification is disabled.
                m_self.Context.Owner.Persona.SetPadRumbleActive( true );
			}
        }

        //--------------------------------------------------------------------------------------------------------------
        public void OnModificationDisabled( GDModification modification )
        {
			if( modification == GDModification.PlayerControllable )
			{
                m_self.Context.Owner.Persona.SetPadRumbleActive( false );
			}
        }

        //--------------------------------------------------------------------------------------------------------------
        public void RequestFinish()
        {
            // Always requests a finish without a fake score.
            m_self.Context.Owner.PlayerFlow.RequestFinish( false );
        }
    }
}
