/*
 * Counts a state's lifetime down in seconds. Activation loads the timer from the state's Duration,
 * and a refresh may reload it. Each update subtracts the frame time, and once the timer is zero or
 * below it asks the owner to deactivate the state as expired. Deactivation then runs the state's
 * expire or remove actions. A Duration of zero or less never counts down.
 */
using UnityEngine;

// placed in a namespace to avoid possible class name clashes
namespace GameDesign
{
    public class GDStateTimedInstance : GDStateInstance
    {
        /// <summary>
        /// Seconds left, also read by subclasses that animate over the state's life.
        /// </summary>
        protected float m_coundownTimer = 0;

        /// <summary>
        /// The setter lets outside code lengthen or shorten the remaining time directly.
        /// </summary>
        [Engine.ExposeProperty]
        public float RemainingDuration 
        { 
            get { return m_coundownTimer; } 
            set { m_coundownTimer = value; }
        }

        public override float DurationTween
        {
            get
            {
                if (m_isActive)
                {
                    var t = m_state as GDStateTimed;
                    // Fraction of time remaining, falling from 1 toward 0. With Duration 5 and 2
                    // seconds left it returns 0.4.
                    return m_coundownTimer / t.Duration;
                }
                else
                {
                    return 0;
                }
            }
        }

        public GDStateTimedInstance(GDState state, GDObject owner)
            : base(state, owner)
        {
            
        }

        protected override void OnActivate(ref GDContext context)
        {
            base.OnActivate(ref context);
            var s = m_state as GDStateTimed;
            m_coundownTimer = s.Duration;
            
        }
        protected override void OnRefresh(ref GDContext context)
        {
            base.OnRefresh(ref context);
            var s = m_state as GDStateTimed;
            
            // Any other refresh mode leaves the current countdown running.
            if (s.RefreshBehaviour == GDStateTimed.ERefreshMode.RefreshDuration)
            {
                m_coundownTimer = s.Duration;
            }
        }
        protected override void OnUpdate()
        {
            base.OnUpdate();

            // A duration of 0 is infinite: the state stays until it is removed.
            if ((m_state as GDStateTimed).Duration <= 0.0f)
            {
                return;
            }

            // The check comes before the decrement. A timer of 0.01 with a frame time of 0.016
            // becomes -0.006, and the state expires on the following update.
            if (m_coundownTimer <= 0)
            {
                // Time up, remove state
                if (m_state.NetworkMode == GDNetworkReplication.LocalOnLocalObjects)
                {
                    if (m_owner.IsLocallyControlled)
                    {
                        var context = m_owner.Context;
                        // The expiry is attributed to the aggressor that first applied the state.
                        context.CurrentAggressor = m_initialAggressor;

                        // Local state
                        m_owner.DeactivateState(
                            m_state, GDRemoveStateMode.Expired, 
                            GDRemoteAffectMode.LocalAffectsLocal | GDRemoteAffectMode.RemoteAffectsLocal,
                            ref context);
                    }
                }
                else
                {
                    var context = m_owner.Context;
                    context.CurrentAggressor = m_initialAggressor;

                    // Networked state, affect everything
                    m_owner.DeactivateState(
                        m_state, GDRemoveStateMode.Expired, 
                        GDRemoteAffectMode.LocalAffectsLocal | GDRemoteAffectMode.RemoteAffectsLocal | 
                        GDRemoteAffectMode.LocalAffectsRemote | GDRemoteAffectMode.RemoteAffectsRemote,
                        ref context);
                }

                
                // This keeps the timer from drifting further negative. For a local-only state on
                // an owner that is not locally controlled, this branch simply repeats every frame.
                m_coundownTimer = 0;
            }
            else
            {
                // Time.deltaTime is Unity's scaled frame time, so time scaling speeds up or slows
                // down the countdown.
                m_coundownTimer -= Time.deltaTime;
            }
        }

        protected override void OnDeactivate(GDRemoveStateMode removeMode, ref GDContext context)
        {
            // Custom do-something on remove
            var s = m_state as GDStateTimed;
            // A copy of the owner's context, attributed to the last aggressor, is handed to the
            // actions; the context passed in is not modified.
            var contextclone = m_owner.Context;
            contextclone.CurrentAggressor = LastAggressor;

            // Expiry runs OnExpire, and any other remove mode runs OnRemoved.
            if (removeMode == GDRemoveStateMode.Expired)
            {
                s.OnExpire.Execute(ref contextclone);
            }
            else
            {
                s.OnRemoved.Execute(ref contextclone);
            }

            // The expire or remove actions run before the base deactivation.
            base.OnDeactivate(removeMode, ref context);
        }
    }
}
