/*
 * Holds NPC vehicles on a drone platform until the platform's animation has played far enough. On
 * trigger entry the vehicle is flagged as on a platform. It is then forced into its
 * stay-on-drone-platform locomotion state, which is set up with this box collider and the state
 * that was active before, and the state is locked against being overwritten if the change
 * succeeds. While the vehicle stays, the parent object's Animator is polled each physics step.
 * Once its layer-0 state is the animation recorded on the vehicle's AI and has passed the
 * threshold, the vehicle returns to its previous state. On exit only the platform flag is cleared.
 */
namespace Engine
{
    using GameDesign;
    using UnityEngine;

    [ExecuteInEditMode]
    public class AIDronePlatformControllerComponent : MonoBehaviour
    {
        #region Private Fields
        /// <summary>
        /// Cached in Awake from this same object and handed to the stay state as the platform's
        /// area.
        /// </summary>
        private  BoxCollider m_boxCollider;

        /// <summary>
        /// Compared with normalizedTime, whose whole part counts completed loops, so the check is
        /// also true on any later loop of a looping animation. For example, with 0.5, a time of 1.2
        /// passes.
        /// </summary>
        [SerializeField, Header( "Normalised animation threshold for leaving platform" ), Tooltip( "If the animations normalised (playthrough) time (0 to 1) is greater than the threshold then the vehicle can leave." )]
        [Range( 0f, 1f )]
        private float m_AnimationThreshold = 0.5f;
        #endregion Private Fields

        #region Public Methods

        public void Awake()
        {
            m_boxCollider = GetComponent<BoxCollider>();
        }

        public void OnTriggerEnter( Collider other )
        {
            GDVehicleObject vehicle = other.gameObject.GetComponent<GDVehicleObject>();
            if ( vehicle != null && vehicle.VehicleAI && vehicle.Entrant.Persona.IsNPC )
            {
                VehicleAILogicBattle vehicleAILogic = ( vehicle.VehicleAI.AILogic as VehicleAILogicBattle );
                if ( vehicleAILogic != null )
                {
                    vehicleAILogic.OnPlatform = true;

                    // The current locomotion state is passed in before ChangeLocomotionState
                    // replaces it.
                    vehicleAILogic.LocStateStayOnDronePlatform.Setup(m_boxCollider, vehicleAILogic.LocomotionState );
                    if ( vehicleAILogic.ChangeLocomotionState( vehicleAILogic.LocStateStayOnDronePlatform, forceChange: true ) )
                    {
                        // The lock is set only when the forced change is accepted, so a refused
                        // change leaves the old state free to be replaced.
                        vehicleAILogic.LocStateStayOnDronePlatform.CanStateBeOverwritten = false;
                    }
                }
            }
        }

        public void OnTriggerStay( Collider other )
        {
            GDVehicleObject vehicle = other.gameObject.GetComponent<GDVehicleObject>();
            // Looked up on the parent on every call, so this object must have a parent transform.
            Animator parentAnimator = transform.parent.GetComponent<Animator>();
            if ( vehicle != null && vehicle.VehicleAI && vehicle.Entrant.Persona.IsNPC && parentAnimator != null )
            {
                VehicleAILogicBattle vehicleAILogic = ( vehicle.VehicleAI.AILogic as VehicleAILogicBattle );
                if ( vehicleAILogic != null )
                {
                    // Only layer 0 is checked. For example, with a threshold of 0.5, a
                    // normalizedTime of 0.6 passes and 0.4 keeps the vehicle held.
                    if ( parentAnimator.GetCurrentAnimatorStateInfo( 0 ).normalizedTime > m_AnimationThreshold )
                    {
                        // DronePlatformAssocitedAnimation is written by
                        // AIDronePlatformEntryPointControllerComponent when the vehicle entered
                        // that trigger.
                        if ( parentAnimator.GetCurrentAnimatorStateInfo( 0 ).IsName( vehicleAILogic.DronePlatformAssocitedAnimation ) )
                        {
                            // Checking the type ensures that ReturnToPreviousState runs only while
                            // the vehicle is still in the stay state. Later physics steps inside
                            // the trigger then do nothing.
                            if ( vehicleAILogic.LocomotionState is AILocomotionStateStayOnDronePlatform )
                            {
                                vehicleAILogic.LocomotionState.ReturnToPreviousState();
                            }
                        }
                    }
                }
            }
        }

        public void OnTriggerExit( Collider other )
        {
            GDVehicleObject vehicle = other.gameObject.GetComponent<GDVehicleObject>();
            if ( vehicle != null && vehicle.VehicleAI && vehicle.Entrant.Persona.IsNPC )
            {
                VehicleAILogicBattle vehicleAILogic = ( vehicle.VehicleAI.AILogic as VehicleAILogicBattle );
                if ( vehicleAILogic != null )
                {
                    // The locomotion state is not touched here. Leaving the held state depends
                    // only on the animation check in OnTriggerStay.
                    vehicleAILogic.OnPlatform = false;
                }
            }
        }

        #endregion Public Methods
    }
}
