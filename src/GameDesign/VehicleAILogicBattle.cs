/*
 * Drives a computer-controlled vehicle in battle modes by running one active locomotion state and
 * a set of per-weapon combat actions every frame. Initialise creates every locomotion state
 * object, starts in idle, picks a random delay before firing is allowed, builds combat actions
 * from the vehicle's weapons, and records whether a navmesh lies near the spawn point. Without
 * that navmesh, Update only fills the aggro timers and then returns. On each controllable frame,
 * Update refreshes the nearby-vehicle list on a timer. HandleAggro and CalculateAggro then pick a
 * vehicle to seek or heal, and Update ticks the locomotion state, runs combat actions, may switch
 * to fleeing, and checks for low health. Every locomotion switch here goes through
 * ChangeLocomotionState or ReplaceLocomotionState, which respect the current state's
 * CanStateBeOverwritten unless forced.
 */
using AI;
using Engine;
using Gameplay;
using System.Collections.Generic;
using Tutorials;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace GameDesign
{
    /// <summary>
    /// Battle-mode AI logic built on VehicleAILogic; Initialise must run before Update, because
    /// Update relies on the lists and state objects created there.
    /// </summary>
    public class VehicleAILogicBattle : VehicleAILogic
    {
        /// <summary>
        /// Seconds between refreshes of m_nearPlayers; FindVehicles adds up frame time and rescans
        /// once the total passes this value, so there are at most about two scans per second.
        /// </summary>
        private const float c_timeBetweenVisualScans = 0.5f;
        /// <summary>
        /// Squared 150-unit radius passed to NearbyVehicles; it is kept squared so distance checks
        /// can skip a square root.
        /// </summary>
        private const float c_visualRangeSqr = 150f * 150f;
        /// <summary>
        /// Scales how fast aggro and weapon reaction timers decay once their condition is lost:
        /// they drain at half the rate they rose, so 1 second of build-up takes 2 seconds to drain.
        /// </summary>
        private const float c_cooldownMultiplier = 0.5f;
        /// <summary>
        /// Squared 200-unit radius; HandleAggro skips enemy targeting while the vehicle is this
        /// close to an uncarried bomb or an uncarried enemy flag.
        /// </summary>
        private const float c_ignorePlayersForObjectiveRangeSqr = 200f * 200f;
        /// <summary>
        /// Squared 100-unit radius; an enemy from the avoid list inside it triggers fleeing in
        /// AvoidMegaWeapons.
        /// </summary>
        private const float c_shouldAvoidVehicleRangeSqr = 100f * 100f;
        /// <summary>
        /// Bounds of the random delay drawn in Initialise, during which combat actions may not
        /// fire; for example, a delay of 1.1 seconds suppresses firing for about 66 frames at 60
        /// fps.
        /// </summary>
        private const float c_startingCooldownMin = 0.2f;
        private const float c_startingCooldownMax = 1.8f;

        /// <summary>
        /// Waypoint exposed through LastUsedWaypoint; this class only stores it.
        /// </summary>
        private Engine.AIWaypointComponent m_lastUsedWaypoint;
        /// <summary>
        /// Nearby vehicles with their squared distances, filled in place by
        /// AIManager.NearbyVehicles in FindVehicles and read by HandleAggro; it is created in
        /// Initialise with a capacity equal to the entrant count.
        /// </summary>
        private List<AI.VehicleWithDistance> m_nearPlayers;

        /// <summary>
        /// Time accumulated since the last scan; it starts at zero, so the first scan happens only
        /// after 0.5 seconds of controllable frames.
        /// </summary>
        private float m_visualScanTimer = 0.0f;

        /// <summary>
        /// The single active locomotion state; it is set to idle in Initialise and afterwards
        /// replaced only by ChangeLocomotionState or ReplaceLocomotionState.
        /// </summary>
        private AIState m_locomotionState = null;
        /// <summary>
        /// Set once in Initialise from a navmesh sample taken within 25 units of the spawn
        /// position; when it is false, Update returns right after filling the aggro timers, so this
        /// class never steers or fires the vehicle.
        /// </summary>
        private bool m_navmeshExists = false;

        /// <summary>
        /// One action per usable weapon, rebuilt by ComputeCombatActions; the capacity of 12 only
        /// preallocates.
        /// </summary>
        private List<AICombatAction> m_combatActions = new List<AICombatAction>(12);

        // Filtered enemy and ally vehicles.
        private List<AI.VehicleWithDistance> m_filteredEnemies;
        /// <summary>
        /// Allies holds only teammates below max HP, and only when this vehicle is the ambulance;
        /// both lists are cleared and refilled on every HandleAggro call.
        /// </summary>
        private List<AI.VehicleWithDistance> m_filteredAllies;

        /// <summary>
        /// Per-vehicle aggro bookkeeping stored by value in m_vehicleTimers; because this is a
        /// struct, any change must be written back into the list, as CalculateAggro does.
        /// </summary>
        public struct AggroTimer
        {
            /// <summary>
            /// Both timers start at zero, so the first frame on which the vehicle is seen draws a
            /// fresh reaction time.
            /// </summary>
            public AggroTimer(int vehicleUniqueId)
            {
                m_startSeekingAfter = 0.0f;
                m_timeUntilStartSeeking = 0.0f;
                m_vehicleUniqueId = vehicleUniqueId;
            }

            /// <summary>
            /// Reaction delay in seconds, drawn from AIDifficulty whenever the count restarts;
            /// seeking begins once AggroCompleteTimer exceeds it.
            /// </summary>
            public float SeekAfter
            {
                get { return m_startSeekingAfter; }
                set { m_startSeekingAfter = value; }
            }

            /// <summary>
            /// Seconds accumulated while the vehicle stays nearby; it is reset to zero when seeking
            /// triggers and decays while the vehicle is out of range.
            /// </summary>
            public float AggroCompleteTimer
            {
                get { return m_timeUntilStartSeeking; }
                set { m_timeUntilStartSeeking = value; }
            }

            /// <summary>
            /// Compared with GDVehicleObject.UniqueID; it is the only link back to the vehicle,
            /// which is found again by searching the vehicle system.
            /// </summary>
            public int VehicleUniqueId
            {
                get { return m_vehicleUniqueId; }
            }

            private float m_startSeekingAfter;
            private float m_timeUntilStartSeeking;
            private int m_vehicleUniqueId;
        }
        /// <summary>
        /// Filled on the first Update with one entry per vehicle in m_vehicleSystem, and only while
        /// the list is empty, so vehicles added after that have no timer.
        /// </summary>
        private List<AggroTimer> m_vehicleTimers = new List<AggroTimer>(12);

        // Wait for a bit before we do any combat actions (fire our weapons).
        private float m_startingCooldown;

        /// <summary>
        /// Cached singleton used to count entrants per team in Initialise.
        /// </summary>
        private EntrantSystem m_entrantSystem;

        // DronePlatform
        public bool OnPlatform { get; set; }
        public string DronePlatformAssocitedAnimation { get; set; }

        /// <summary>
        /// Cached AIManager instance, used for the game mode, nearby scans and the avoid list.
        /// </summary>
        AI.AIManager m_aiManager;

        // Locomotion States
        public AILocomotionStateCapturingTerritory LocStateCaptureTerritory { get { return m_locStateCaptureTerritory; } }
        /// <summary>
        /// Each state object is created once in Initialise and reused; callers call Setup on a
        /// state and then pass it to ChangeLocomotionState.
        /// </summary>
        private AILocomotionStateCapturingTerritory m_locStateCaptureTerritory;
        public AILocomotionStateCarryingFlag LocStateCarryingFlag { get { return m_locStateCarryingFlag; } }
        private AILocomotionStateCarryingFlag m_locStateCarryingFlag;
        public AILocomotionStateDeSnagging LocStateDeSnagging { get { return m_locStateDeSnagging; } }
        private AILocomotionStateDeSnagging m_locStateDeSnagging;
        public AILocomotionStateFleeing LocStateFleeing { get { return m_locStateFleeing; } }
        private AILocomotionStateFleeing m_locStateFleeing;
        public AILocomotionStateGoToPoint LocStateGoToPoint { get { return m_locStateGoToPoint; } }
        private AILocomotionStateGoToPoint m_locStateGoToPoint;
        public AILocomotionStateIdle LocStateIdle { get { return m_locStateIdle; } }
        private AILocomotionStateIdle m_locStateIdle;
        public AILocomotionStateProtectFlag LocStateProtectFlag { get { return m_locStateProtectFlag; } }
        private AILocomotionStateProtectFlag m_locStateProtectFlag;
        public AILocomotionStateRoamArea LocStateRoamArea { get { return m_locStateRoamArea; } }
        private AILocomotionStateRoamArea m_locStateRoamArea;
        public AILocomotionStateSeeking LocStateSeeking { get { return m_locStateSeeking; } }
        private AILocomotionStateSeeking m_locStateSeeking;
        public AILocomotionStateSeekingHealth LocStateSeekingHealth { get { return m_locStateSeekingHealth; } }
        private AILocomotionStateSeekingHealth m_locStateSeekingHealth;
        public AILocomotionStateSeekingToHealAlly LocStateSeekingToHealAlly { get { return m_locStateSeekingToHealAlly; } }
        private AILocomotionStateSeekingToHealAlly m_locStateSeekingToHealAlly;
        public AILocomotionStateStayOnDronePlatform LocStateStayOnDronePlatform { get { return m_locStateStayOnDronePlatform; } }
        private AILocomotionStateStayOnDronePlatform m_locStateStayOnDronePlatform;
        public AILocomotionStateSupporting LocStateSupporting { get { return m_locStateSupporting; } }
        private AILocomotionStateSupporting m_locStateSupporting;
        public AILocomotionStateWandering LocStateWandering { get { return m_locStateWandering; } }
        private AILocomotionStateWandering m_locStateWandering;
        public AILocomotionStateStop LocStateStop { get { return m_locStateStop; } }
        private AILocomotionStateStop m_locStateStop;

        // Set this to false to freeze locomotion updates for debugging.
        public bool UpdateLocomotion { get; set; }
        public AIWaypointComponent LastUsedWaypoint { get { return m_lastUsedWaypoint; } set { m_lastUsedWaypoint = value; } }
        /// <summary>
        /// The same list instance that FindVehicles refreshes, so callers see new contents at most
        /// every half second.
        /// </summary>
        public List<AI.VehicleWithDistance> NearbyPlayers { get { return m_nearPlayers; } }
        public AIState LocomotionState { get { return m_locomotionState; } }
        public List<AICombatAction> CombatActions { get { return m_combatActions; } }
        /// <summary>
        /// Returns the squared range, not a distance.
        /// </summary>
        public float VisualRangeSqr { get { return c_visualRangeSqr; } }
        /// <summary>
        /// Exposes the struct list directly; editing an element only takes effect if the changed
        /// copy is assigned back.
        /// </summary>
        public List<AggroTimer> AggroTimers { get { return m_vehicleTimers; } }

        /// <summary>
        /// Must be called before Update; it creates every locomotion state, the idle starting
        /// state, the combat actions and the vehicle lists.
        /// </summary>
        public override void Initialise(GDVehicleAIComponent AIComponent, GDVehicleObject vehicle)
        {
            base.Initialise(AIComponent, vehicle);

            m_aiManager = AIManager.Instance();
            m_entrantSystem = EntrantSystem.Instance();

            // Create Locomotion states.
            m_locStateCarryingFlag = new AILocomotionStateCarryingFlag(this);
            m_locStateCaptureTerritory = new AILocomotionStateCapturingTerritory(this);
            m_locStateDeSnagging = new AILocomotionStateDeSnagging(this);
            m_locStateFleeing = new AILocomotionStateFleeing(this);
            m_locStateGoToPoint = new AILocomotionStateGoToPoint(this);
            m_locStateIdle = new AILocomotionStateIdle(this);
            m_locStateProtectFlag = new AILocomotionStateProtectFlag(this);
            m_locStateRoamArea = new AILocomotionStateRoamArea(this);
            m_locStateSeeking = new AILocomotionStateSeeking(this);
            m_locStateSeekingHealth = new AILocomotionStateSeekingHealth(this);
            m_locStateSeekingToHealAlly = new AILocomotionStateSeekingToHealAlly(this);
            m_locStateStayOnDronePlatform = new AILocomotionStateStayOnDronePlatform(this);
            m_locStateSupporting = new AILocomotionStateSupporting(this);
            m_locStateWandering = new AILocomotionStateWandering(this);
            m_locStateStop = new AILocomotionStateStop(this);

            UpdateLocomotion = true;

            // Initialise locomotion.
            LocStateIdle.Setup(0.0f, false);
            // Idle is assigned directly rather than through ChangeLocomotionState, because
            // m_locomotionState is still null and so has no CanStateBeOverwritten to check and no
            // Exit to call.
            m_locomotionState = LocStateIdle;

            // Set a random starting cooldown.
            m_startingCooldown = Random.Range(c_startingCooldownMin, c_startingCooldownMax);

            // Reads the game mode from m_aiManager, so it has to run after the singleton is
            // cached.
            ComputeCombatActions();

            // Check that we have a valid NavMesh.
            NavMeshHit hit;
            // Samples every area (mask -1) within 25 units of the spawn; only the returned hit
            // flag decides m_navmeshExists.
            NavMesh.SamplePosition(Vehicle.transform.position, out hit, 25.0f, -1);
            m_navmeshExists = hit.hit;

            // Counts entrants per team; entrants with no team, or with any other team, count for
            // neither side.
            int numBlueVehicles = 0;
            int numRedVehicles = 0;
            for (int i = 0, limiti = m_entrantSystem.GetEntrantCount(); i < limiti; ++i)
            {
                GDEntrantObject entrant = m_entrantSystem.GetEntrant(i);
                Gameplay.Team entrantTeam = entrant.Team;
                if (entrantTeam != null && entrantTeam.ID == TeamManager.TeamID.TeamA)
                    ++numBlueVehicles;
                else if (entrantTeam != null && entrantTeam.ID == TeamManager.TeamID.TeamB)
                    ++numRedVehicles;
            }
            // The enemy list is sized to the larger team, so 4 blue and 3 red gives a capacity of
            // 4; this only presizes the list.
            if (numBlueVehicles > numRedVehicles)
                m_filteredEnemies = new List<AI.VehicleWithDistance>(numBlueVehicles);
            else
                m_filteredEnemies = new List<AI.VehicleWithDistance>(numRedVehicles);
            m_filteredAllies = new List<AI.VehicleWithDistance>(m_filteredEnemies.Count);

            // Presized to the entrant count, so a scan normally fills it without growing.
            m_nearPlayers = new List<VehicleWithDistance>(m_entrantSystem.GetEntrantCount());
        }

        /// <summary>
        /// Per-frame driver whose order matters: aggro picks a state before the locomotion update,
        /// combat actions run after it, and fleeing or health seeking may then switch state, which
        /// ticks on the next frame.
        /// </summary>
        public override void Update()
        {
            // Retries every frame until at least one timer exists, so an empty vehicle system
            // leads to a check on each frame.
            if (m_vehicleTimers.Count == 0)
            {
                int numVehicles = m_vehicleSystem.GetVehicleCount();
                for (int i = 0; i < numVehicles; ++i)
                {
                    m_vehicleTimers.Add(new AggroTimer(m_vehicleSystem.GetVehicle(i).UniqueID));
                }
            }
            // Comes after the timer setup, so aggro timers exist even for vehicles that never act.
            if (false == m_navmeshExists)
                return;

            bool isControllable = m_vehicle.IsControllable && !m_vehicle.IsDestroyed;
            // Combat is allowed only while the vehicle is controllable, not destroyed, and the
            // level flow is in its Playing state.
            bool levelFlowIsPlaying = isControllable && (LevelFlow.Instance().CurrentState == ELevelFlowState.Playing);

            // Cooldown before acting.
            if (levelFlowIsPlaying && (m_startingCooldown > 0.0f))
            {
                // Wait before executing combat actions.
                levelFlowIsPlaying = false;

                // Counts down only on frames where combat would otherwise be allowed, so time
                // spent before play starts, or while dead, does not shorten it.
                m_startingCooldown -= Time.deltaTime;
            }

            // Stop execution if we are not allowed to control this vehicle (because we are dead, or another human player is in control)
            if (false == isControllable)
            {
                // A destroyed vehicle is forced back to idle; forcing bypasses
                // CanStateBeOverwritten.
                if (m_vehicle.IsDestroyed && !(LocomotionState is AILocomotionStateIdle))
                {
                    LocStateIdle.Setup(0.0f, false);

                    // ChangeState returns true here because the target is idle and differs from
                    // the current state, so the method returns before clearing weapons on that
                    // frame; on the next frame the state is already idle and the weapons are
                    // cleared below.
                    if (ChangeLocomotionState(LocStateIdle, true))
                        return;
                }
                // WeaponsToFire is cleared first, and false tells each action it may not fire.
                PerformCombatActions(false);

                return;
            }

            // Reinserted this seeking code as this is why AI is chasing in vults and stupid maps as well as 4_BattleMap.
            // With this code removed, there are not enough checks to determine whether to switch to seek away.
            FindVehicles();
            // Must come after FindVehicles, because it filters m_nearPlayers.
            HandleAggro();
            

            // UpdateLocomotion toggle allows freezing locomotion updates for debugging.
            if (UpdateLocomotion && m_levelContext.HasAiMovement)
            {
                // Captured before the state's Update runs, so the steering override below applies
                // to the state that was active at the start of this frame, even if Update switches
                // state.
                AILocomotionStateNavigating navigatingState = LocomotionState as AILocomotionStateNavigating;
                m_locomotionState.Update();
                // Extra steering calcuations on runway for more dynamic and smooth vehicle behaviour.
                if (navigatingState != null && navigatingState.DynamicPath.Status == UnityEngine.NavMeshPathStatus.PathComplete && navigatingState.DynamicPath.Corners.Count > 1)
                {
                    // Points from the vehicle toward the next path corner, so this is the
                    // direction toward the corner.
                    TwinStickSteeringVector = (navigatingState.DynamicPath.Corners[1] - Vehicle.transform.position).normalized;
                }
            }
            else
                StopVehicle();


            // Perform combat actions
            PerformCombatActions(levelFlowIsPlaying);

            // Check whether carried objective is still in active play.

            bool isUnderwayBomb = AIManager.Instance().Bomb == null ? false : AIManager.Instance().Bomb.ScoringState == GDContraptionObjectiveBomb.EScoringState.eCountingDown;
            bool isCarryingObjective = AIManager.Instance().IsVehicleCarryingObjective(Vehicle);
            // Null when the current state has no target or targets something other than a vehicle.
            GDVehicleObject targetVehicle = LocomotionState.TargetObject as GDVehicleObject;
            // Calls AvoidMegaWeapons in any of four cases: carrying the bomb before it counts
            // down, carrying a flag more than 50 units from the team's own base, standing outside
            // the active territory, or chasing a vehicle that carries no objective.
            if (
                (isCarryingObjective && !isUnderwayBomb && AIManager.Instance().GameMode == EGameMode.BombDelivery)
                || (isCarryingObjective && !AIManager.Instance().IsVehicleNearFlagBase(Vehicle, Vehicle.Team, 50.0f) && AIManager.Instance().GameMode == EGameMode.CaptureTheFlag)
                || (!AIManager.Instance().IsVehicleInActiveTerritory(Vehicle) && AIManager.Instance().GameMode == EGameMode.Territory)
                || (targetVehicle != null && !AIManager.Instance().IsVehicleCarryingObjective(targetVehicle))               
                )
            {
                AvoidMegaWeapons();
            }

            // Runs after avoidance, and its switch is not forced, so a state set by fleeing this
            // frame blocks health seeking if that state cannot be overwritten.
            CheckHealth();

            // Runs last, after the steering, throttle and fire flags for this frame have been set
            // above.
            base.Update();
        }

        /// <summary>
        /// Refreshes m_nearPlayers at most once per c_timeBetweenVisualScans; between scans the
        /// list keeps its old entries, including vehicles destroyed since, which HandleAggro skips.
        /// </summary>
        public void FindVehicles()
        {
            m_visualScanTimer += Time.deltaTime;
            if (m_visualScanTimer > c_timeBetweenVisualScans)
            {
                // Reset to zero rather than reduced by the interval, so leftover time is dropped;
                // a total of 0.52 s starts the next wait from 0.
                m_visualScanTimer = 0.0f;
                
                // Fills m_nearPlayers in place through ref, passing this vehicle as the last
                // argument.
                m_aiManager.NearbyVehicles(Vehicle.transform.position, c_visualRangeSqr, ref m_nearPlayers, Vehicle);
            }
        }

        /// <summary>
        /// Sorts nearby vehicles into enemies and wounded allies; then, unless the vehicle is busy
        /// or near an objective, it asks CalculateAggro for a target and switches to seeking or
        /// ally healing.
        /// </summary>
        private void HandleAggro()
        {
            // Filtering the list once so we don't need to check who is who for every vehicle.
            m_filteredEnemies.Clear();
            m_filteredAllies.Clear();
            // The ambulance is recognised by asset name; only then are wounded allies collected
            // and healing considered.
            bool isHealthVehicle = (Vehicle.VehicleAsset).name == AI.AIDefines.s_vehicleAmbulance;
            for (int i = 0; i < m_nearPlayers.Count; i++)
            {
                if (m_nearPlayers[i].vehicle.IsDestroyed) continue; // Don't process destroyed vehicles
                
                // Vehicles in the avoid list are never targeted.
                if (m_aiManager.VehiclesToBeAvoided.Contains(m_nearPlayers[i].vehicle))
                    continue;

                // Ignore tutorial vehicles so AI doesn't try and seek them
                if(m_aiManager.ShouldVehicleBeIgnored(m_nearPlayers[i].vehicle))
                    continue;

                // Teamless vehicles fall into the enemy branch, as do vehicles on any other team.
                if (m_nearPlayers[i].vehicle.Team != null && m_nearPlayers[i].vehicle.Team == Vehicle.Team)
                {
                    // Allies at full HP are dropped; an ally at 80 of 100 HP is kept.
                    if (isHealthVehicle && m_nearPlayers[i].vehicle.VehicleHealth.CurrentHP < m_nearPlayers[i].vehicle.VehicleHealth.MaxHP)
                    {
                        m_filteredAllies.Add(m_nearPlayers[i]);
                    }
                }
                else
                {
                    m_filteredEnemies.Add(m_nearPlayers[i]);
                }
            }
            TutorialModule.ETutorialStage tutorialStage = m_aiManager.TutorialModeInstance.GetCurrentTutorialStageId();

            // The lists are filled before these early returns, but targeting stops while seeking
            // health, carrying an objective, or in either of these two tutorial stages.
            if (LocomotionState is AILocomotionStateSeekingHealth || 
                    AIManager.Instance().IsVehicleCarryingObjective(Vehicle) ||
                    tutorialStage == TutorialModule.ETutorialStage.BattleWithAI ||
                    tutorialStage == TutorialModule.ETutorialStage.MegaTutorial)
                return;

            // Avoid aggro if the active vehicles are close to a relevant game object already
            if (AIManager.Instance().GameMode == EGameMode.BombDelivery && AIManager.Instance().Bomb != null)
            {
                // Only an uncarried bomb within 200 units suppresses aggro; once someone carries
                // it, targeting resumes.
                if (AIManager.Instance().Bomb.Courrier == null &&
                    Vector3.SqrMagnitude(Vehicle.transform.position - AIManager.Instance().Bomb.transform.position) < c_ignorePlayersForObjectiveRangeSqr)
                    return;
            }

            if (AIManager.Instance().GameMode == EGameMode.CaptureTheFlag)
            {
                for (int i = 0, limiti = AIManager.Instance().FlagsInformation.Count; i < limiti; ++i)
                {
                    var flag = AIManager.Instance().FlagsInformation[i];
                    // Considers only enemy-team flags that nobody carries; it reads
                    // Vehicle.Team.ID directly, so this mode needs the vehicle to have a team.
                    if (flag.TeamId != Vehicle.Team.ID && flag.Flag.Courrier == null &&
                        Vector3.SqrMagnitude(Vehicle.transform.position - flag.Flag.transform.position) < c_ignorePlayersForObjectiveRangeSqr)
                        return;
                }
            }

            // Enemies are evaluated first; for an ambulance, an ally picked by the faster ally
            // timer replaces the enemy.
            var vehicleToTarget = CalculateAggro(m_filteredEnemies);
            GDVehicleObject friendlyTarget = null;
            if(isHealthVehicle)
            {
                // For an ambulance, CalculateAggro runs twice per frame, once per list, so the
                // same timers are advanced or decayed by both calls.
                friendlyTarget = CalculateAggro(m_filteredAllies, true);
            }            

            if (friendlyTarget != null)
            {
                vehicleToTarget = friendlyTarget;
            }
            

            // With no target, the current state is left as it is.
            if (vehicleToTarget == null) return;

            // Team membership decides the state: teammates are healed and every other vehicle is
            // sought.
            if (vehicleToTarget.Team != null && vehicleToTarget.Team == Vehicle.Team)
            {
                m_locStateSeekingToHealAlly.Setup(vehicleToTarget);
                // The switch is not forced, so it is skipped when the current state cannot be
                // overwritten.
                ChangeLocomotionState(m_locStateSeekingToHealAlly);
            }
            else
            {
                m_locStateSeeking.Setup(vehicleToTarget, false, false);
                ChangeLocomotionState(m_locStateSeeking);
            }
        }

        /// <summary>
        /// Returns a vehicle to seek, or null. When the current state's target is not a vehicle,
        /// which includes having no target, nearby vehicles are timed through m_vehicleTimers and
        /// one is returned once its reaction delay has elapsed.
        /// </summary>
        private GDVehicleObject CalculateAggro(List<AI.VehicleWithDistance> filteredVehicles, bool checkingAllies = false)
        {
            // An empty list returns before any timer update, so timers for absent vehicles do not
            // decay on such calls.
            if (filteredVehicles.Count == 0)
                return null;

            GDVehicleObject vehicleToAttack = null;

            if (LocomotionState.TargetObject is GDVehicleObject)
            {
                bool isAggroVehiclecarryingObjective = AIManager.Instance().IsVehicleCarryingObjective(LocomotionState.TargetObject as GDVehicleObject);
                // Changed condition from target not carrying objective to target having full health OR being the potential carrying objective.
                // Check whether Vehicle is carrying an objective. If so, check whether there is target vehicle with low HP nearby to attack it instead.
                if (isAggroVehiclecarryingObjective)
                {
                    var bestPotentialTarget = Potentials.GetBestNearbyVehicleHealthBasedPotential(Vehicle);
                    if (bestPotentialTarget != null && bestPotentialTarget.VehicleHealth.CurrentHP < bestPotentialTarget.VehicleHealth.VeryLowHealthThreshold && bestPotentialTarget.UniqueID != LocomotionState.TargetObject.UniqueID)
                    {
                        // If we have a full hp target vehicle or pot object, we're good. Don't replace it.
                        vehicleToAttack = bestPotentialTarget; 
                        return null;
                    }
                }
                else
                {
                    bool isTargetCarryingObjective = false;

                    AI.VehicleWithDistance carryingVehicle = new AI.VehicleWithDistance();
                    var bestPotHealthTarget = Potentials.GetBestNearbyVehicleHealthBasedPotential(Vehicle);
                    GDVehicleObject newVehicleTarget = null;

                    // Takes the first enemy carrying an objective, in list order.
                    for (int i = 0, limiti = filteredVehicles.Count; i < limiti; ++i)
                    {                        
                        AI.VehicleWithDistance vehicleEntry = filteredVehicles[i];

                        if (AIManager.Instance().IsVehicleCarryingObjective(vehicleEntry.vehicle))
                        {
                            carryingVehicle = vehicleEntry;
                            isTargetCarryingObjective = true;
                            break;
                        }
                    }

                    if (!isTargetCarryingObjective)
                    {
                        if (bestPotHealthTarget != null)
                        {
                            newVehicleTarget = bestPotHealthTarget;
                        }
                    }
                    else
                    {                        
                        // For a carrier below the low-health threshold, the closer of the carrier
                        // and the health-based pick wins; a pick at squared distance 400 against a
                        // carrier at 900 chooses the pick.
                        if (carryingVehicle.vehicle.VehicleHealth.CurrentHP < carryingVehicle.vehicle.VehicleHealth.LowHealthThreshold &&
                            bestPotHealthTarget != null)
                        {
                            // Determine which is closer - BestPotentialTarget or carrying vehicle.
                            if ((this.m_vehicle.transform.position - bestPotHealthTarget.transform.position).sqrMagnitude < carryingVehicle.distanceSquared)
                            {
                                newVehicleTarget = bestPotHealthTarget;
                            }
                            else
                            {
                                newVehicleTarget = carryingVehicle.vehicle;
                            }
                        }
                        else if (carryingVehicle.vehicle.VehicleHealth.CurrentHP < carryingVehicle.vehicle.VehicleHealth.LowHealthThreshold)
                        {
                            newVehicleTarget = carryingVehicle.vehicle;
                        }
                        else if (bestPotHealthTarget != null)
                        {
                            newVehicleTarget = bestPotHealthTarget;
                        }
                    }
                    
                    // Attack if vehicle target isn't near death.
                    if (newVehicleTarget != null)
                    {
                        // A new target must differ from the current one and must not be staying on
                        // a drone platform; the other vehicle's AI logic is read as
                        // VehicleAILogicBattle.
                        if (newVehicleTarget.UniqueID != LocomotionState.TargetObject.UniqueID &&
                            !((newVehicleTarget.VehicleAI.AILogic as VehicleAILogicBattle).LocomotionState is AILocomotionStateStayOnDronePlatform))
                        {
                           vehicleToAttack = newVehicleTarget;
                        }
                        return null;
                    }
                }
            }
            else
            {
                // Each timer is advanced on every call: it rises by frame time while its vehicle
                // is in filteredVehicles and decays at half rate otherwise.
                for (int j = 0, limitj = m_vehicleTimers.Count; j < limitj; ++j)
                {
                    AggroTimer timer = m_vehicleTimers[j];
                    bool bIsNear = false;

                    // Is the vehicle in proximity?
                    for (int i = 0, limiti = filteredVehicles.Count; i < limiti; ++i)
                    {
                        // Vehicles are matched by UniqueID.
                        if (filteredVehicles[i].vehicle.UniqueID == timer.VehicleUniqueId)
                        {
                            bIsNear = true;
                            break;
                        }
                    }

                    if (bIsNear)
                    {
                        // Is the timer to start seeking set?
                        if (timer.AggroCompleteTimer <= 0.0f)
                        {
                            timer.SeekAfter = AIDifficulty.GetSeekingReactionTime();
                            timer.AggroCompleteTimer = 0.0f;
                        }

                        // Checking to attack enemies
                        float seekAfter = timer.SeekAfter;

                        // Checking to heal allies
                        if (checkingAllies)
                        {
                            // Allies are picked up in half the time; a 1.2 s reaction becomes 0.6
                            // s.
                            seekAfter = timer.SeekAfter / 2.0f;
                        }

                        // Has the timer surpassed the time to start seeking?
                        if (timer.AggroCompleteTimer > seekAfter)
                        {
                            // Find the vehicle
                            Gameplay.VehicleSystem vehicleSystem = AIManager.Instance().VehicleSystemInst;
                            // If several timers fire in one call, the last one in timer order
                            // wins, because vehicleToAttack is overwritten.
                            for (int i = 0, limiti = vehicleSystem.GetVehicleCount(); i < limiti; ++i)
                            {
                                var vehicle = vehicleSystem.GetVehicle(i);
                                if (vehicle != null && vehicle.UniqueID == timer.VehicleUniqueId)
                                {
                                    // Add the vehicle to a list of valid vehicles to aggro
                                    vehicleToAttack = vehicle;
                                    break;
                                }
                            }

                            // Reset timer
                            timer.AggroCompleteTimer = 0.0f;
                        }
                        else
                        {
                            timer.AggroCompleteTimer += Time.deltaTime;
                        }
                       
                        // Writes the changed struct copy back; without this line the changes would
                        // be lost.
                        m_vehicleTimers[j] = timer;
                    }
                    else if (timer.AggroCompleteTimer > 0.0f)
                    {
                        // Decays at half rate and can go below zero, which the next approach
                        // treats as a fresh start.
                        timer.AggroCompleteTimer -= Time.deltaTime * c_cooldownMultiplier;
                        m_vehicleTimers[j] = timer;
                    }
                }
            }
            return vehicleToAttack;
        }

        protected override void DisplayDebugInfoForAI()
        {
        }

        /// <summary>
        /// Switches to a new state unless the current one forbids overwriting and forceChange is
        /// false; before switching it retracts this vehicle's blackboard requests. Returns false
        /// when blocked, otherwise ChangeState's result.
        /// </summary>
        public bool ChangeLocomotionState(AIState stateToChangeTo, bool forceChange = false)
        {
            if (m_locomotionState.CanStateBeOverwritten || forceChange)
            {
                if (Vehicle != null)
                {
                    AIManager.Instance().Blackboard.RetractAllRequestsForVehicle(Vehicle);
                }

                // Assigned even when the target is the current state, in which case the state
                // becomes its own PreviousAIState.
                stateToChangeTo.PreviousAIState = m_locomotionState;
                return ChangeState(ref m_locomotionState, stateToChangeTo);
            }
            return false;
        }

        /// <summary>
        /// Swaps the state without calling Exit or Enter, without retracting blackboard requests
        /// and without setting PreviousAIState; it only resets the stuck timer.
        /// </summary>
        public void ReplaceLocomotionState(AIState stateToReplaceWith, bool forceChange = false)
        {
            if (m_locomotionState.CanStateBeOverwritten || forceChange)
            {
                ResetCheckIfStuckTimer();
                m_locomotionState = stateToReplaceWith;
            }
        }

        /// <summary>
        /// Always resets the stuck timer and always calls Enter on the target, even when it is the
        /// current state. Exit is skipped for same-state changes and for de-snagging,
        /// drone-platform and health-seeking targets. Returns true only when Exit ran: idle to
        /// seeking gives true, seeking to de-snagging gives false.
        /// </summary>
        private bool ChangeState(ref AIState stateToChange, AIState stateToChangeTo)
        {
            ResetCheckIfStuckTimer();

            bool changedState = false;
            if (stateToChange != stateToChangeTo && // Ignore state changes to the same state.
                !(stateToChangeTo is AILocomotionStateDeSnagging) &&
                !(stateToChangeTo is AILocomotionStateStayOnDronePlatform) &&
                !(stateToChangeTo is AILocomotionStateSeekingHealth))
                // Ignore stop ie "OnExit()" as this can cause some states to reset when they don't want to eg DeSnagging 
            {
                stateToChange.Exit();

                changedState = true;
            }

            stateToChange = stateToChangeTo;
            stateToChange.Enter();

            return changedState;
        }

        /// <summary>
        /// Scans AIManager's avoid list for an enemy within 100 units; if one is found, this
        /// vehicle is not in the list itself and it is not already fleeing, it forces a switch to
        /// fleeing from that enemy.
        /// </summary>
        private void AvoidMegaWeapons()
        {
            bool mustAvoid = false;
            bool localVehicleIsInList = false;
            GDVehicleObject vehicleToAvoid = null;
            if(Vehicle == null)
            {
                return;
            }

            List<GDVehicleObject> vehiclesToAvoid = AIManager.Instance().VehiclesToBeAvoided;
            
            int vehicleCount = vehiclesToAvoid.Count;
            Vector3 pos = Vehicle.transform.position;
            for(int i = 0; i < vehicleCount; ++i)
            {
                GDVehicleObject vehicle = vehiclesToAvoid[i];
                if(vehicle == null || !vehicle.IsValid)
                {
                    continue;
                }
                // Team IDs are compared directly; with several enemies in range, the last one in
                // the list is the one fled from.
                if(Vehicle.Team.ID != vehicle.Team.ID)
                {
                    // The vehicle is around, aim to avoid it
                    if((pos - vehicle.Position).sqrMagnitude < c_shouldAvoidVehicleRangeSqr)
                    {
                        vehicleToAvoid = vehicle;
                        mustAvoid = true;
                    }
                }

                // This is a reference comparison; being in the list yourself cancels fleeing even
                // when an enemy is near.
                if(Vehicle == vehicle)
                {
                    // The local vehicle is in the dangerous vehicles list
                    localVehicleIsInList = true;
                }
            }

            if(mustAvoid && !localVehicleIsInList && !(LocomotionState is AILocomotionStateFleeing))
            {
                // Setup receives the current state and the enemy; the switch is forced, so
                // CanStateBeOverwritten is ignored.
                m_locStateFleeing.Setup(LocomotionState, vehicleToAvoid, false);
                if(ChangeLocomotionState(m_locStateFleeing, true))
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Builds one AICombatAction for each vehicle weapon that has a valid entry, matched by
        /// name, in this vehicle's weapon info; nothing is added when that info is invalid.
        /// </summary>
        private void ComputeCombatActions()
        {
            Gameplay.EGameMode gameMode = m_aiManager.GameMode;
            VehicleWeaponInfo vehicleWeaponsInfo = AIManager.VehicleWeaponsInfoForVehicle(Vehicle);

            m_combatActions.Clear();
            for (int i = 0; i < Vehicle.Weapons.Length; ++i)
            {
                if (vehicleWeaponsInfo.IsValid)
                {
                    VehicleWeaponInfo.Weapon weaponInfo = null;
                    for (int j = 0; j < vehicleWeaponsInfo.Weapons.Length; ++j)
                    {
                        // Matches by weapon asset name and uses the first matching entry.
                        if (vehicleWeaponsInfo.Weapons[j].Name == Vehicle.Weapons[i].WeaponAsset.name)
                        {
                            // Discard offensive weapons in tutorial mode
                            if(gameMode == EGameMode.LocalDeathmatch &&
                                Vehicle.Weapons[i].WeaponType == GDWeaponType.Mega)
                            {
                                // In LocalDeathmatch a Mega weapon leaves weaponInfo null, so no
                                // action is created for it.
                                break;
                            }
                            weaponInfo = vehicleWeaponsInfo.Weapons[j];
                            break;
                        }
                    }

                    if (weaponInfo != null && weaponInfo.IsValid)
                        m_combatActions.Add(new AICombatAction(this, Vehicle.Weapons[i]));
                }
            }
        }

        /// <summary>
        /// Clears every fire flag and then lets each action decide, so a fire flag is only set if
        /// some action sets it during this call.
        /// </summary>
        private void PerformCombatActions(bool controllable)
        {
            // Set all weapons to INACTIVE
            for (int i = 0; i < WeaponsToFire.Length; ++i)
            {
                WeaponsToFire[i] = false;
            }

            for (int i = 0, limiti = m_combatActions.Count; i < limiti; ++i)
            {
                m_combatActions[i].Perform(controllable);
            }
        }

        /// <summary>
        /// Handles the reaction delay per weapon type: while increment is true, the timer counts up
        /// and the fire flag is set once it passes a delay drawn from AIDifficulty; while false, it
        /// decays at half rate and the flag is cleared. The arrays are indexed by the weapon type's
        /// integer value, so weapons of the same type share a timer.
        /// </summary>
        public void UpdateReactionTimeAndFire(GDWeaponComponent weapon, bool increment)
        {
            int weaponIndex = (int)weapon.WeaponType;

            if (increment)
            {
                // Are we starting the timer?
                if (WeaponReactionTimers[weaponIndex] <= 0.0f)
                {
                    // Generate delay
                    WeaponCurrentReactionTimes[weaponIndex] = AIDifficulty.GetWeaponReactionTime(weapon.WeaponType);
                    WeaponReactionTimers[weaponIndex] = 0.0f;
                }

                // Check reaction timer
                if (WeaponReactionTimers[weaponIndex] > WeaponCurrentReactionTimes[weaponIndex])
                {
                    WeaponsToFire[weaponIndex] = true;
                }
                else
                {
                    WeaponReactionTimers[weaponIndex] += Time.deltaTime;
                }
            }
            else
            {
                // Can go negative, which the next increment treats as a restart.
                WeaponReactionTimers[weaponIndex] -= Time.deltaTime * c_cooldownMultiplier;
                WeaponsToFire[weaponIndex] = false;
            }
        }

        /// <summary>
        /// Tries to bring the vehicle to rest using the simulator's RPM tween. In reverse it
        /// releases the brake and applies throttle while RPM is above 0.01; otherwise it cuts the
        /// throttle and brakes while RPM is above 0.01. Returns true once RPM is below 0.01.
        /// </summary>
        public bool StopVehicle(bool killSteering = true)
        {
            float rpm = Vehicle.VehiclePhysics.VehicleSimulator.getRPMTween();
            if (killSteering)       // Don't kill steering if we're approaching our anchor as we've set the steering vector
                Steering = 0.0f;

            bool currentlyReversing = Vehicle.VehiclePhysics.VehicleSimulatonContext.m_reverseEngaged;
            if(currentlyReversing)
            {
                Brake = 0.0f;
                if(rpm > 0.01f )
                {
                    Throttle = 1.0f;  //we just want the vehicle to face the right way, it's not allowed to drive, so this won't work.
                }
                else
                {
                    Throttle = 0.0f;
                }

                
            }
            else
            {
                Throttle = 0.0f;
                if (rpm > 0.01f )
                {
                    Brake = 1.0f;
                }
                else
                {
                    Brake = 0.0f;
                }
            }

            // An RPM of exactly 0.01 releases both pedals, yet the method still returns false.
            if (rpm < 0.01f)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Switches to health seeking when HP is below the low threshold, health packs are
        /// available, no objective is carried and the vehicle is not already seeking health; the
        /// check runs only on frames that AIManager marks for a full update of this vehicle.
        /// </summary>
        private void CheckHealth()
        {
            // SeekingHealth is managed at AIManager level, only one update per vehicle per second.
            // Not done full-time because AI was not wanting to attack it freely and roamed around


            if (AIManager.Instance().ShouldDoFullUpdateThisFrame(this))
            {
                if (Vehicle.VehicleHealth.CurrentHP < Vehicle.VehicleHealth.LowHealthThreshold &&
                       AILocomotionStateSeekingHealth.AreHealthPacksAvailable() &&
                       !AIManager.Instance().IsVehicleCarryingObjective(Vehicle) && 
                       !(LocomotionState is AILocomotionStateSeekingHealth))
                {
                    m_locStateSeekingHealth.Setup(LocomotionState);
                    // The switch is not forced, and ChangeState skips Exit when the target is
                    // SeekingHealth, so the previous state is left without its exit step.
                    if (ChangeLocomotionState(m_locStateSeekingHealth))
                        return;
                }
            }
        }
    }
}
