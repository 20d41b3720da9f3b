/*
 * Runs a territory that cycles through idle, activating and active, and scores for whichever
 * single team has vehicles or vehicle-replacement deployables inside it while it is active.
 * Trigger enter and exit callbacks fill raw lists of overlapping objects. Each UpdateObject first
 * turns those lists into a tracked set that runs enter and exit actions and yields per-team
 * counts, then advances the state timer, works out which team holds the territory, and awards
 * points on a repeating score timer. Only the locally controlled instance advances state or
 * scores; it applies each change locally and then broadcasts it, and other clients replay the
 * change through the matching Internal methods. OnBecomeValid must run before UpdateObject,
 * because it allocates the per-team count array that the update loop indexes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Gameplay;
using Engine;

namespace GameDesign
{
    /// <summary>
    /// Be able to detect the amount of vehicles over one in a Territory Control mode
    /// </summary>
    ///
    public class GDContraptionTerritory : GDContraptionObject
    {
        /// <summary>
        /// Network message IDs for this object. They start at 6, and OnNetworkReceiveMessage only
        /// switches on IDs at or above 6; only the two Notify messages are handled there.
        /// </summary>
        protected enum ENetMessageTerritoryExtension
        {
            RequestStateChange = 6,
            NotifyStateChange,
            RequestTeamScored,
            NotifyTeamScored,

            Last
        }

        /// <summary>
        /// Lifecycle of the territory. ChangeState is the only place m_state is assigned, and it
        /// zeroes m_stateTimer each time.
        /// </summary>
        public enum EState
        {
            eIdle,
            eActivating,
            eActive,
        }

        /// <summary>
        /// Inspector-assigned action arrays for gameplay events. In UpdateObject the capture and
        /// neutral arrays run only while the territory is active, and the scored arrays run from
        /// OnTeamScoredInternal.
        /// </summary>
        [System.Serializable]
        private class EventTriggers
        {
            [SerializeField]
            protected GDActionArray m_activatedActions           = null;
            [SerializeField]
            protected GDActionArray m_deactivatedActions         = null;

            [SerializeField]
            protected GDActionArray m_friendlyScoredActions      = null;
            [SerializeField]
            protected GDActionArray m_enemyScoredActions         = null;

            [SerializeField]
            protected GDActionArray m_capturedByFriendlyActions  = null;
            [SerializeField]
            protected GDActionArray m_capturedByEnemyActions     = null;
            [SerializeField]
            protected GDActionArray m_returnedToNeutralActions   = null;

            public GDActionArray ActivatedActions
            {
                get { return m_activatedActions; }
            }

            public GDActionArray DeactivatedActions
            {
                get { return m_deactivatedActions; }
            }

            public GDActionArray FriendlyScoredActions
            {
                get { return m_friendlyScoredActions; }
            }

            public GDActionArray EnemyScoredActions
            {
                get { return m_enemyScoredActions; }
            }

            public GDActionArray CapturedByFriendlyActions
            {
                get { return m_capturedByFriendlyActions; }
            }

            public GDActionArray CapturedByEnemyActions
            {
                get { return m_capturedByEnemyActions; }
            }

            public GDActionArray ReturnedToNeutralActions
            {
                get { return m_returnedToNeutralActions; }
            }
        }

        /// <summary>
        /// Inspector-assigned actions that recolour the territory. Capture and neutral colour
        /// arrays run on any scoring-state change while the territory is not idle. The reset action
        /// runs on becoming valid and on every activation.
        /// </summary>
        [System.Serializable]
        private class ColourTriggers
        {
            [SerializeField]
            [Tooltip("This action should change the colour of the territories back to neutral")]
            private GDAction m_resetTerritoryColourAction        = null;

            [SerializeField]
            protected GDActionArray m_capturedByFriendlyActions  = null;
            [SerializeField]
            protected GDActionArray m_capturedByEnemyActions     = null;
            [SerializeField]
            protected GDActionArray m_returnedToNeutralActions   = null;

            public GDAction ResetToNeutralAction
            {
                get { return m_resetTerritoryColourAction; }
            }

            public GDActionArray CapturedByFriendlyActions
            {
                get { return m_capturedByFriendlyActions; }
            }

            public GDActionArray CapturedByEnemyActions
            {
                get { return m_capturedByEnemyActions; }
            }

            public GDActionArray ReturnedToNeutralActions
            {
                get { return m_returnedToNeutralActions; }
            }
        }

        /// <summary>
        /// Makes the territory follow a moving platform. It keeps the territory's local position at
        /// a fixed offset from the platform's local position, and the offset is taken once in
        /// Initialise.
        /// </summary>
        [System.Serializable]
        private class MovingPlatformProperties
        {
            [SerializeField]
            protected GDMovingPlatform  m_movingPlatform = null;

            private bool    m_updateRequired = false;
            private Vector3 m_offset         = Vector3.zero;

            public GDMovingPlatform      MovingPlatform
            {
                get { return m_movingPlatform; }
            }

                public bool UpdateRequired
                {
                    get { return m_updateRequired; }
                }

            /// <summary>
            /// Stores offset = platform minus territory. Update then writes territory = platform
            /// minus offset, so the starting separation is kept. Example: platform at (5,0,0) and
            /// territory at (2,0,0) give an offset of (3,0,0); if the platform moves to (8,0,0),
            /// the territory is placed at (5,0,0).
            /// </summary>
            public void Initialise( GDObject territoryObject )
            {
                m_updateRequired = ( m_movingPlatform != null );
                if ( m_updateRequired )
                {
                    m_offset = ( m_movingPlatform.transform.localPosition - territoryObject.transform.localPosition );
                }
                else
                {
                    m_offset = Vector3.zero;
                }
            }

            /// <summary>
            /// Clears the offset and the update flag so IsMobile and UpdateObject stop treating the
            /// territory as moving.
            /// </summary>
            public void Shutdown()
            {
                m_offset = Vector3.zero;
                m_updateRequired = false;
            }

            /// <summary>
            /// Dereferences the platform directly. Callers guard on UpdateRequired, which
            /// Initialise sets only when a platform is assigned.
            /// </summary>
            public void Update( GDObject territoryObject )
            {
                territoryObject.Transform.localPosition = ( m_movingPlatform.Transform.localPosition - m_offset );
            }
        }

        /// <summary>
        /// Shown only while the territory is activating. ActivateTerritoryInternal enables it, and
        /// FinishActivatingInternal and DeactivateTerritoryInternal disable it.
        /// </summary>
        [SerializeField]
        [Tooltip( "The prefab link for the flare component" )]
        private GameObject          m_flareModel              = null;

        /// <summary>
        /// Both arrays run with the colliding object's own context, not the territory's. Enter
        /// actions run when ProcessCollidersQueue starts tracking an object, and exit actions run
        /// when it stops tracking one that is still valid.
        /// </summary>
        [SerializeField]
        [Tooltip( "Actions on object entering" )]
        private GDActionArray       m_onVehicleEnterActions   = new GDActionArray();
        [Tooltip("Actions on object exiting")]
        [SerializeField]
        private GDActionArray       m_onVehicleExitActions    = new GDActionArray();

        /// <summary>
        /// Only exposed through IsInitialTerritory; this class never reads it itself.
        /// </summary>
        [SerializeField]
        [Tooltip( "If this is checked then this will always be the first territory selected by the level flow" )]
        private bool                m_initialTerritory        = false;

        [SerializeField]
        private EventTriggers       m_eventTriggers           = new EventTriggers();
        [SerializeField]
        [Tooltip("Actions that will be executed when the ownership of this territory changes hands !DOC")]
        private ColourTriggers      m_colourTriggers          = new ColourTriggers();

        /// <summary>
        /// Initialised in Awake, shut down in OnBecomeInvalid, and stepped in UpdateObject only
        /// while the level flow is playing.
        /// </summary>
        [SerializeField]
        private MovingPlatformProperties m_movingPlatform;

        /// <summary>
        /// Flare effects: play runs on activation and stop runs on finishing activation. The
        /// activation and deactivation arrays run on entering active and idle respectively.
        /// </summary>
        [SerializeField]
        protected GDAction               m_playFlareFX        = null;
        [SerializeField]
        protected GDAction               m_stopFlareFX        = null;
        [SerializeField]
        protected GDActionArray          m_activationFX       = null;
        [SerializeField]
        protected GDActionArray          m_deactivationFX     = null;


        /// <summary>
        /// Declared here but not read or written anywhere in this class.
        /// </summary>
        protected GameObject         m_activeModel              = null;
        /// <summary>
        /// Replicated over the network by value as a packed uint in NotifyStateChange messages.
        /// </summary>
        protected EState             m_state                    = EState.eIdle;
        /// <summary>
        /// Seconds spent in the current state. It is zeroed by ChangeState, advanced in
        /// UpdateObject, and overwritten from a network timestamp on remote clients.
        /// </summary>
        protected float              m_stateTimer               = 0f;


        private float                m_activatingDuration  = 0f; //time the territory takes to go active
        /// <summary>
        /// Length of the active phase. OnBecomeValid takes it from the game mode properties, unless
        /// the territory lifetime mutator is non-zero, in which case the mutator replaces it.
        /// </summary>
        private float                m_activeDuration      = 0f;
        /// <summary>
        /// Seconds between score awards while a team holds the territory.
        /// </summary>
        private float                m_scoreDuration       = 0f;
        /// <summary>
        /// Accumulates frame time toward m_scoreDuration. It is reset whenever the scoring state
        /// changes, so a new holder starts a fresh interval.
        /// </summary>
        private float                m_scoringTimer        = 0f;
        /// <summary>
        /// One entry per team, indexed by the team ID cast to int. It is rebuilt from zero every
        /// frame in ProcessCollidersQueue and is null after OnBecomeInvalid.
        /// </summary>
        private int[]                m_colliderCount       = null; //number of colliders [team][number]
        /// <summary>
        /// Points per award, indexed by how many of the holding team's objects are inside; counts
        /// past the end use the last entry.
        /// </summary>
        private List<int>            m_pointsPerTeamMember = null;
        /// <summary>
        /// Whole seconds of active time last broadcast, used to throttle the remaining-time
        /// notification to changes of the five-second bucket.
        /// </summary>
        private int                  m_lastRemainingTime   = 0;
        /// <summary>
        /// Team treated as friendly on this client. It decides whether capture and score events use
        /// the friendly or the enemy action arrays.
        /// </summary>
        private Gameplay.TeamManager.TeamID  m_localFriendlyTeamId = TeamManager.TeamID.TeamA;

        /// <summary>
        /// Initial capacity for the three collider lists, so typical counts avoid reallocation.
        /// </summary>
        private const int            c_maxCategoryColliders  = 12;//Tune this value so it saves some allocation time, could also be a level specific value
        /// <summary>
        /// Objects whose enter actions have run and that are counted toward their team.
        /// ProcessCollidersQueue is the only place this list changes.
        /// </summary>
        private List<GDObject>       m_activeCollidingObjects = new List<GDObject>( c_maxCategoryColliders );
        private List<GDVehicleObject> m_collidingVehicles     = new List<GDVehicleObject>( c_maxCategoryColliders ); //all the objects that are inside the collider
        private List<GDDeployableObject> m_collidingDeployablles = new List<GDDeployableObject>( c_maxCategoryColliders ); //all the objects that are inside the collider


        /// <summary>
        /// Which team holds the territory. Each team value is the team index plus one, so team 0
        /// maps to eTeamA and team 1 to eTeamB.
        /// </summary>
        public enum EScoringState
        {
            eNeutral,
            eTeamA,
            eTeamB
        }
        /// <summary>
        /// Recomputed every playing frame. A change triggers the colour and capture actions and
        /// restarts the score timer.
        /// </summary>
        private EScoringState m_scoringState = EScoringState.eNeutral;



        public override GDObjectCategory GetObjectCategory()
        {
            return GDObjectCategory.GameModeFeature;
        }

        /// <summary>
        /// True only while a platform is assigned and the territory is activating or active.
        /// </summary>
        public override bool IsMobile
        {
            get { return ( ( m_movingPlatform.UpdateRequired == true ) && ( m_state != EState.eIdle ) ); }
        }

        public EState CurrentState
        {
            get { return m_state; }
        }

        public bool IsInitialTerritory
        {
            get { return m_initialTerritory; }
        }

        /// <summary>
        /// Number of tracked objects belonging to the holding team, or 0 when neutral.
        /// </summary>
        public int ScorerCount
        {
            get 
            {              
                int returnValue = 0;
                if ( m_scoringState != EScoringState.eNeutral )
                {
                    // Undoes the plus-one mapping of EScoringState: eTeamA (1) reads
                    // m_colliderCount[0].
                    int index = (int)( m_scoringState - 1 );
                    returnValue = m_colliderCount[index];
                }
                return returnValue;
            }
        }

        public EScoringState ScoringState
        {
            get { return m_scoringState; }
        }

        /// <summary>
        /// Progress through the current timed state as a 0 to 1 fraction; it is 0 when idle. With a
        /// zero duration, which is the fallback when no territory properties exist, any positive
        /// timer divides to infinity and clamps to 1, so the state ends on the first frame that
        /// advances the timer.
        /// </summary>
        public float CurrentTween
        {
            get
            {
                float returnValue = 0f;
                if ( CurrentState == EState.eActivating  )
                {
                    returnValue = ( m_stateTimer / m_activatingDuration );
                }
                else if ( CurrentState == EState.eActive )
                {
                    returnValue = ( m_stateTimer / m_activeDuration);
                }

                if ( returnValue < 0f )
                {
                    returnValue = 0f;
                }
                else if ( returnValue > 1f )
                {
                    returnValue = 1f;
                }

                return returnValue;
            }
        }

        /// <summary>
        /// Seconds left before activation completes; it is 0 in any other state.
        /// </summary>
        public float ActivatingTimeRemaining
        {
            get
            {
                float returnValue = 0f;
                if ( CurrentState == EState.eActivating  )
                {
                    returnValue = ( m_activatingDuration - m_stateTimer );
                }

                return returnValue;
            }
        }

        public override void Awake()
        {
            base.Awake();

            // Taking the offset here, before any movement, captures the placement set in the
            // scene.
            m_movingPlatform.Initialise( this );
        }

        /// <summary>
        /// Sets up per-match state. The order matters: the team count array must be allocated
        /// before InitialiseLocalValues loops over its length, and the durations must be cached
        /// before the territory is put into idle.
        /// </summary>
        public override void OnBecomeValid()
        {
            base.OnBecomeValid();

            // Fallback used when there is no local lead entrant or it has no team; otherwise the
            // entrant's team ID replaces it below.
            m_localFriendlyTeamId = TeamManager.TeamID.TeamB; //default value for testing

            //get friendly team id
            GDEntrantObject entrant = Gameplay.EntrantSystem.Instance().LocalLeadEntrant;
            if ( ( entrant != null ) && ( entrant.Team != null ) )
            {
                if ( entrant.Team.ID != m_localFriendlyTeamId )
                {
                    m_localFriendlyTeamId = entrant.Team.ID;
                }
            }


            // Registration happens on every client that validates the object. The matching
            // unregister in OnBecomeInvalid happens only when the object is locally controlled.
            Gameplay.LevelFlow levelFlow = LevelFlow.Instance();
            if ( levelFlow is Gameplay.LevelFlowTerritory )
            {
                Gameplay.LevelFlowTerritory territoryFlow = (levelFlow as Gameplay.LevelFlowTerritory);
                territoryFlow.RegisterContraptionTerritory( this );
            }

            //cache values from game mode rules
            GameModeTerritoryProperties properties = GameModeSpecificProperties.GetCurrentGameModeProperties() as GameModeTerritoryProperties;
            if ( properties != null )
            {
                m_activatingDuration = properties.ActivatingDuration;
                m_activeDuration     = properties.ActiveDuration;
                // A mutator value of 0 means the mutator is not set, so the game mode's active
                // duration is kept.
                float activeDurationMutator = LevelLoadingContext.Instance().GetMutator( Gameplay.Mutator.MutatorType.TerritoryLifetime );
                if ( activeDurationMutator != 0f )
                {
                    m_activeDuration = activeDurationMutator;
                }
                m_scoreDuration      = properties.ScoreDuration;
                m_pointsPerTeamMember = properties.PointsIncrements;
            }
            else
            {
                // Without territory properties, activation and the active phase have zero length,
                // scoring happens every second, and one object scores 15 points (entry 1), as do
                // larger counts, since 15 is the last entry.
                m_activatingDuration = 0f;
                m_activeDuration     = 0f;
                m_scoreDuration      = 1f;
                m_pointsPerTeamMember = new List<int>(2);
                m_pointsPerTeamMember.Add( 10 );
                m_pointsPerTeamMember.Add( 15 );
            }


            // Puts the territory colours back to neutral before anything else runs on it.
            if ( m_colourTriggers.ResetToNeutralAction != null )
            {
                m_colourTriggers.ResetToNeutralAction.Execute( ref m_context );
            }


            //allocate array
            TeamManager teamManager = TeamManager.Instance();
            // One counter per team, so team IDs beyond TeamB still get a slot in the count array.
            int teamCount = teamManager.GetTeamCount();
            m_colliderCount = new int[teamCount];


            //clear local colliders
            m_collidingVehicles.Clear();
            m_collidingDeployablles.Clear();
            m_activeCollidingObjects.Clear();

            
            // Zeroes the timers and the new counts. It relies on m_colliderCount having been
            // allocated just above.
            InitialiseLocalValues();

            // Passing true skips the Deactivated event actions, so the neutral colour set above is
            // not overridden.
            DeactivateTerritoryInternal( true );
        }

        public override void OnBecomeInvalid()
        {
            // Deactivating first lets the idle-state notification fire while the count array and
            // colliders still exist.
            DeactivateTerritoryInternal( true );

            //free up local colliders
            m_colliderCount = null;
            m_collidingVehicles.Clear();
            m_collidingDeployablles.Clear();
            m_activeCollidingObjects.Clear();


            // Stops the moving-platform follow; Awake must run again before it resumes.
            m_movingPlatform.Shutdown();

            if ( IsLocallyControlled == true )
            {
                Gameplay.LevelFlow levelFlow = LevelFlow.Instance();
                if ( levelFlow is Gameplay.LevelFlowTerritory )
                {
                    Gameplay.LevelFlowTerritory territoryFlow = ( levelFlow as Gameplay.LevelFlowTerritory );
                    territoryFlow.UnregisterContraptionTerritory( this );
                }
            }

            base.OnBecomeInvalid();
        }

        /// <summary>
        /// On a level restart, zeroes the timers and team counts and returns to idle, again without
        /// firing the Deactivated actions.
        /// </summary>
        public override void NotifyRestartLevelFlow()
        {
            base.NotifyRestartLevelFlow();

            InitialiseLocalValues();

            DeactivateTerritoryInternal( true );
        }

        /// <summary>
        /// Runs once per frame. Collider tracking runs even when not playing, but the state timers,
        /// scoring state and scoring are only updated while the level flow is Playing.
        /// </summary>
        public override void UpdateObject()
        {
            base.UpdateObject();

            // Must run before the scoring-state check below, because it rebuilds the per-team
            // counts that check reads.
            ProcessCollidersQueue();

            //check if restarting
            if ( ( LevelFlow.Instance() == null ) || ( LevelFlow.Instance().CurrentState != ELevelFlowState.Playing ) )
            {
                return;
            }

            // Follows the platform before the state logic, so this frame's position is current.
            if ( m_movingPlatform.UpdateRequired == true )
            {
                m_movingPlatform.Update( this );
            }


            // Timers advance on every client so remote tweens stay smooth, but only the
            // controlling client ends a state and broadcasts the change.
            switch ( m_state )
            {
                case EState.eIdle:
                    {
                        //nothing happens!
                    }
                    break;

                case EState.eActivating:
                    {
                        m_stateTimer += Time.deltaTime;

                        // CurrentTween clamps to 1, so this fires on the first frame the timer
                        // reaches the activating duration.
                        if ( ( IsLocallyControlled == true ) 
                          && ( CurrentTween >= 1f ) )
                        {
                            FinishActivating();
                        }
                    }
                    break;

                case EState.eActive:
                    {
                        m_stateTimer += Time.deltaTime;

                        if ( ( IsLocallyControlled == true ) 
                          && ( CurrentTween >= 1f ) )
                        {
                            DeactivateTerritory();
                        }
                        else
                        {
                            //periodically send event invokation
                            int cachedRemainingTime = (int)( m_activeDuration - m_stateTimer );
                            // Integer division groups the remaining seconds into five-second
                            // buckets, and a notification is sent only when the bucket changes.
                            // Example: an active duration of 62 gives an initial last value of 62
                            // (bucket 12); at stateTimer 2.1 the remaining time truncates to 59
                            // (bucket 11), so a notification goes out with value 60 and 59 is
                            // stored.
                            if ( ( m_lastRemainingTime / 5) != ( cachedRemainingTime / 5 ) )
                            {
                                m_lastRemainingTime = cachedRemainingTime;
                                GDEventSystem.Instance().RegisterActiveObjectsNotification( ref m_context, 
                                                                                            (int)ActiveObjectNotification.TerritoryTimeRemaining, 
                                                                                            m_lastRemainingTime + 1 );
                            }
                        }
                    }
                    break;
            }


            //check scoring state
            EScoringState scoringState = EScoringState.eNeutral;
            if ( m_state == EState.eActive )
            {
                //NOTE: we cannot allow score from other teams other than the 0th and 1st so we force it
                int leadScoringTeamIndex = -1;
                // Finds the one team with objects inside. If a second team also has objects, the
                // index goes back to -1 and the territory is contested, which leaves it neutral.
                // Example: counts [2,0] give team 0, and counts [1,1] give neutral.
                int collidingTeamsCount = m_colliderCount.Length;
                for ( int loop1 = 0; loop1 < collidingTeamsCount; loop1++ )
                {
                    if ( m_colliderCount[loop1] > 0 )
                    {
                        if ( leadScoringTeamIndex != -1 )
                        {
                            leadScoringTeamIndex = -1;
                            break; //there are multiple teams scoring
                        }
                        else
                        {
                            leadScoringTeamIndex = loop1;
                        }
                    }
                }

                // The found index is capped at the number of EScoringState values minus one, then
                // shifted by one into the enum.
                if ( leadScoringTeamIndex >= 0 )
                {
                    leadScoringTeamIndex = System.Math.Min( leadScoringTeamIndex, ( Engine.EnumUtils.Count<EScoringState>() - 1 ) );
                    scoringState = (EScoringState)( leadScoringTeamIndex + 1 );
                }
            }

            if ( m_scoringState != scoringState )
            {
                // Restarting the score timer means a new holder must stay for a full
                // m_scoreDuration before its first award.
                m_scoringTimer = 0f;
                m_scoringState = scoringState;

                GDActionArray territoryEvents = null;
                GDActionArray colourEvents = null;
                // Capture events are reported from the local client's point of view, so team A
                // taking the territory counts as friendly only for clients on team A.
                switch ( m_scoringState )
                {
                    case EScoringState.eNeutral:
                        {
                            colourEvents  = m_colourTriggers.ReturnedToNeutralActions;
                            territoryEvents = m_eventTriggers.ReturnedToNeutralActions;
                        }
                        break;

                    case EScoringState.eTeamA:
                        {
                            if ( m_localFriendlyTeamId == TeamManager.TeamID.TeamA )
                            {
                                colourEvents  = m_colourTriggers.CapturedByFriendlyActions;
                                territoryEvents = m_eventTriggers.CapturedByFriendlyActions;
                            }
                            else
                            {
                                colourEvents  = m_colourTriggers.CapturedByEnemyActions;
                                territoryEvents = m_eventTriggers.CapturedByEnemyActions;
                            }
                        }
                        break;

                    case EScoringState.eTeamB:
                        {
                            if ( m_localFriendlyTeamId == TeamManager.TeamID.TeamB )
                            {
                                colourEvents  = m_colourTriggers.CapturedByFriendlyActions;
                                territoryEvents = m_eventTriggers.CapturedByFriendlyActions;
                            }
                            else
                            {
                                colourEvents  = m_colourTriggers.CapturedByEnemyActions;
                                territoryEvents = m_eventTriggers.CapturedByEnemyActions;
                            }
                        }
                        break;
                }

                // Colour changes apply while activating or active, but capture events fire only
                // while active. After deactivation to idle, a return to neutral runs neither.
                if ( ( colourEvents != null ) && ( m_state != EState.eIdle ) )
                {
                    colourEvents.Execute( ref m_context );
                }

                if ( ( territoryEvents != null ) && ( m_state == EState.eActive ) )
                {
                    territoryEvents.Execute( ref m_context );
                }
            }


            //check scoring
            if ( ( IsLocallyControlled == true ) &&
                 ( m_scoringState != EScoringState.eNeutral ) )
            {
                ///NOTE: this function only allows the lead team to score (index 0 or 1)

                m_scoringTimer += Time.deltaTime;
                // Subtracting the duration rather than zeroing it keeps any overshoot, so the
                // award rate does not drift with frame time.
                if ( m_scoringTimer >= m_scoreDuration )
                {
                    m_scoringTimer -= m_scoreDuration;

                    int colliderIndex = (int)( m_scoringState - 1 );

                    //determine points to score
                    int points = 0;
                    // Picks the points for the holder's current object count. Example: with
                    // [5,10,20], one object scores 10, two score 20, and four also score 20
                    // because counts past the end use the last entry. An empty list scores 0.
                    int pointsCount = m_pointsPerTeamMember.Count;
                    if ( pointsCount > 0 )
                    {
                        if ( m_colliderCount[colliderIndex] >= pointsCount )
                        {
                            //if insufficent amount of score values given, use last value
                            points = m_pointsPerTeamMember[pointsCount - 1];
                        }
                        else
                        {
                            points = m_pointsPerTeamMember[m_colliderCount[colliderIndex]];

                        }

                    }


                    // The count index is the team index, so it is cast straight back to a team ID.
                    TeamManager.TeamID teamId = (TeamManager.TeamID)colliderIndex;
                    OnTeamScored( teamId, points );
                }
            }

        }

        /// <summary>
        /// Adds the Update flag so the object system calls UpdateObject every frame.
        /// </summary>
        protected override GDUpdateType GetRequiredUpdates()
        {
            GDUpdateType updateType = base.GetRequiredUpdates();
            updateType |= GDUpdateType.Update;
            return updateType;
        }

        protected override GDEntrantObject GetNetworkOwnerEntrant()
        {
            return null;
        }

        /// <summary>
        /// Only records overlap here. Enter actions run later in ProcessCollidersQueue, once the
        /// territory is active and the object is valid and active. Duplicates are ignored.
        /// </summary>
        public override void OnObjectTriggerEnter( GDObject obj )
        {
            base.OnObjectTriggerEnter( obj );

            GDVehicleObject vehicleObject = ( obj as GDVehicleObject );
            if ( ( vehicleObject != null ) &&
                !( m_collidingVehicles.Contains( vehicleObject ) ) )
            {
                m_collidingVehicles.Add( vehicleObject );
            }

            // An object is checked against both types independently, so each list gets only
            // objects of its own type.
            GDDeployableObject vehicleReplacementObject = ( obj as GDDeployableObject );
            if ( ( vehicleReplacementObject != null ) &&
                !( m_collidingDeployablles.Contains( vehicleReplacementObject ) ) )
            {
                m_collidingDeployablles.Add( vehicleReplacementObject );
            }
        }

        /// <summary>
        /// Removing an object from the raw lists makes ProcessCollidersQueue drop it from the
        /// tracked set and run its exit actions on the next update.
        /// </summary>
        public override void OnObjectTriggerExit( GDObject obj )
        {
            base.OnObjectTriggerExit( obj );

            GDVehicleObject vehicleObject = ( obj as GDVehicleObject );
            if ( ( vehicleObject != null ) &&
                ( m_collidingVehicles.Contains( vehicleObject ) ) )
            {
                m_collidingVehicles.Remove( vehicleObject );
            }

            GDDeployableObject vehicleReplacementObject = ( obj as GDDeployableObject );
            if ( ( vehicleReplacementObject != null ) &&
                ( m_collidingDeployablles.Contains( vehicleReplacementObject ) ) )
            {
                m_collidingDeployablles.Remove( vehicleReplacementObject );
            }
        }

        /// <summary>
        /// The controlling client goes idle locally, with the Deactivated actions run, and then
        /// broadcasts the new state with no timestamp.
        /// </summary>
        virtual protected void DeactivateTerritory()
        {
            if ( IsLocallyControlled == true )
            {
                DeactivateTerritoryInternal( false );

                //notify over network
                if ( Networking != null )
                {
                    NetworkUtils.Writer writer = Networking.StartObjectMessage( (uint)ENetMessageTerritoryExtension.NotifyStateChange );
                    writer.WritePackedUInt32( (uint)m_state );
                    Networking.SendToObject( writer, (int)NetworkUtils.SendDestination.AllPlayers );
                }
            }
        }

        /// <summary>
        /// The controlling client starts activation and broadcasts when activation will end on the
        /// shared game clock.
        /// </summary>
        virtual public void ActivateTerritory()
        {
            if ( IsLocallyControlled == true )
            {
                ActivateTerritoryInternal();

                //notify over network
                if ( Networking != null )
                {
                    // ActivateTerritoryInternal has just zeroed m_stateTimer, so this is now plus
                    // the full activating duration. Example: at game time 100 with a duration of
                    // 10, 110 is sent.
                    float timeToSend = (float)GameTime.Time + ( m_activatingDuration - m_stateTimer );
                    NetworkUtils.Writer writer = Networking.StartObjectMessage( (uint)ENetMessageTerritoryExtension.NotifyStateChange );
                    writer.WritePackedUInt32( (uint)m_state );
                    writer.Write( timeToSend );
                    Networking.SendToObject( writer, (int)NetworkUtils.SendDestination.AllPlayers );
                }
            }
        }


        /// <summary>
        /// The controlling client enters the active phase and broadcasts when that phase will end.
        /// </summary>
        virtual public void FinishActivating()
        {
            if ( IsLocallyControlled == true )
            {
                FinishActivatingInternal();

                //notify over network
                if ( Networking != null )
                {
                    // Same scheme as activation: the timer was just zeroed, so this is now plus
                    // the active duration.
                    float timeToSend = (float)GameTime.Time + ( m_activeDuration - m_stateTimer );
                    NetworkUtils.Writer writer = Networking.StartObjectMessage( (uint)ENetMessageTerritoryExtension.NotifyStateChange );
                    writer.WritePackedUInt32( (uint)m_state );
                    writer.Write( timeToSend );
                    Networking.SendToObject( writer, (int)NetworkUtils.SendDestination.AllPlayers );
                }
            }
        }

        /// <summary>
        /// The controlling client applies the points locally and then sends the team index and
        /// points to every player.
        /// </summary>
        virtual public void OnTeamScored( TeamManager.TeamID teamId, int points )
        {
            if ( IsLocallyControlled == true )
            {
                OnTeamScoredInternal( teamId, points );

                //notify over network
                if ( Networking != null )
                {
                    NetworkUtils.Writer writer = Networking.StartObjectMessage( (uint)ENetMessageTerritoryExtension.NotifyTeamScored );
                    int teamIndex = (int)teamId;
                    writer.WritePackedUInt32( (uint)teamIndex );
                    writer.WritePackedUInt32( (uint)points );
                    Networking.SendToObject( writer, (int)NetworkUtils.SendDestination.AllPlayers );
                }
            }
        }

        /// <summary>
        /// Full length of the current timed state, or 0 when idle; pairs with m_stateTimer for
        /// timer displays.
        /// </summary>
        public float GetCurrentTimerDuration()
        {
            float returnValue = 0f;
            switch ( CurrentState )
            {
                case EState.eActivating:
                    returnValue = m_activatingDuration;
                    break;

                case EState.eActive:
                    returnValue = m_activeDuration;
                    break;
            }

            return returnValue;
        }

        /// <summary>
        /// Clears the timers and per-team counts and the raw vehicle list. The deployable list and
        /// the tracked set are left as they are.
        /// </summary>
        private void InitialiseLocalValues()
        {
            m_stateTimer = 0f;
            m_scoringTimer = 0f;

            //reset number of colliders
            for ( int loop1 = 0, teamCount = m_colliderCount.Length; loop1 < teamCount; loop1++ )
            {
                // Requires m_colliderCount to be allocated; it is only allocated in OnBecomeValid.
                m_colliderCount[loop1] = 0;
            }

            //clear local colliders
            m_collidingVehicles.Clear();
        }

        public override void OnNetworkReceiveMessage( uint         messageTypeID, 
                                                      NetworkUtils.Reader reader )
        {
            base.OnNetworkReceiveMessage( messageTypeID, reader );

            // The base handler sees every message first; only IDs in this class's range are
            // decoded here.
            if ( messageTypeID >= (uint)ENetMessageTerritoryExtension.RequestStateChange )
            {
                ENetMessageTerritoryExtension messageType = (ENetMessageTerritoryExtension)messageTypeID;
                switch ( messageType )
                {
                    case ENetMessageTerritoryExtension.NotifyStateChange:
                        {
                            // State changes flow only from the controlling client outward, so the
                            // owner should never receive its own broadcast.
                            Debug.AssertFormat( ( IsLocallyControlled == false ), "This should not be received by the owning client" );

                            EState state = (EState)reader.ReadPackedUInt32();
                            OnReceiveNotifyStateChange( state, reader );
                        }
                        break;

                    case ENetMessageTerritoryExtension.NotifyTeamScored:
                        {
                            OnReceiveNotifyObjectiveScored( reader );
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Replays a broadcast state change. The Internal methods reset m_stateTimer, so the timer
        /// is set from the timestamp after the call, not before it.
        /// </summary>
        virtual protected void OnReceiveNotifyStateChange( EState state, NetworkUtils.Reader reader )
        {
            switch ( state )
            {
                case EState.eIdle:
                    {
                        DeactivateTerritoryInternal( false );
                    }
                    break;

                case EState.eActivating:
                    {
                        ActivateTerritoryInternal();

                        //adjust local value to timestamp
                        float activatingTimestampTime =  reader.ReadSingle();
                        // Rebuilds elapsed time from the broadcast end time. Example: with a
                        // duration of 10, an end time of 110 and a local time of 100.2, the timer
                        // becomes 10 minus 9.8, which is 0.2.
                        m_stateTimer = ( m_activatingDuration - ( activatingTimestampTime - (float)GameTime.Time ) );                        
                    }
                    break;

                case EState.eActive:
                    {
                        FinishActivatingInternal();

                        //adjust local value to timestamp
                        float activeTimestampTime =  reader.ReadSingle();
                        // Same timestamp reconstruction for the active phase, using the active
                        // duration.
                        m_stateTimer = ( m_activeDuration - ( activeTimestampTime - (float)GameTime.Time ) );                     
                    }
                    break;
            }
        }

        /// <summary>
        /// Reads the team index and points in the order OnTeamScored wrote them.
        /// </summary>
        virtual protected void OnReceiveNotifyObjectiveScored( NetworkUtils.Reader reader )
        {
            uint teamIndex = reader.ReadPackedUInt32();
            uint points    = reader.ReadPackedUInt32();

            TeamManager teamManager = TeamManager.Instance();
            // Messages whose team index is at or beyond the local team count are dropped before
            // the cast to a team ID.
            if ( ( teamManager == null ) || ( teamIndex >= (uint)teamManager.GetTeamCount() ) )
            {
                return;
            }

            OnTeamScoredInternal( (TeamManager.TeamID)teamIndex, (int)points );
        }



        /// <summary>
        /// Hides the flare, plays the deactivation effects and enters idle. The bySystem flag only
        /// decides whether the Deactivated event actions run.
        /// </summary>
        virtual public void DeactivateTerritoryInternal( bool deactivatedBySystem = false )
        {
            if ( m_flareModel != null )
            {
                m_flareModel.SetActive( false );
            }
            if ( m_deactivationFX != null )
            {
                m_deactivationFX.Execute( ref m_context );
            }

            //NOTE: we check if it was deactivated because of teh system (level did not start or mode ended etc)
            //      if it was deactivated by the system we do not colour as this would override the ressetToNeutral actions
            if ( deactivatedBySystem == false )
            {
                m_eventTriggers.DeactivatedActions.Execute( ref m_context );
            }

            ChangeState( EState.eIdle );
        }

        /// <summary>
        /// Shows the flare, resets the colours to neutral, announces activation, and enters the
        /// activating state with a zeroed timer.
        /// </summary>
        virtual protected void ActivateTerritoryInternal()
        {
            if ( m_flareModel != null )
            {
                m_flareModel.SetActive( true );
            }
            if ( m_playFlareFX != null )
            {
                m_playFlareFX.Execute( ref m_context );
            }

            // Clears any leftover capture colour from the previous cycle before the territory can
            // be taken again.
            if ( m_colourTriggers.ResetToNeutralAction != null )
            {
                m_colourTriggers.ResetToNeutralAction.Execute( ref m_context );
            }

            // The territory-activating notification goes out here, because ChangeState does not
            // send its game mode notification for the activating state.
            GDEventSystem.Instance().RegisterActiveObjectsNotification( ref m_context, 
                                                                        (int)ActiveObjectNotification.TerritoryActivating, 
                                                                        0 );

            ChangeState( EState.eActivating );
        }

        /// <summary>
        /// Hides the flare, plays the activation effects and Activated actions, announces the
        /// active phase, and then enters eActive.
        /// </summary>
        virtual protected void FinishActivatingInternal()
        {
            if ( m_flareModel != null )
            {
                m_flareModel.SetActive( false );
            }
            if ( m_stopFlareFX != null )
            {
                m_stopFlareFX.Execute( ref m_context );
            }

            if ( m_activationFX != null )
            {
                m_activationFX.Execute( ref m_context );
            }


            m_lastRemainingTime = (int)m_activeDuration; //make sure we don't send a message straight away that would be rejected as duplicate
            // Runs before ChangeState, so actions here see the territory still in eActivating.
            m_eventTriggers.ActivatedActions.Execute( ref m_context );
            GDEventSystem.Instance().RegisterActiveObjectsNotification( ref m_context, 
                                                                        (int)ActiveObjectNotification.TerritoryActive, 
                                                                        0 );

            ChangeState( EState.eActive );
        }

        /// <summary>
        /// Adds the points to the territory level flow and fires the friendly or enemy scored
        /// actions. Nothing happens when the level flow is not a territory flow.
        /// </summary>
        virtual protected void OnTeamScoredInternal( TeamManager.TeamID teamId, int points )
        {
            LevelFlowTerritory territoryLevelFlow = LevelFlow.Instance() as Gameplay.LevelFlowTerritory;
            if ( territoryLevelFlow != null )
            {
                // The level flow is told once per point, so an award of 15 points makes 15 calls.
                for ( int point = 0; point < points; ++point )
                {
                    territoryLevelFlow.OnTeamScored( teamId );
                }


                GDActionArray events;
                // Friendly is judged against this client's team, so the same score fires friendly
                // actions on one team's clients and enemy actions on the other's.
                if ( teamId == m_localFriendlyTeamId )
                {
                    events = m_eventTriggers.FriendlyScoredActions;
                }
                else
                {
                    events = m_eventTriggers.EnemyScoredActions;
                }

                if ( events != null )
                {
                    events.Execute( ref m_context );
                }
            }
        }

        /// <summary>
        /// Sets the state, zeroes the timer, and for idle and active sends the state as a game mode
        /// notification.
        /// </summary>
        protected void ChangeState( EState newState )
        {
            m_state = newState;
            m_stateTimer = 0f;

            // Activating is excluded here; its notification goes out separately in
            // ActivateTerritoryInternal.
            if ( m_state != EState.eActivating )
            {
                LevelFlow levelFlow = LevelFlow.Instance();
                if ( ( levelFlow != null ) && ( levelFlow.CurrentState == ELevelFlowState.Playing ) )
                {
                    //cannot generate game mode events if restarting (or not playing)
                    GDEventSystem eventSystem = GDEventSystem.Instance();
                    // The state's enum value is the notification ID, so the EState ordering is
                    // part of this interface.
                    eventSystem.RegisterGameModeObjectNotification( ref m_context, (int)m_state, 0 );
                }
            }
        }

        /// <summary>
        /// Reconciles the raw trigger lists with the tracked set, then recounts per team. While the
        /// territory is active, new valid and active objects are added and their enter actions run.
        /// Each object is counted toward its owner's team, unless it has left, stopped being
        /// active, or the territory is no longer active; in those cases it is dropped and its exit
        /// actions run.
        /// </summary>
        protected void ProcessCollidersQueue()
        {
            //add objects to simulated trigger enter

            bool addCollidingObjects = ( m_state == EState.eActive );
            // Outside the active state nothing new is tracked, and the removal pass below drops
            // everything already tracked.
            if ( addCollidingObjects == true )
            {
                //add colliding vehicles
                for ( int collidingObjectCount = m_collidingVehicles.Count, collidingObjectIndex = 0;
                      collidingObjectIndex < collidingObjectCount;
                      collidingObjectIndex++ )
                {
                    GDVehicleObject vehicleObject = m_collidingVehicles[collidingObjectIndex];
                    // The membership test comes before the validity checks so an object already
                    // tracked is not entered again.
                    if ( ( m_activeCollidingObjects.Contains( vehicleObject ) == false ) &&
                         ( vehicleObject       != null ) &&
                         ( vehicleObject.IsValid == true ) && 
                         ( vehicleObject.Status == GDObjectStatus.Active ) )
                    {
                        //execute trigger
                        GDContext context = vehicleObject.Context;
                        m_onVehicleEnterActions.Execute( ref context );

                        //keep track
                        m_activeCollidingObjects.Add( vehicleObject );
                    }
                }

                //add colliding vehicle deployables
                for ( int collidingObjectCount = m_collidingDeployablles.Count, collidingObjectIndex = 0;
                      collidingObjectIndex < collidingObjectCount;
                      collidingObjectIndex++ )
                {
                    GDDeployableObject deployableObject = m_collidingDeployablles[collidingObjectIndex];
                    // Deployables are tracked only if their category is VehicleReplacement, so
                    // other deployables in the trigger are ignored.
                    if ( m_activeCollidingObjects.Contains( deployableObject ) == false )
                    {
                        if ( ( deployableObject       != null ) &&
                             ( deployableObject.IsValid == true ) &&
                             ( deployableObject.Status == GDObjectStatus.Active ) &&
                             ( deployableObject.GetObjectCategory() == GDObjectCategory.VehicleReplacement ) )
                        {
                            //execute trigger
                            GDContext context = deployableObject.Context;
                            m_onVehicleEnterActions.Execute( ref context );

                            //keep track
                            m_activeCollidingObjects.Add( deployableObject );
                        }
                    }
                    //deal with a deployabled that has changed to a vehicle object
                    else if ( m_activeCollidingObjects.Contains( deployableObject.Context.OwnerVehicle ) == true )
                    {
                        // When a tracked replacement's owner vehicle is also tracked, the
                        // replacement is dropped without exit actions, so the pair is counted
                        // once.
                        m_activeCollidingObjects.Remove( deployableObject );
                    }
                }
            }

            //keep track of collider count
            for ( int teamCount = m_colliderCount.Length, teamIndex = 0; teamIndex < teamCount; teamIndex++ )
            {
                // Counts are rebuilt from zero each frame, so they always match the tracked set
                // after this pass.
                m_colliderCount[teamIndex] = 0;
            }

            //add to the colliding count and check if we need to remove the object

            for ( int collidingObjectCount = m_activeCollidingObjects.Count, collidingObjectIndex = 0;
                  collidingObjectIndex < collidingObjectCount;
                  collidingObjectIndex++ )
            {
                // This loop removes from the list it walks, so removals adjust both the index and
                // the count.
                bool removeFromList = false;
                GDObject collidingObject = m_activeCollidingObjects[collidingObjectIndex];
                // A destroyed or no-longer-active object is dropped regardless of the territory
                // state.
                bool isObjectRemoving = ( ( collidingObject == null ) || ( collidingObject.Status != GDObjectStatus.Active ) );

                if ( ( addCollidingObjects == false ) ||
                        ( isObjectRemoving == true ) )
                {
                    //force removal because:
                    //  scoring event missed (not caused by Simulated Collision Event system)
                    //  object removing from scene
                    removeFromList = true;
                }
                else
                {
                    //we test if the object is deployable and is no longer in the colliding list
                    GDVehicleObject vehicleObject = ( collidingObject as GDVehicleObject );
                    // A tracked object whose trigger exit has already removed it from its raw list
                    // is dropped here.
                    if ( ( vehicleObject != null ) &&
                         ( m_collidingVehicles.Contains( vehicleObject ) == false ) )
                    {
                        removeFromList = true;
                    }

                    GDDeployableObject deployableObject = ( collidingObject as GDDeployableObject );
                    if ( ( deployableObject != null ) &&
                         ( m_collidingDeployablles.Contains( deployableObject ) == false ) )
                    {
                        removeFromList = true;
                    }
                }


                //remove from the list
                if ( removeFromList == true )
                {
                    //execute trigger if the object still valid
                    if ( ( collidingObject != null ) && ( collidingObject.IsValid == true ) )
                    {
                        // Exit actions run with the object's own context, and only if it is still
                        // valid; destroyed objects are dropped silently.
                        GDContext context = collidingObject.Context;
                        m_onVehicleExitActions.Execute( ref context );
                    }

                    //remove from list
                    m_activeCollidingObjects.Remove( collidingObject );
                    // Stepping back one re-reads the slot the next element shifted into, and
                    // shrinking the count keeps the loop within the shorter list.
                    collidingObjectIndex--;
                    collidingObjectCount--;
                }
                //adjust colliding count
                else
                {
                    // Counts toward the team of the object's owner, indexed by the team ID; the
                    // array has one slot per team.
                    int teamIndex = (int)collidingObject.Context.Owner.Team.ID;
                    m_colliderCount[teamIndex]++;
                }

            }

        }
    }

}
