/*
 * Tracks one entrant's racing position and confirms a change only after it has lasted
 * s_validationTime seconds of game time. When a gain is confirmed, it registers an Overtake player
 * flow notification against each entrant whose rank lies between the new and the old position.
 * Update is meant to run every frame, and returning to the validated position resets the
 * countdown.
 */
using Engine;
using GameDesign;

namespace GameDesign
{
    public class OvertakeData
    {
        /// <summary>
        /// At 60 frames per second, a changed position has to hold for about 75 frames.
        /// </summary>
        public static readonly float s_validationTime = 1.25f;
        public int m_validatedPosition;
        public int m_currentPosition;
        public float m_overtakeTimer;
        public GDEntrantObject m_entrant;
        public GDProgressComponent m_progressComponent;

        //--------------------------------------------------------------------------------------------------------------
        public OvertakeData( GDEntrantObject entrant )
        {
            m_entrant = entrant;
            // An entrant without a vehicle gets no progress component, so Reset only refills the
            // timer and Update does nothing.
            if( m_entrant.Vehicle != null )
            {
                m_progressComponent = m_entrant.Vehicle.GetGameplayComponent<GDProgressComponent>();
            }
            else
            {
                m_progressComponent = null;
            }

            Reset();
        }

        //--------------------------------------------------------------------------------------------------------------
        public void Reset()
        {
            m_overtakeTimer = s_validationTime;
            if( m_progressComponent == null ) { return; }

            m_currentPosition = m_progressComponent.RacingPosition;
            m_validatedPosition = m_progressComponent.RacingPosition;
        }

        //--------------------------------------------------------------------------------------------------------------
        public void Update()
        {
            if( m_entrant == null || m_progressComponent == null ) { return; }

            m_currentPosition = m_progressComponent.RacingPosition;

            // The countdown keeps running while the position differs from the validated one, even
            // if it moves between several values; whichever position holds when the timer expires
            // is the one validated.
            if( m_validatedPosition != m_currentPosition )
            {
                m_overtakeTimer -= GameTime.DeltaTime;
                if( m_overtakeTimer <= 0 )
                {
                    // A smaller position number counts as a gain; a loss is validated without any
                    // notification.
                    if( m_currentPosition < m_validatedPosition )
                    {
                        // Notify for every entrant now ranked between our new and our previous position.
                        GDContext context = m_entrant.Context;
                        Gameplay.EntrantSystem entrantSystem = Gameplay.EntrantSystem.Instance();
                        int numEntrants = Gameplay.EntrantSystem.Instance().GetEntrantCount();
                        for( int i = 0; i < numEntrants; ++i )
                        {
                            GDEntrantObject entrant = entrantSystem.GetEntrant( i );
                            int rank = Gameplay.LevelFlow.Instance().GetEntrantRank ( entrant );
                            // Example: with validated 5 and current 3, entrants ranked 4 and 5 are
                            // notified, and rank 3 is excluded.
                            if( rank > m_currentPosition &&
                                rank <= m_validatedPosition )
                            {
                                context.CurrentTarget = entrant;
                                GDEventSystem.Instance().RegisterPlayerFlowNotification( ref context, (int)PlayerFlowNotification.Overtake, m_currentPosition );
                            }
                        }
                    }

                    // The timer is not refilled here. If the position changes again on the very
                    // next update, that change is validated at once; otherwise the next matching
                    // update calls Reset.
                    m_validatedPosition = m_currentPosition;
                }
            }
            else
            {
                Reset();
            }
        }
    }
}
