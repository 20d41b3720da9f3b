/*
 * Runs when an NPC vehicle in a plain navigating state enters this trigger in front of a drone
 * platform. It decides whether that vehicle's path following should ignore the platform's off-mesh
 * links, and it records on the vehicle's AI the animation name that the platform controller later
 * waits for. Awake caches the OffMeshLinks under this object and the first Animator among its
 * parent's direct children. A vehicle that is not navigating, that is going to a point or
 * de-snagging, or that is already flagged on a platform is skipped. In the last case its platform
 * flag is cleared.
 */
namespace Engine
{
    using GameDesign;
    using UnityEngine;

    [ExecuteInEditMode]
    public class AIDronePlatformEntryPointControllerComponent : MonoBehaviour
    {
        #region Private Fields

        [SerializeField]
        private string m_associatedAnimationName;

        private Animator m_animator;

        [SerializeField, Tooltip( "If the associated animations normalised (playthrough) time (0 to 1) is less than the threshold then the drone is available." ), Header( "Platform not available controller. (check tooltip)" )]
        [Range( 0f, 1f )]
        private float m_AnimationThreshold = 0.5f;

        /// <summary>
        /// Empty rather than null until Awake fills it.
        /// </summary>
        private OffMeshLink[] m_offMeshLinks = new OffMeshLink[0];

        #endregion Private Fields

        #region Public Methods

        public void Awake()
        {
            m_offMeshLinks = GetComponentsInChildren<OffMeshLink>();

            Transform parentTransform = transform.parent;
            // The parent's children include this object itself. The loop stops at the first child
            // with an Animator, and m_animator stays null if none has one.
            for ( int i = 0, childCount = parentTransform.childCount; i < childCount; i++ )
            {
                m_animator = parentTransform.GetChild( i ).GetComponent<Animator>();
                if ( m_animator != null )
                    break;
            }
        }

        public void SetAnimationName( string animationName )
        {
            m_associatedAnimationName = animationName;
        }

        public void OnTriggerEnter( Collider other )
        {
            GDVehicleObject vehicle = other.gameObject.GetComponent<GDVehicleObject>();

            bool bAnimationStall = false;

            if ( vehicle != null && vehicle.VehicleAI && vehicle.Entrant.Persona.IsNPC )
            {
                VehicleAILogicBattle vehicleAILogic = ( vehicle.VehicleAI.AILogic as VehicleAILogicBattle );
                if ( vehicleAILogic != null )
                {
                    AILocomotionStateNavigating locomotionState = vehicleAILogic.LocomotionState as AILocomotionStateNavigating;

                    // GoToPoint and DeSnagging states are rejected by type even when the cast
                    // above succeeds.
                    if ( locomotionState == null || vehicleAILogic.LocomotionState is AILocomotionStateGoToPoint || vehicleAILogic.LocomotionState is AILocomotionStateDeSnagging || vehicleAILogic.OnPlatform )
                    {
                        if ( vehicleAILogic.OnPlatform )
                        {
                            vehicleAILogic.OnPlatform = false;
                        }
                        return;
                    }

                    // A stall happens only when the Animator is in a different state whose
                    // normalizedTime is below the threshold. For example, with a threshold of 0.5,
                    // a different state at 0.3 stalls, while a different state at 0.7, or the
                    // associated animation at any time, does not.
                    if ( !m_animator.GetCurrentAnimatorStateInfo( 0 ).IsName( m_associatedAnimationName ) )
                    {
                        if ( m_animator.GetCurrentAnimatorStateInfo( 0 ).normalizedTime < m_AnimationThreshold )
                        {
                            bAnimationStall = true;
                        }
                    }

                    if ( !bAnimationStall )
                    {
                        // The links are appended on every entry that is not stalled, with no check
                        // for links already in the list.
                        locomotionState.OffMeshLinksToIgnore.AddRange( m_offMeshLinks );
                    }

                    // Recorded even when stalled, because AIDronePlatformControllerComponent
                    // compares the platform's animation against this name.
                    vehicleAILogic.DronePlatformAssocitedAnimation = m_associatedAnimationName;
                }
            }
        }

        #endregion Public Methods
    }
}
