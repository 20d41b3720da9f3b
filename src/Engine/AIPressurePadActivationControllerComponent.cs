/*
 * Asks the AI blackboard to send an NPC vehicle onto the pressure pad that owns this component
 * when the vehicle enters or stays in the trigger. The owning GD object must be a pressure pad.
 * Before the designer conditions in m_AIActivation are evaluated, the pad's context is pointed at
 * the vehicle as both current target and aggressor. A request is posted only if AIManager reports
 * the pad available, the pad is not already triggered, and the conditions are fulfilled.
 */
namespace Engine
{
    using AI;
    using GameDesign;
    using UnityEngine;

    [ExecuteInEditMode]
    public class AIPressurePadActivationControllerComponent : GDComponent
    {
        /// <summary>
        /// The array of conditions that control whether the pressure pad is activated.
        /// </summary>
        [SerializeField]
        [ExtendedArrayColour( 0xc42525 )]
        private GDConditionArray m_AIActivation = new GDConditionArray();
        #region Public Methods

        public void OnTriggerEnter( Collider other )
        {
            HandleVehicle( other );
        }

        public void OnTriggerStay( Collider other )
        {
            // The check is repeated on every physics step the vehicle remains inside, so a request
            // may be posted on each step.
            HandleVehicle( other );
        }

        public void HandleVehicle( Collider collider )
        {
            GDContraptionObjectPressurePad pressurePad = m_self as GDContraptionObjectPressurePad;
            GDVehicleObject vehicle = collider.GetGDObject() as GDVehicleObject;

            if ( pressurePad && vehicle && vehicle.VehicleAI && vehicle.Entrant.Persona.IsNPC )
            {
                pressurePad.SetContextCurrentTarget( vehicle );
                GDContext context = pressurePad.Context;
                context.CurrentAggressor = vehicle;
                // Because of short-circuit evaluation, the conditions are evaluated only after the
                // availability and triggered-state checks pass.
                if ( AIManager.Instance().PressurePadAvaliable( pressurePad ) &&
                    pressurePad.ContraptionState != GDContraptionObjectPressurePad.EState.Triggered &&
                    m_AIActivation.AreFulfilled( ref context ) )
                {
                    AIManager.Instance().Blackboard.PostRequest( vehicle, Blackboard.ERequestType.OnPressurePad, extraItem : pressurePad );
                }
            }
        }

        #endregion Public Methods
    }
}
