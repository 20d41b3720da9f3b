/*
 * Coordinates the AI vehicles in a match: one instance is reachable statically, gathers level
 * objects at Initialise according to the game archetype, and turns game events into requests on a
 * shared Blackboard. Initialise creates most of the lists, so it has to run before Update,
 * RegisterAI or any query. Each Update reposts support requests for objective carriers, assigns
 * and escalates CTF defensive and offensive roles, ticks the blackboard, and advances a ring of
 * frame deltas that ShouldDoFullUpdateThisFrame uses to give one AI a full update per frame. The
 * remaining methods answer questions for AI logic: nearby vehicles, team members, territory
 * membership, off-mesh link matching, and path planning that compares routes with and without
 * pressure-pad links.
 */
using System;
using System.Collections.Generic;

using Engine;

using GameDesign;

using Gameplay;

using Tutorials;

using UnityEngine;

namespace AI
{
    public class AIManager : GameSubsystem
    {
        /// <summary>
        /// Role used in capture-the-flag. AssignAICTFRoles only hands out Defensive or Offensive;
        /// Neutral is set by VehicleDestroyed for non-NPC vehicles or outside capture-the-flag, and
        /// is the value it counts as neutral.
        /// </summary>
        public enum CTFRole
        {
            Neutral = 0,
            Offensive,
            Defensive
        }
        /// <summary>
        /// Seconds between repeated NeedSupport requests for the bomb carrier; Update counts
        /// m_bombCarrierSupportRequestTime down by Time.deltaTime and posts once it is negative.
        /// </summary>
        const float c_bombCarrierSupportRequestInterval = 3.0f;
        /// <summary>
        /// Seconds between NeedSupport reposts for every flag carrier in capture-the-flag, counted
        /// down the same way in m_flagCarriersSupportRequestTime.
        /// </summary>
        const float c_flagCarriersSupportRequestInterval = 3.0f;
        /// <summary>
        /// Distance within which a path corner counts as touching an off-mesh link end. The squared
        /// form (5 * 5 = 25) is compared against sqrMagnitude so no square root is taken.
        /// </summary>
        public const float c_offMeshLinkRadius = 5.0f;
        public const float c_offMeshLinkRadiusSqr = c_offMeshLinkRadius * c_offMeshLinkRadius;
        /// <summary>
        /// Default upper bound on the growing radius in SearchForNavmeshFromLocation.
        /// </summary>
        const float c_maxNavmeshSearchRadius = 60;
        /// <summary>
        /// Size of the frame-delta ring and the period of the full-update rotation. The index
        /// cycles 0 to 10, so only the first 11 entries of m_allAI ever get a full-update turn.
        /// </summary>
        const int c_maxAI = 11;
        public const float c_rpmTweenThreshold = 0.01f;

        /// <summary>
        /// Passed as the search limit when IsTargetVehicleFallingOffLevel looks for navmesh under a
        /// vehicle.
        /// </summary>
        public const float c_fallingOffDistanceCheck = 7.5f;

        /// <summary>
        /// Seconds between each 10-point rise in the defence share while both flags are in transit,
        /// and the value Update uses to tell that defaults are back in place.
        /// </summary>
        const float c_reassignRolesInterval = 10.0f;
        /// <summary>
        /// Starting share of each team's AI put on defence. With 5 AI, 5 / 100 * 40 = 2 defenders.
        /// </summary>
        const int c_defaultPercentOnDefence = 40;
        /// <summary>
        /// Sorts by squared distance ascending, so the nearest vehicle ends up first.
        /// </summary>
        private class VehicleWithDistanceComparer : IComparer<VehicleWithDistance>
        {
            public VehicleWithDistanceComparer() { }

            public int Compare(VehicleWithDistance vehicle1, VehicleWithDistance vehicle2)
            {
                return vehicle1.distanceSquared.CompareTo(vehicle2.distanceSquared);
            }
        }

        /// <summary>
        /// Orders waypoints by WaypointWeight ascending; Initialise uses it to build the sorted
        /// waypoint arrays.
        /// </summary>
        private class WaypointComparer : IComparer<AIWaypointComponent>
        {
            public WaypointComparer() {}
            public int Compare(AIWaypointComponent waypoint1, AIWaypointComponent waypoint2)
            {
                return waypoint1.WaypointWeight.CompareTo(waypoint2.WaypointWeight);
            }
        }

        /// <summary>
        /// Set by the constructor and cleared in OnDestroy, so Instance() returns null before
        /// construction and after destruction.
        /// </summary>
        private static AIManager s_instance;
        private Blackboard m_blackboard = new Blackboard();
        private List<VehicleAILogic> m_allAI;
        /// <summary>
        /// One list of AI per TeamID, indexed by the team's ID cast to int. The constructor creates
        /// the lists and RegisterAI fills them; AssignAICTFRoles works team by team from them.
        /// </summary>
        private List<VehicleAILogic>[] m_aiTeams;
        private List<GDContraptionStateMachineObject> m_nerfs;
        private List<GDContraptionStateMachineObject> m_healthPickups;
        private List<GDVehicleObject> m_vehiclesToBeAvoided;
        private List<GDVehicleObject> m_vehiclesToBeIgnored;
        /// <summary>
        /// Every waypoint found in a Battle level, in the order FindObjectsOfType returned them.
        /// </summary>
        private AIWaypointComponent[] m_waypoints;
        /// <summary>
        /// After Initialise this holds only the non-CTF waypoints, in ascending weight order.
        /// </summary>
        private AIWaypointComponent[] m_sortedWaypoints;
        /// <summary>
        /// CTF waypoints in ascending weight order; the same list is handed to every
        /// FlagInformation.
        /// </summary>
        private List<AIWaypointComponent> m_ctfWaypoints;
        private OffMeshLink[] m_allOffMeshLinks;
        /// <summary>
        /// Off-mesh links that have no pressure pad in their parents; these are the ones
        /// IsApproachingLevelOffMeshLink checks.
        /// </summary>
        private List<OffMeshLink> m_levelOffMeshLinks;
        /// <summary>
        /// Off-mesh links under a pressure pad. CalculatePath switches these off temporarily to
        /// compare routes.
        /// </summary>
        private List<OffMeshLink> m_buttonOffMeshLinks;
        /// <summary>
        /// Created empty in Initialise and read through NavMeshIntersectionsForSpline.
        /// </summary>
        private Dictionary<AISplineComponent, List<NavMeshSplineIntersections>> m_navMeshIntersections;
        private AIObstacle[] m_splineObstacles;
        /// <summary>
        /// Replaced on TerritoryActivating and TerritoryActive events; it is the default territory
        /// for IsVehicleInActiveTerritory.
        /// </summary>
        private GDContraptionTerritory m_activeTerritory;
        private EGameMode m_gameMode;
        /// <summary>
        /// Last bomb notification seen, stored only in BombDelivery mode together with m_bomb.
        /// </summary>
        private ActiveObjectNotification m_activeObjectState;
        private GDContraptionObjectiveBomb m_bomb;
        private GDContraptionDropZone[] m_bombDropZones;
        private List<FlagInformation> m_flagsInfo;
        private bool m_assignedTeamRoles;
        /// <summary>
        /// Countdown to the next bomb-carrier support request; a negative value means a request is
        /// due.
        /// </summary>
        private float m_bombCarrierSupportRequestTime;
        private float m_flagCarriersSupportRequestTime;
        /// <summary>
        /// Ring position shared by m_updateDeltas and by ShouldDoFullUpdateThisFrame as an index
        /// into m_allAI; Update advances it once per frame and wraps it at c_maxAI.
        /// </summary>
        private int m_currentVehicleUpdateIndex;
        /// <summary>
        /// Time.deltaTime of the last c_maxAI frames; the sum approximates the time between two
        /// full updates of one AI.
        /// </summary>
        private float[] m_updateDeltas;
        /// <summary>
        /// True when every tracked flag is in eInTransit. It is recomputed on each active-object
        /// message in capture-the-flag and drives role escalation in Update.
        /// </summary>
        private bool m_bothFlagsInTransit;
        /// <summary>
        /// Starts at 0 (the field default), which differs from c_reassignRolesInterval. In
        /// capture-the-flag the first Update therefore resets defaults and calls AssignAICTFRoles
        /// once.
        /// </summary>
        private float m_reassignRolesTimer;
        private AICentralDroneInformation m_centralDroneInformation;
        private TutorialModule m_tutorialModeInstance;
        private VehicleSystem m_vehicleSystemInst;
        /// <summary>
        /// Current defence share. Update raises it by 10 per interval while both flags are in
        /// transit, clamped to 0 to 100, and resets it to the default otherwise.
        /// </summary>
        private int m_percentageOnDefence = c_defaultPercentOnDefence;
        /// <summary>
        /// Creates the per-team lists here rather than in Initialise, so the team array exists from
        /// construction. Indexing by (int)TeamID covers every team whose value is below the number
        /// of enum names.
        /// </summary>
        public AIManager()
        {
            s_instance = this;
            m_aiTeams = new List<VehicleAILogic>[Enum.GetNames(typeof(TeamManager.TeamID)).Length];
            for (int i = 0; i < m_aiTeams.Length; i++)
            {
                m_aiTeams[i] = new List<VehicleAILogic>();
            }
        }
        public static AIManager Instance()
        {
            return s_instance;
        }


        public AIObstacle[] SplineObstacles
        {
            get { return m_splineObstacles; }
        }

        public Blackboard Blackboard
        {
            get { return m_blackboard; }
        }

        public AIWaypointComponent[] Waypoints
        {
            get { return m_waypoints; }
        }
        public AIWaypointComponent[] WaypointsSorted
        {
            get { return m_sortedWaypoints; }
        }

        public List<GDContraptionStateMachineObject> Nerfs
        {
            get { return m_nerfs; }
        }

        public List<GDContraptionStateMachineObject> HealthPickups
        {
            get { return m_healthPickups; }
        }

        public GDContraptionTerritory ActiveTerritory
        {
            get { return m_activeTerritory; }
        }

        public EGameMode GameMode
        {
            get { return m_gameMode; }
        }

        public OffMeshLink[] AllOffMeshLinks
        {
            get { return m_allOffMeshLinks; }
        }
        public List<OffMeshLink> LevelOffMeshLinks
        {
            get { return m_levelOffMeshLinks; }
        }

        public List<VehicleAILogic> AllAI
        {
            get { return m_allAI; }
        }

        public ActiveObjectNotification ActiveObjectState
        {
            get { return m_activeObjectState; }
        }
        public GDContraptionObjectiveBomb Bomb
        {
            get { return m_bomb; }
        }
        public GDContraptionDropZone[] BombDropZones
        {
            get { return m_bombDropZones; }
        }

        public List<FlagInformation> FlagsInformation
        {
            get { return m_flagsInfo; }
        }
        public List<GDVehicleObject> VehiclesToBeAvoided
        {
            get { return m_vehiclesToBeAvoided; }
        }
        public List<GDVehicleObject> VehiclesToBeIgnored
        {
            get { return m_vehiclesToBeIgnored; }
        }
        public AICentralDroneInformation CentralDroneInformation
        {
            get { return m_centralDroneInformation; }
        }
        public TutorialModule TutorialModeInstance
        {
            get { return m_tutorialModeInstance; }
        }
        public VehicleSystem VehicleSystemInst
        {
            get { return m_vehicleSystemInst; }
        }
        /// <summary>
        /// Clears the static instance so Instance() returns null afterwards.
        /// </summary>
        public override void OnDestroy()
        {
            s_instance = null;
        }

        /// <summary>
        /// Per-frame coordination. Mode-specific support requests and role handling run first, then
        /// the blackboard is ticked, then the full-update ring advances, and the base update runs
        /// last.
        /// </summary>
        public override void Update()
        {
            if (GameMode == EGameMode.BombDelivery)
            {
                // The timer only resets when a request is posted. With no carrier it keeps running
                // below zero, and the first frame a carrier exists gets a request at once.
                if (m_bombCarrierSupportRequestTime < 0 && Bomb != null && Bomb.Courrier != null)
                {
                    Blackboard.PostRequest(Bomb.Courrier.Vehicle, Blackboard.ERequestType.NeedSupport);
                    m_bombCarrierSupportRequestTime = c_bombCarrierSupportRequestInterval;
                }
                else
                {
                    m_bombCarrierSupportRequestTime -= Time.deltaTime;
                }
            }

            else if (GameMode == EGameMode.CaptureTheFlag)
            {
                // Once due, every flag carried by a live vehicle gets a NeedSupport request. The
                // timer resets even when no flag is carried, so reposts happen at most every 3
                // seconds.
                if (m_flagCarriersSupportRequestTime < 0)
                {
                    foreach (FlagInformation flagInfo in m_flagsInfo)
                    {
                        if (flagInfo != null && flagInfo.Flag != null && flagInfo.Flag.Courrier != null && flagInfo.Flag.Courrier.Vehicle != null)
                        {
                            if (!flagInfo.Flag.Courrier.Vehicle.IsDestroyed)
                            {
                                m_blackboard.PostRequest(flagInfo.Flag.Courrier.Vehicle, Blackboard.ERequestType.NeedSupport);
                            }
                        }
                    }

                    m_flagCarriersSupportRequestTime = c_flagCarriersSupportRequestInterval;
                }
                else
                {
                    m_flagCarriersSupportRequestTime -= Time.deltaTime;
                }
                // Force an assignment, as soon as we have any NPC in a team.
                if (!m_assignedTeamRoles)
                {
                    for (int i = 0; i < m_aiTeams.Length; i++)
                    {
                        if (m_aiTeams[i].Count > 0)
                        {
                            m_assignedTeamRoles = true;
                            AssignAICTFRoles(c_defaultPercentOnDefence);
                            break;
                        }
                    }
                }
                // While both flags stay in transit, defence grows every 10 seconds. Starting from
                // 40, it becomes 50 after 10 seconds, 60 after 20 seconds, and stops at 100.
                if (m_bothFlagsInTransit)
                {
                    m_reassignRolesTimer -= Time.deltaTime;
                    if (m_reassignRolesTimer <= 0)
                    {
                        m_percentageOnDefence = Mathf.Clamp(m_percentageOnDefence + 10, 0, 100);
                        AssignAICTFRoles(m_percentageOnDefence);
                        m_reassignRolesTimer = c_reassignRolesInterval;
                    }
                }
                else if (m_reassignRolesTimer != c_reassignRolesInterval)
                {
                    m_reassignRolesTimer = c_reassignRolesInterval;
                    m_percentageOnDefence = c_defaultPercentOnDefence;

                    AssignAICTFRoles(m_percentageOnDefence);
                }
            }

            // Ticked after this frame's requests were posted above.
            m_blackboard.Update();

            // Records this frame's delta in the current slot, then moves on. At a steady 60 fps
            // the 11 slots sum to about 0.183 seconds.
            m_updateDeltas[m_currentVehicleUpdateIndex] = Time.deltaTime;
            if (++m_currentVehicleUpdateIndex >= c_maxAI)
            {
                m_currentVehicleUpdateIndex = 0;
            }

            base.Update();
        }

        public override GDUpdateType GetRequiredUpdates()
        {
            return GDUpdateType.Update;
        }

        /// <summary>
        /// AI without a team are tracked in m_allAI only and take no part in team role assignment.
        /// </summary>
        public void RegisterAI(VehicleAILogic aiLogic)
        {
            m_allAI.Add(aiLogic);
            if (aiLogic.Vehicle.Team != null)
            {
                m_aiTeams[(int)aiLogic.Vehicle.Team.ID].Add(aiLogic);
            }
        }

        /// <summary>
        /// Removal uses the vehicle's team at call time, so the team list entry is found only if
        /// the team matches the one used at registration.
        /// </summary>
        public void UnregisterAI(VehicleAILogic aiLogic)
        {
            m_allAI.Remove(aiLogic);
            if (aiLogic.Vehicle.Team != null)
            {
                m_aiTeams[(int)aiLogic.Vehicle.Team.ID].Remove(aiLogic);
            }
        }

        static VehicleWithDistanceComparer s_vehicleWithDistanceComparer = new VehicleWithDistanceComparer();
        static WaypointComparer s_waypointComparer = new WaypointComparer();

        /// <summary>
        /// Casts every registered AI to VehicleAILogicRace, which throws InvalidCastException if
        /// any other logic type is registered. Only vehicles ahead on the same spline count: with
        /// searchFrom at 10 and range 5, another AI at 13 gives 3 and returns true, while one at 8
        /// gives -2 and is skipped. The range upper bound is exclusive.
        /// </summary>
        public bool IsAIOnSplineInRange(AISplineComponent spline, VehicleAILogicRace searchFrom, float range = 5.0f)
        {
            for (int i = 0, count = m_allAI.Count; i < count; i++)
            {
                VehicleAILogicRace otherVehicle = (VehicleAILogicRace)m_allAI[i];
                if (otherVehicle == searchFrom)
                {
                    continue;
                }

                if (otherVehicle.CurrentSpline == spline)
                {
                    float distance = otherVehicle.CurrentSplinePosition - searchFrom.CurrentSplinePosition;
                    
                    if (distance >= 0 && distance < range)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// rangeSqr is a squared distance, so a 20-unit radius is passed as 400. The caller's list
        /// is cleared and refilled, so it can be reused as a buffer. Matches are strictly inside
        /// the range, referenceVehicle is left out, and the result is sorted nearest first.
        /// </summary>
        public void NearbyVehicles(Vector3 location, float rangeSqr, ref List<VehicleWithDistance> nearbyVehicles, GDVehicleObject referenceVehicle = null)
        {
            nearbyVehicles.Clear();

            for (int i = m_vehicleSystemInst.GetVehicleCount(), j = 0; j < i; ++j)
            {
                GDVehicleObject vehicle = m_vehicleSystemInst.GetVehicle(j);

                Vector3 distanceFromVehicleToLocation = location - vehicle.transform.position;
                
                // Check if vehicle is within range.
                if (distanceFromVehicleToLocation.sqrMagnitude < rangeSqr)
                {
                    if (referenceVehicle != null &&  vehicle == referenceVehicle)
                    {
                        continue;
                    }

                    nearbyVehicles.Add(new VehicleWithDistance(vehicle, distanceFromVehicleToLocation.sqrMagnitude));
                }
            }

            nearbyVehicles.Sort(s_vehicleWithDistanceComparer);
        }

        /// <summary>
        /// Builds a new list on each call, sized to the total vehicle count. With AIOnly set, only
        /// vehicles whose entrant persona is an NPC are kept.
        /// </summary>
        public List<GDVehicleObject> GetTeamMembers(TeamManager.TeamID forTeam, bool AIOnly = false)
        {
            int numVehicles = VehicleSystem.Instance().GetVehicleCount();
            List<GDVehicleObject> vehiclesOnSameTeam = new List<GDVehicleObject>(numVehicles);
            for (int i = 0; i < numVehicles; i++)
            {
                GDVehicleObject vehicle = VehicleSystem.Instance().GetVehicle(i);
                if (vehicle.Team.ID == forTeam)
                {
                    if (AIOnly)
                    {
                        if (vehicle.Entrant.Persona.IsNPC)
                        {
                            vehiclesOnSameTeam.Add(vehicle);
                        }
                    }
                    else
                    {
                        vehiclesOnSameTeam.Add(vehicle);
                    }
                    
                }
            }

            return vehiclesOnSameTeam;
        }

        /// <summary>
        /// Assumes exactly two teams: any team other than TeamA maps to TeamA, and TeamA maps to
        /// TeamB.
        /// </summary>
        public List<GDVehicleObject> GetEnemyTeamsMembers(TeamManager.TeamID forTeam, bool AIOnly = false)
        {
            List<GDVehicleObject> vehicles = GetTeamMembers(forTeam == TeamManager.TeamID.TeamA ? TeamManager.TeamID.TeamB : TeamManager.TeamID.TeamA, AIOnly);

            return vehicles;
        }

        /// <summary>
        /// Caches singletons and scene objects for the level and subscribes to game events. Racing
        /// levels fill only the spline obstacles. Battle levels fill waypoints, off-mesh links,
        /// drop zones and flags. The fields of whichever branch did not run stay null.
        /// </summary>
        public override void Initialise()
        {
            m_levelOffMeshLinks = new List<OffMeshLink>();
            m_buttonOffMeshLinks = new List<OffMeshLink>();
            m_ctfWaypoints = new List<AIWaypointComponent>();
            m_vehiclesToBeAvoided = new List<GDVehicleObject>();
            m_vehiclesToBeIgnored = new List<GDVehicleObject>();



            m_allAI = new List<VehicleAILogic>();
            m_navMeshIntersections = new Dictionary<AISplineComponent, List<NavMeshSplineIntersections>>();

            m_currentVehicleUpdateIndex = 0;
            m_updateDeltas = new float[c_maxAI];
            // Seeds the ring with 1/60 seconds per slot so TimeSinceLastFullUpdate returns about
            // 0.183 seconds before 11 real frames have been recorded.
            for (int i = 0; i < c_maxAI; i++)
            {
                m_updateDeltas[i] = 1.0f / 60.0f; // just start everyone with a normal frame
            }

            LevelLoadingContext levelLoader = LevelLoadingContext.Instance();

            m_tutorialModeInstance = TutorialModule.Instance();
            m_vehicleSystemInst = VehicleSystem.Instance();

            m_centralDroneInformation = UnityEngine.Object.FindObjectOfType<AICentralDroneInformation>();



            // One scene search feeds both pickup lists. The capacity is the full object count, and
            // objects in other categories are dropped.
            GDContraptionStateMachineObject[] objectsWithStateMachines = UnityEngine.Object.FindObjectsOfType<GDContraptionStateMachineObject>();

            m_nerfs = new List<GDContraptionStateMachineObject>(objectsWithStateMachines.Length);
            m_healthPickups = new List<GDContraptionStateMachineObject>(objectsWithStateMachines.Length);
            for (int i = 0; i < objectsWithStateMachines.Length; ++i)
            {
                if (objectsWithStateMachines[i].GetObjectCategory() == GDObjectCategory.NerfPickup)
                {
                    m_nerfs.Add(objectsWithStateMachines[i]);
                }
                else if (objectsWithStateMachines[i].GetObjectCategory() == GDObjectCategory.HealthPickup)
                {
                    m_healthPickups.Add(objectsWithStateMachines[i]);
                }
            }

            if (levelLoader.GameArchetype == EGameArchetype.Racing)
            {
                m_splineObstacles = UnityEngine.Object.FindObjectsOfType<AIObstacle>();
            }
            else if (levelLoader.GameArchetype == EGameArchetype.Battle)
            {
                m_waypoints = UnityEngine.Object.FindObjectsOfType<AIWaypointComponent>();

                // Sorting is done on a copy so m_waypoints keeps its original order.
                m_sortedWaypoints = new AIWaypointComponent[m_waypoints.Length];
                Array.Copy(m_waypoints, m_sortedWaypoints, m_waypoints.Length);
                Array.Sort(m_sortedWaypoints, s_waypointComparer);


                List<AIWaypointComponent> regularWaypoints = new List<AIWaypointComponent>();
                // Splits the sorted array: CTF waypoints go to m_ctfWaypoints and the rest replace
                // m_sortedWaypoints, both still in weight order.
                for (int i = 0; i < m_sortedWaypoints.Length; i++)
                {
                    if (m_sortedWaypoints[i].CTFWaypoint == true)
                        m_ctfWaypoints.Add(m_sortedWaypoints[i]);
                    else
                        regularWaypoints.Add(m_sortedWaypoints[i]);
                }
                m_sortedWaypoints = regularWaypoints.ToArray();
                
                m_allOffMeshLinks = UnityEngine.Object.FindObjectsOfType<OffMeshLink>();

                // A link counts as a button link when a GDContraptionObjectPressurePad is on it or
                // on any of its parents.
                for (int i = 0; i < m_allOffMeshLinks.Length; i++)
                {
                    OffMeshLink singleLink = m_allOffMeshLinks[i];

                    if (singleLink.GetComponentInParent<GDContraptionObjectPressurePad>() != null)
                    {
                        m_buttonOffMeshLinks.Add(singleLink);
                    }
                    else
                    {
                        m_levelOffMeshLinks.Add(singleLink);
                    }
                }

                m_bombDropZones = UnityEngine.Object.FindObjectsOfType<GDContraptionDropZone>();
                GDContraptionObjectiveFlag[] flags = UnityEngine.Object.FindObjectsOfType<GDContraptionObjectiveFlag>();
                m_flagsInfo = new List<FlagInformation>();
                // One FlagInformation per flag found in the scene, each sharing the same CTF
                // waypoint list.
                for (int i = 0; i < flags.Length; ++i)
                {
                    m_flagsInfo.Add(new FlagInformation(flags[i], m_ctfWaypoints));
                }

                m_assignedTeamRoles = false;
            }

            m_gameMode = levelLoader.GameMode;

            // Events are received only if the event system exists when Initialise runs.
            GDEventSystem eventSystem = GDEventSystem.Instance();
            if (eventSystem != null)
            {
                eventSystem.OnGDEvent += OnGDEvent;
            }
        }

        /// <summary>
        /// The scan ignores duplicates, so a vehicle appears at most once however often it is set
        /// up.
        /// </summary>
        public void SetupVehicleToBeAvoided(GDVehicleObject vehicle)
        {
            for (int i = 0, count = m_vehiclesToBeAvoided.Count; i < count; ++i)
            {
                // If the vehicle is the same, then do nothing.
                if (m_vehiclesToBeAvoided[i] == vehicle)
                    return;
            }

            m_vehiclesToBeAvoided.Add(vehicle);
        }

        /// <summary>
        /// Besides dropping the vehicle from the list, ends the flee of any battle AI currently
        /// fleeing from it by calling OnNavigationComplete on its fleeing state.
        /// </summary>
        public void RemoveVehicleFromAvoidedVehicles(GDVehicleObject vehicle)
        {
            m_vehiclesToBeAvoided.Remove(vehicle);

            for (int i = 0; i < AllAI.Count; i++)
            {
                VehicleAILogicBattle vehicleAILogicBattle = AllAI[i] as VehicleAILogicBattle;

                if (vehicleAILogicBattle != null)
                {
                    AILocomotionStateFleeing locomotionState = vehicleAILogicBattle.LocomotionState as AILocomotionStateFleeing;

                    if (locomotionState != null)
                    {
                        object fleeingFrom = locomotionState.FleeingFrom;

                        if (fleeingFrom is GDVehicleObject && ((fleeingFrom as GDVehicleObject) == vehicle))
                            locomotionState.OnNavigationComplete();
                    }
                }
            }
        }

        public void SetupVehicleToBeIgnored(GDVehicleObject vehicle)
        {
            for (int i = 0, count = m_vehiclesToBeIgnored.Count; i < count; ++i)
            {
                // If the vehicle is the same, then do nothing.
                if (m_vehiclesToBeIgnored[i] == vehicle)
                    return;
            }

            m_vehiclesToBeIgnored.Add(vehicle);
        }
        
        public void RemoveVehicleFromIgnoredVehicles(GDVehicleObject vehicle)
        {
            m_vehiclesToBeIgnored.Remove(vehicle);
        }

        /// <summary>
        /// Uses the dictionary indexer, which throws KeyNotFoundException for a spline with no
        /// entry.
        /// </summary>
        public List<NavMeshSplineIntersections> NavMeshIntersectionsForSpline(AISplineComponent spline)
        {
            return m_navMeshIntersections[spline];
        }

        /// <summary>
        /// Compares the hash of the vehicle asset name against each entry's NameHash. The loop does
        /// not stop at a match, so the last matching entry is returned; null if none matches.
        /// </summary>
        public static VehicleWeaponInfo VehicleWeaponsInfoForVehicle(GDVehicleObject vehicleObject)
        {
            VehicleWeaponInfo foundInfo = null;
            for (int i = 0; i < AIDefines.s_vehiclesWeaponsInfo.Count; ++i)
            {
                // Get the vehicle name.
                if (AIDefines.s_vehiclesWeaponsInfo[i].NameHash == HashUtils.HashString(vehicleObject.VehicleAsset.name))
                {

                    foundInfo = AIDefines.s_vehiclesWeaponsInfo[i];
                }
            }

            return foundInfo;
        }

        /// <summary>
        /// weaponIndex is unsigned, so only the upper bound needs checking; an index past the
        /// vehicle's weapons returns null. As with the vehicle lookup, the last weapon entry whose
        /// hash matches wins.
        /// </summary>
        public static VehicleWeaponInfo.Weapon WeaponsInfoForWeapon(GDVehicleObject vehicleObject, uint weaponIndex)
        {
            VehicleWeaponInfo.Weapon foundWeaponInfo = null;

            if (weaponIndex < vehicleObject.Weapons.Length)
            {
                VehicleWeaponInfo vehicleWeaponInfo = AIManager.VehicleWeaponsInfoForVehicle(vehicleObject);

                if (vehicleWeaponInfo == null)
                    return null;

                for (int i = 0; i < vehicleWeaponInfo.Weapons.Length; ++i)
                {
                    if (vehicleWeaponInfo.Weapons[i].NameHashed == HashUtils.HashString(vehicleObject.Weapons[weaponIndex].WeaponAsset.name))
                    {

                        foundWeaponInfo = vehicleWeaponInfo.Weapons[i];
                    }
                }
            }

            return foundWeaponInfo;
        }

        /// <summary>
        /// Other event types are ignored.
        /// </summary>
        private void OnGDEvent(ref GDEventData eventData)
        {
            switch (eventData.Type)
            {
                case GDEventType.ActiveObjectMessage:
                    HandleActiveObjectNotification(ref eventData);
                    break;
                case GDEventType.Kill:
                    HandleKillNotification(ref eventData);
                    break;
            }
        }

        /// <summary>
        /// Only kills whose current object is a vehicle reach VehicleDestroyed.
        /// </summary>
        private void HandleKillNotification(ref GDEventData eventData)
        {
            GDVehicleObject vehicle = eventData.Context.CurrentObject as GDVehicleObject;
            if (vehicle != null)
            {
                VehicleDestroyed(vehicle);
            }
        }

        /// <summary>
        /// Reacts to objective and territory notifications. The transit flag is recomputed before
        /// the switch, so the next Update already sees whether both flags are in transit. Every
        /// registered AI is cast directly to VehicleAILogicBattle below.
        /// </summary>
        private void HandleActiveObjectNotification(ref GDEventData eventData)
        {
            
            if (m_gameMode == EGameMode.CaptureTheFlag)
            {
                m_bothFlagsInTransit = true;
                // Any flag outside eInTransit clears the flag. With no flags tracked, the loop
                // does not run and it stays true.
                for (int i = 0; i < m_flagsInfo.Count; ++i)
                {
                    if (m_flagsInfo[i].Flag.CurrentState != GDContraptionObjectiveObject.EState.eInTransit)
                    {
                        m_bothFlagsInTransit = false;
                        break;
                    }
                }
            }

            // The bomb and its state are cached only for the four bomb notifications in
            // BombDelivery mode. The BombTaken case below reads the bomb through this cache.
            if (eventData.EnumValue == (int)ActiveObjectNotification.BombDropped ||
                    eventData.EnumValue == (int)ActiveObjectNotification.BombSpawned ||
                    eventData.EnumValue == (int)ActiveObjectNotification.BombScored ||
                    eventData.EnumValue == (int)ActiveObjectNotification.BombTaken)
            {
                if (m_gameMode == EGameMode.BombDelivery)
                {
                    m_bomb = eventData.Context.Self as GDContraptionObjectiveBomb;
                    m_activeObjectState = (ActiveObjectNotification)eventData.EnumValue;
                }
            }
            
            int count = m_allAI.Count;
            switch ((ActiveObjectNotification)eventData.EnumValue)
            {
                // Capturing AIs re-aim at the new territory. TerritoryActive below repeats the
                // same steps.
                case ActiveObjectNotification.TerritoryActivating:
                    m_activeTerritory = eventData.Context.Self as GDContraptionTerritory;
                    for (int i = 0; i < count; ++i)
                    {
                        VehicleAILogicBattle vehicleAI = (VehicleAILogicBattle)m_allAI[i];
                        if (vehicleAI.LocomotionState is AILocomotionStateCapturingTerritory)
                        {
                            (vehicleAI.LocomotionState as AILocomotionStateCapturingTerritory).UpdateDestination();
                        }
                    }
                    break;
                case ActiveObjectNotification.TerritoryActive:
                    m_activeTerritory = eventData.Context.Self as GDContraptionTerritory;
                    for (int i = 0; i < count; ++i)
                    {
                        VehicleAILogicBattle vehicleAI = (VehicleAILogicBattle)m_allAI[i];
                        if (vehicleAI.LocomotionState is AILocomotionStateCapturingTerritory)
                        {
                            (vehicleAI.LocomotionState as AILocomotionStateCapturingTerritory).UpdateDestination();
                        }
                    }
                    break;
                // The carrier asks for a drop-zone point and for support. Every other AI is asked
                // to re-check the bomb, compared by UniqueID so the carrier is left out.
                case ActiveObjectNotification.BombTaken:
                    Blackboard.PostRequest(Bomb.Courrier.Vehicle, Blackboard.ERequestType.PointInBombDropZone);
                    Blackboard.PostRequest(Bomb.Courrier.Vehicle, Blackboard.ERequestType.NeedSupport);
                    for (int i = 0; i < count; ++i)
                    {
                        VehicleAILogicBattle vehicleAI = (VehicleAILogicBattle)m_allAI[i];
                        if (vehicleAI.Vehicle.UniqueID != Bomb.Courrier.Vehicle.UniqueID)
                        {
                            Blackboard.PostRequest(vehicleAI.Vehicle, Blackboard.ERequestType.StatusOfBomb);
                        }
                    }
                    break;
                // Dropped, scored and spawned bombs all end support and make every AI re-check the
                // bomb.
                case ActiveObjectNotification.BombDropped:
                    for (int i = 0; i < count; ++i)
                    {
                        VehicleAILogicBattle vehicleAI = (VehicleAILogicBattle)m_allAI[i];
                        Blackboard.PostRequest(vehicleAI.Vehicle, Blackboard.ERequestType.StatusOfBomb);
                        Blackboard.PostRequest(vehicleAI.Vehicle, Blackboard.ERequestType.NoLongerNeedSupport);
                    }
                    break;
                case ActiveObjectNotification.BombScored:
                    for (int i = 0; i < count; ++i)
                    {
                        VehicleAILogicBattle vehicleAI = (VehicleAILogicBattle)m_allAI[i];
                        Blackboard.PostRequest(vehicleAI.Vehicle, Blackboard.ERequestType.StatusOfBomb);
                        Blackboard.PostRequest(vehicleAI.Vehicle, Blackboard.ERequestType.NoLongerNeedSupport);
                    }
                    break;
                case ActiveObjectNotification.BombSpawned:
                    for (int i = 0; i < count; ++i)
                    {
                        VehicleAILogicBattle vehicleAI = (VehicleAILogicBattle)m_allAI[i];
                        Blackboard.PostRequest(vehicleAI.Vehicle, Blackboard.ERequestType.StatusOfBomb);
                        Blackboard.PostRequest(vehicleAI.Vehicle, Blackboard.ERequestType.NoLongerNeedSupport);
                    }
                    break;
                // Carriers keep their current requests; every other AI re-checks the flags and
                // stops supporting.
                case ActiveObjectNotification.FlagDropped:
                case ActiveObjectNotification.FlagReturned :
                    for (int i = 0; i < count; ++i)
                    {
                        VehicleAILogicBattle vehicleAI = (VehicleAILogicBattle)m_allAI[i];
                        if (!IsVehicleCarryingObjective(vehicleAI.Vehicle))
                        {
                            Blackboard.PostRequest(vehicleAI.Vehicle, Blackboard.ERequestType.StatusOfFlags);
                            Blackboard.PostRequest(vehicleAI.Vehicle, Blackboard.ERequestType.NoLongerNeedSupport);
                        }
                    }
                    break;
                case ActiveObjectNotification.FlagScored:
                    for (int i = 0; i < count; ++i)
                    {
                        VehicleAILogicBattle vehicleAI = (VehicleAILogicBattle)m_allAI[i];
                       
                        if (!IsVehicleCarryingObjective(vehicleAI.Vehicle))
                        {
                            Blackboard.PostRequest(vehicleAI.Vehicle, Blackboard.ERequestType.StatusOfFlags);
                            Blackboard.PostRequest(vehicleAI.Vehicle, Blackboard.ERequestType.NoLongerNeedSupport);
                        }
                    }
                    break;
                // The new carrier asks for support and for a scoring route. The inner loop checks
                // every flag, so a carrier of either flag is found.
                case ActiveObjectNotification.FlagTaken:
                    GDContraptionObjectiveFlag flag = eventData.Context.Self as GDContraptionObjectiveFlag;
                    
                    Blackboard.PostRequest(flag.Courrier.Vehicle, Blackboard.ERequestType.NeedSupport);
                    Blackboard.PostRequest(flag.Courrier.Vehicle, Blackboard.ERequestType.ScoreFlag);
                    
                    for (int i = 0; i < count; ++i)
                    {
                        VehicleAILogicBattle vehicleAI = (VehicleAILogicBattle)m_allAI[i];
                        bool isFlagCarrier = false;
                        for (int j = 0, count2 = m_flagsInfo.Count; j < count2; ++j)
                        {
                            // Set AI Team as defensive.
                            if (m_flagsInfo[j].Flag.Courrier != null && vehicleAI.Vehicle.UniqueID == m_flagsInfo[j].Flag.Courrier.Vehicle.UniqueID)
                            {
                                isFlagCarrier = true;
                                vehicleAI.Vehicle.VehicleAI.CTFRole = CTFRole.Defensive;
                                break;
                            }
                        }
                        // Non-carriers are reset to a freshly set-up idle state before
                        // re-evaluating the flags, which drops whatever they were doing.
                        if (!isFlagCarrier)
                        {
                            vehicleAI.LocStateIdle.Setup();
                            vehicleAI.ChangeLocomotionState(vehicleAI.LocStateIdle);
                            Blackboard.PostRequest(vehicleAI.Vehicle, Blackboard.ERequestType.StatusOfFlags);
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// The vehicle position is moved into the territory's local space before Bounds.Contains,
        /// so the bounds are in that local space. A non-null override replaces the active
        /// territory; a null vehicle or no territory returns false.
        /// </summary>
        public bool IsVehicleInActiveTerritory(GDVehicleObject vehicle, GDContraptionTerritory overridingTerriroty = null)
        {
            GDContraptionTerritory territoryToCheck = m_activeTerritory;

            if (overridingTerriroty != null)
            {
                territoryToCheck = overridingTerriroty;
            }
            if (territoryToCheck != null && vehicle != null)
            {
                if (territoryToCheck.Bounds.Contains(territoryToCheck.transform.InverseTransformPoint(vehicle.transform.position)))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Runs as a lazy iterator: vehicles are tested only while the caller enumerates, against
        /// the vehicle list at that moment.
        /// </summary>
        public IEnumerable<GDVehicleObject> VehiclesInTerritory(GDContraptionTerritory territory, TeamManager.TeamID team)
        {
            VehicleSystem vehicleSystem = VehicleSystem.Instance();
            for (int i = 0, count = vehicleSystem.GetVehicleCount(); i < count; ++i)
            {
                GDVehicleObject vehicle = vehicleSystem.GetVehicle(i);
                if (IsVehicleInActiveTerritory(vehicle, territory) &&  vehicle.Team.ID == team)
                {
                    yield return vehicle;
                }
            }
        }

        /// <summary>
        /// Checks the first numberOfCornersToCheck segments of the path against level links and
        /// reports the first match as corner indices. It returns false as soon as a segment would
        /// run past the end: with 2 corners and the default of 2, segment 0 to 1 is tested, then i
        /// = 1 fails the bound. Both indices stay -1 when nothing matches.
        /// </summary>
        public bool IsApproachingLevelOffMeshLink(List<Vector3> path, out int startNodeCornerIndex, out int endNodeCornerIndex, int numberOfCornersToCheck = 2)
        {
            bool specialOffMeshLinks = false;

            startNodeCornerIndex = -1;
            endNodeCornerIndex = -1;
            
            for (int i = 0; i < numberOfCornersToCheck; i++)
            {
                
                if (i + 1 >= path.Count)
                {
                    return false;
                }
                
                Vector3 start = path[i];
                Vector3 end = path[i + 1];

                specialOffMeshLinks = GetNearbyOffMeshLink(start, end, m_levelOffMeshLinks) != null;
                if (specialOffMeshLinks)
                {
                    startNodeCornerIndex = i;
                    endNodeCornerIndex = i + 1;
                    break;
                }
            }

            return specialOffMeshLinks;
        }

        /// <summary>
        /// Only the segment from corner 1 to corner 2 is checked, so at least 3 corners are needed;
        /// corner 0 is treated as the current position.
        /// </summary>
        public bool IsOnButtonOffMeshLink(List<Vector3> path)
        {
            if (path.Count <= 2)
            {
                return false;
            }

            Vector3 start = path[1];
            Vector3 end = path[2];

            return GetNearbyOffMeshLink(start, end, m_buttonOffMeshLinks) != null;
        }

        /// <summary>
        /// A link matches when start is near its start and end is near its end, both within 5
        /// units. Bidirectional links also match in reverse. The first matching link in list order
        /// is returned.
        /// </summary>
        public OffMeshLink GetNearbyOffMeshLink(Vector3 start, Vector3 end, List<OffMeshLink> links)
        {
            for (int linkIndex = links.Count, i = 0; i < linkIndex; i++)
            {
                OffMeshLink link = links[i];

                if ((link.startTransform.position - start).sqrMagnitude < c_offMeshLinkRadiusSqr)
                {
                    if ((link.endTransform.position - end).sqrMagnitude < c_offMeshLinkRadiusSqr)
                    {
                        return link;
                    }
                }

                if (link.biDirectional)
                {
                    if ((link.startTransform.position - end).sqrMagnitude < c_offMeshLinkRadiusSqr)
                    {
                        if ((link.endTransform.position - start).sqrMagnitude < c_offMeshLinkRadiusSqr)
                        {
                            return link;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// True when the position is within 5 units of either end of the link.
        /// </summary>
        public bool IsOnOffMeshLink(Vector3 position, OffMeshLink referenceLink)
        {
            if ((referenceLink.startTransform.position - position).sqrMagnitude < c_offMeshLinkRadiusSqr || (referenceLink.endTransform.position - position).sqrMagnitude < c_offMeshLinkRadiusSqr)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True if any corner of the path is within 5 units of either end of the link.
        /// </summary>
        public bool PathTraversesLevelOffMeshLink(List<Vector3> path, OffMeshLink referenceLink)
        {
            for (int i = path.Count, j = 0; j < i; ++j)
            {
                if (IsOnOffMeshLink(path[j], referenceLink))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Later corners overwrite earlier ones, so the last corner near each end is reported. The
        /// else-if means a corner near both ends counts only as firstNode. Either index stays -1
        /// when no corner is near that end.
        /// </summary>
        public void GetCornerIndicesForOffMeshLink(OffMeshLink referenceLink, List<Vector3> corners, out int firstNode, out int secondNode)
        {
            firstNode = -1;
            secondNode = -1;
            for (int i = corners.Count, j = 0; j < i; ++j)
            {
                if ((referenceLink.startTransform.position - corners[j]).sqrMagnitude < c_offMeshLinkRadiusSqr)
                {
                    firstNode = j;
                }
                else if ((referenceLink.endTransform.position - corners[j]).sqrMagnitude < c_offMeshLinkRadiusSqr)
                {
                    secondNode = j;
                }
            }
        }

        /// <summary>
        /// The radius grows by radius / 0.8, clamped to the limit, until the sample hits or the
        /// radius reaches the limit. With the default 60, samples are taken at 5, 11.25, 25.31 and
        /// 56.95. With a limit of 7.5, only the radius 5 sample is taken. navMeshHit holds the last
        /// sample's result.
        /// </summary>
        public static void SearchForNavmeshFromLocation(Vector3 searchLocation, out NavMeshHit navMeshHit, float overrideMaxSearchRadius = c_maxNavmeshSearchRadius)
        {
            float searchRadius = 5.0f;
            do
            {
                NavMesh.SamplePosition(searchLocation, out navMeshHit, searchRadius, NavMesh.AllAreas);
                searchRadius += Mathf.Clamp(searchRadius / 0.8f, 0f, overrideMaxSearchRadius);
            }
            while (!navMeshHit.hit && searchRadius < overrideMaxSearchRadius);
        }

        /// <summary>
        /// A vehicle within the search range of navmesh is not falling. Without navmesh nearby, an
        /// active pad boost, catapult or transporter state also means not falling. A null vehicle
        /// returns true.
        /// </summary>
        public bool IsTargetVehicleFallingOffLevel(GDVehicleObject targetVehicle)
        {
            if (targetVehicle != null)
            {
                NavMeshHit navMeshHit;
                SearchForNavmeshFromLocation(targetVehicle.CachedPosition, out navMeshHit, c_fallingOffDistanceCheck);
                if (navMeshHit.hit)
                {
                    return false;
                }

                GDStatesComponent states = targetVehicle.VehicleAI.VehicleStatesComponent;
                foreach (KeyValuePair<GDState, GDStateInstance> stateEntry in states.StateInstances)
                {
                    GDState state = stateEntry.Key;
                    if (states.IsStateActive(state))
                    {
                        // Being launched or transported is not falling off.
                        if (state is GDStatePadBoosting || state is GDStateCatapulting || state is GDStatePlacementTransporter)
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// With button links in the level, the route is computed twice: once as is and once with
        /// every button link switched off, after which all are switched back on. When both fail,
        /// the failed without-buttons result is returned. Otherwise the cheaper route by
        /// GetPathLengthSqr wins. A shorter button route is kept only if its first button link's
        /// gate is open. If the gate is blocked and the link name ends in "ButtonSide", the route
        /// goes to the pad itself and is marked as going via the contraption. Levels without button
        /// links use a single direct calculation.
        /// </summary>
        public bool CalculatePath(Vector3 from, Vector3 to, int areaMask, ref NavMeshPath path, NavMeshPathDetails pathDetails = null)
        {
            if (pathDetails != null)
            {
                pathDetails.IsGoingViaContraption = false;
            }

            if (m_buttonOffMeshLinks.Count > 0)
            {
                NavMeshPath pathWithButtons = new NavMeshPath();
                bool canPathnWithButtons = NavMesh.CalculatePath(from, to, areaMask, pathWithButtons);

                int modifiedLinks = m_buttonOffMeshLinks.Count;
                for (int i = 0; i < modifiedLinks; ++i)
                {
                    m_buttonOffMeshLinks[i].activated = false;
                }

                NavMeshPath pathWithoutButtons = new NavMeshPath();
                bool canPathWithoutButtons = NavMesh.CalculatePath(from, to, areaMask, pathWithoutButtons);

                for (int i = 0; i < modifiedLinks; ++i)
                {
                    m_buttonOffMeshLinks[i].activated = true;
                }

                if (!canPathnWithButtons && !canPathWithoutButtons)
                {
                    path = pathWithoutButtons;
                    return canPathWithoutButtons;
                }
                else
                {
                    float pathWithLength = GetPathLengthSqr(pathWithButtons);
                    float pathWithoutLength = GetPathLengthSqr(pathWithoutButtons);

                    if (pathWithLength < pathWithoutLength)
                    {
                        // Stops at the first segment that matches a button link. If no segment
                        // matches, control falls through to the with-buttons route after the loop.
                        for (int i = 0; i < pathWithButtons.corners.Length-1; i++)
                        {
                            Vector3 start = pathWithButtons.corners[i];
                            Vector3 end = pathWithButtons.corners[i + 1];

                            OffMeshLink objectLink = GetNearbyOffMeshLink(start, end, m_buttonOffMeshLinks);
                            if (objectLink)
                            {
                                GDContraptionObjectPressurePad objectPadWithLink = objectLink.GetComponentInParent<GDContraptionObjectPressurePad>();
                                bool gateOn = IsGateBlocked(objectPadWithLink);
                                if (!gateOn)
                                {
                                    path = pathWithButtons;
                                    return canPathnWithButtons;
                                }
                                else
                                {
                                    if (objectLink.name.EndsWith("ButtonSide"))
                                    {
                                        NavMeshPath extraButtonPath = new NavMeshPath();
                                        bool canGoBackForward = NavMesh.CalculatePath(from, objectPadWithLink.transform.position, areaMask, extraButtonPath);
                                        if (canGoBackForward)
                                        {
                                            path = extraButtonPath;
                                            if (pathDetails != null)
                                            {
                                                pathDetails.IsGoingViaContraption = true;
                                            }
                                            return true;
                                        }
                                        else
                                        {
                                            path = pathWithoutButtons;
                                            return canPathWithoutButtons;
                                        }
                                    }
                                    else
                                    {
                                        path = pathWithoutButtons;
                                        return canPathWithoutButtons;
                                    }
                                }
                               
                            }
                        }
                    }
                    else
                    {
                        path = pathWithoutButtons;
                        return canPathWithoutButtons;
                    }
                }
                path = pathWithButtons;
                return canPathnWithButtons;
            }
            else
            {
                // Fills the caller's path object instead of replacing it.
                return NavMesh.CalculatePath(from, to, areaMask, path);
            }
        }

        /// <summary>
        /// Sums squared segment lengths rather than squaring the total length. Corners at (0,0,0),
        /// (3,0,0) and (3,4,0) give 9 + 16 = 25, while the true length squared is 49. Fewer than 2
        /// corners give 0. The two overloads below compute the same thing for arrays and lists.
        /// </summary>
        public static float GetPathLengthSqr(NavMeshPath path)
        {
            float lengthSqr = 0f;
            if (path.corners.Length < 2)
                return lengthSqr;

            for (int i = 0; i < path.corners.Length-1; i++)
            {
                lengthSqr += (path.corners[i] - path.corners[i + 1]).sqrMagnitude;
            }
            return lengthSqr;
        }

        public static float GetPathLengthSqr(Vector3[] corners)
        {
            float lengthSqr = 0f;
            if (corners.Length < 2)
                return lengthSqr;

            for (int i = 0; i < corners.Length - 1; i++)
            {
                lengthSqr += (corners[i] - corners[i + 1]).sqrMagnitude;
            }
            return lengthSqr;
        }

        public static float GetPathLengthSqr(List<Vector3> corners)
        {
            int numCorners = corners.Count;
            float lengthSqr = 0f;
            if (numCorners < 2)
                return lengthSqr;

            for (int i = 0; i < numCorners - 1; i++)
            {
                lengthSqr += (corners[i] - corners[i + 1]).sqrMagnitude;
            }
            return lengthSqr;
        }

        /// <summary>
        /// Follows a fixed chain from the pad. The pad's first OnTriggered action must set a state
        /// by name. That state is looked up in the first linked state-machine object, and the first
        /// enter action whose name contains "_deactivate_" must act on objects. The gate is blocked
        /// when the first filtered linked object that is a simple object has Active status. Any
        /// missing or mismatched step returns false, meaning not blocked.
        /// </summary>
        private bool IsGateBlocked(GDContraptionObjectPressurePad pressurePad)
        {
            if (pressurePad.PressurePadContraption.OnTriggered.Length == 0)
            {
                return false;
            }

            if (pressurePad.OnTriggered.Array.Length == 0 ||
                !(pressurePad.OnTriggered.Array[0] is GDActionSetContraptionStateMachineState))
            {
                return false;
            }

            string state = (pressurePad.OnTriggered.Array[0] as GDActionSetContraptionStateMachineState).State;
            GDLinkedObjectsComponent linkedObjects = pressurePad.GetComponent<GDLinkedObjectsComponent>();
            if (linkedObjects == null)
            {
                return false;
            }

            if (linkedObjects.LinkedObjects.Length == 0 || !(linkedObjects.LinkedObjects.Array[0] is GDContraptionStateMachineObject))
            {
                return false;
            }

            GDContraptionStateMachineObject containerObject = linkedObjects.LinkedObjects[0] as GDContraptionStateMachineObject;
            if (containerObject == null)
            {
                return false;
            }

            // Find state object
            GDStateMachineState removingState = null;
            for (int i = 0; i < containerObject.Contraption.StateMachine.States.Array.Length; ++i)
            {
                if (containerObject.Contraption.StateMachine.States.Array[i].Name == state)
                {
                    removingState = containerObject.Contraption.StateMachine.States.Array[i];
                    break;
                }
            }

            if (removingState == null)
            {
                return false;
            }
            GDAction removeAction = null;
            for (int i = 0; i < removingState.OnEnterState.Array.Length; ++i)
            {
                if (removingState.OnEnterState.Array[i].name.Contains("_deactivate_"))
                {
                    removeAction = removingState.OnEnterState.Array[i];
                    break;
                }
            }

            if (removeAction == null || !(removeAction is GDActionActionOnObjects))
            {
                return false;
            }
            linkedObjects = containerObject.GetComponent<GDLinkedObjectsComponent>();
            if (linkedObjects == null)
            {
                return false;
            }
            GDActionActionOnObjects actionOnObjects = removeAction as GDActionActionOnObjects;
            // Only the first filter index that resolves to a GDContraptionSimpleObject decides;
            // indices pointing to other object types are skipped.
            foreach (int i in actionOnObjects.FilterIndices)
            {
                GDContraptionSimpleObject vecicleToChange = linkedObjects.LinkedObjects[i] as GDContraptionSimpleObject;
                if (vecicleToChange != null)
                {
                    return vecicleToChange.Status == GDObjectStatus.Active;
                }
            }
            return false;
        }

        public void SetWeaponsEnabled(GDVehicleObject forVehicle, bool enabled)
        {
            forVehicle.VehicleAI.WeaponsEnabled = enabled;
        }

        /// <summary>
        /// Clears the vehicle from the avoid and ignore lists, retracts its blackboard requests and
        /// asks its battle logic to refresh locomotion. In capture-the-flag an NPC gets a new role:
        /// it is set Neutral first so it is not counted, then the whole team, players included, is
        /// counted. For example, defenders 2 and attackers 1 give Offensive, 2 and 2 give
        /// Offensive, and 3 and 1 give Defensive.
        /// </summary>
        public void VehicleDestroyed(GDVehicleObject vehicle)
        {
            RemoveVehicleFromIgnoredVehicles(vehicle);
            RemoveVehicleFromAvoidedVehicles(vehicle);

            m_blackboard.RetractAllRequestsForVehicle(vehicle);
            VehicleAILogicBattle logic = vehicle.VehicleAI.AILogic as VehicleAILogicBattle;
            if (logic != null)
            {
                logic.UpdateLocomotion = true;
            }

            if (vehicle.Entrant.Persona.IsNPC && GameMode == EGameMode.CaptureTheFlag)
            {
                int offensiveCount = 0;
                int defensiveCount = 0;
                int neutralCount = 0;
                vehicle.VehicleAI.CTFRole = CTFRole.Neutral;
                GetRolesCountForTeam(vehicle.Team.ID, out offensiveCount, out defensiveCount, out neutralCount, false);
                if (defensiveCount - offensiveCount == 1)
                {
                    vehicle.VehicleAI.CTFRole = CTFRole.Offensive;
                }
                else if (offensiveCount >= defensiveCount)
                {
                    vehicle.VehicleAI.CTFRole = CTFRole.Offensive;
                }
                else
                {
                    vehicle.VehicleAI.CTFRole = CTFRole.Defensive;
                }
            }
            else
            {
                vehicle.VehicleAI.CTFRole = CTFRole.Neutral;
            }
        }

        /// <summary>
        /// Returns the first flag owned by the vehicle's team, or with getEnemyTeamFlagInfo the
        /// first flag owned by any other team; null if none, or when no flags are tracked.
        /// </summary>
        public FlagInformation GetFlagInformationForVehicle(GDVehicleObject vehicle, bool getEnemyTeamFlagInfo = false)
        {
            for (int i = m_flagsInfo.Count, j = 0; j < i; ++j)
            {
                if (!getEnemyTeamFlagInfo)
                {
                    if (m_flagsInfo[j].TeamId == vehicle.Team.ID)
                    {
                        return m_flagsInfo[j];
                    }
                }
                else
                {
                    if (m_flagsInfo[j].TeamId != vehicle.Team.ID)
                    {
                        return m_flagsInfo[j];
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Counts each role among the team's vehicles, skipping null vehicles and vehicles without
        /// an AI component.
        /// </summary>
        public void GetRolesCountForTeam(TeamManager.TeamID teamID, out int aggressiveCount, out int defensiveCount, out int neutralCount, bool AIOnly = false)
        {
            aggressiveCount = 0;
            defensiveCount = 0;
            neutralCount = 0;
            List<GDVehicleObject> vehicles = GetTeamMembers(teamID, AIOnly);
            for (int i = vehicles.Count, j = 0; j < i; ++j)
            {
                if (vehicles[j] == null)
                    continue;
                if (vehicles[j].VehicleAI == null)
                    continue;
                if (vehicles[j].VehicleAI.CTFRole == CTFRole.Defensive)
                {
                     defensiveCount += 1;
                }
                else if (vehicles[j].VehicleAI.CTFRole == CTFRole.Offensive)
                {
                     aggressiveCount += 1;
                }
                else if (vehicles[j].VehicleAI.CTFRole == CTFRole.Neutral)
                {
                    neutralCount += 1;
                }
            }
        }

        /// <summary>
        /// Identifies the vehicle by the hash of its asset name against a stored hash.
        /// </summary>
        public static bool IsVehicleAmbulance(GDVehicleObject referenceVehicle)
        {
            return HashUtils.HashString(referenceVehicle.VehicleAsset.name) == AIDefines.s_vehicleAmbulanceHashed;
        }

        /// <summary>
        /// Vehicles without a team are never teammates, even of each other.
        /// </summary>
        public static bool IsVehicleTeammate(GDVehicleObject referenceVehicle, GDVehicleObject targetVehicle)
        {
            return referenceVehicle.Team != null && targetVehicle.Team != null && referenceVehicle.Team.ID == targetVehicle.Team.ID;
        }

        public static bool IsVehicleAtMaxHealth(GDVehicleObject referenceVehicle)
        {
            // Health at or above the maximum counts as full.
            return referenceVehicle.VehicleHealth.CurrentHP >= referenceVehicle.VehicleHealth.MaxHP;
        }

        /// <summary>
        /// True for exactly one registered AI per frame: the one at the ring index. With 4 AI the
        /// index still runs to 10, so each AI gets a full update once every 11 frames and frames 4
        /// to 10 give none.
        /// </summary>
        public bool ShouldDoFullUpdateThisFrame(VehicleAILogic aiLogic)
        {
            if (m_currentVehicleUpdateIndex < m_allAI.Count)
            {
                return aiLogic == m_allAI[m_currentVehicleUpdateIndex];
            }

            return false;
        }

        /// <summary>
        /// Sums the last c_maxAI frame deltas, which is how long one rotation of full updates
        /// takes.
        /// </summary>
        public float TimeSinceLastFullUpdate()
        {
            float total = 0;
            for (int i = 0, count = m_updateDeltas.Length; i < count; ++i)
            {
                total += m_updateDeltas[i];
            }

            return total;
        }
    
        /// <summary>
        /// Clamps value to the input range, then maps it linearly. Value 15 with input 10 to 20 and
        /// output 0 to 1 gives 0.5. Equal input bounds divide by zero, which yields NaN or infinity
        /// in float arithmetic.
        /// </summary>
        public static float MapRange(float value, float inMin, float inMax, float outMin, float outMax)
        {
            return outMin + (Mathf.Clamp(value, inMin, inMax) - inMin) * (outMax - outMin) / (inMax - inMin);
        }

        /// <summary>
        /// For each team, the first round(count * percent / 100) AI in registration order become
        /// defensive and the rest offensive. With 5 AI, 40% gives 2 defenders and 60% gives 3.
        /// Objective carriers are skipped but keep their index slot, so a carrier among the first
        /// slots lowers the defender count. Mathf.RoundToInt rounds halves to the even number.
        /// </summary>
        public void AssignAICTFRoles(int percentOnDefense)
        {
            for (int i = m_aiTeams.Length, j = 0; j < i; ++j)
            {
                if (m_aiTeams[j].Count > 0)
                {
                    int count = m_aiTeams[j].Count;
                    int numAtDefense = Mathf.RoundToInt(count / 100f * percentOnDefense);
                    for (int k = 0; k < count; ++k)
                    {
                        GDVehicleObject vehicle = m_aiTeams[j][k].Vehicle;
                        if (vehicle != null)
                        {
                            if (IsVehicleCarryingObjective(vehicle))
                            {
                                continue;
                            }
                            GDVehicleAIComponent vehicleAIComponent = vehicle.VehicleAI;
                            if (vehicleAIComponent != null)
                            {
                                CTFRole role = vehicleAIComponent.CTFRole;
                                if (k < numAtDefense)
                                {
                                    vehicleAIComponent.CTFRole = CTFRole.Defensive;
                                }
                                else
                                {
                                    vehicleAIComponent.CTFRole = CTFRole.Offensive;
                                }

                                // Only a real role change posts StatusOfFlags, so repeated
                                // assignment with the same share does not flood the blackboard.
                                if (vehicleAIComponent.CTFRole != role)
                                {
                                    // Post to the blackboard that our role has changed.
                                    m_blackboard.PostRequest(vehicle, Blackboard.ERequestType.StatusOfFlags);
                                }
                            }
                        }
                    }
                }
            }
        }
    
        /// <summary>
        /// A listed vehicle stops being avoided while it carries the current objective.
        /// </summary>
        public bool ShouldVehicleBeAvoided(GDVehicleObject referenceVehicle)
        {
            bool shouldBeAvoided = false;
            shouldBeAvoided = m_vehiclesToBeAvoided.Contains(referenceVehicle);

            if (shouldBeAvoided)
            {
                shouldBeAvoided = !IsVehicleCarryingObjective(referenceVehicle);
            }

            return shouldBeAvoided;
        }

        /// <summary>
        /// Same rule as avoidance: a listed vehicle carrying the objective is not ignored.
        /// </summary>
        public bool ShouldVehicleBeIgnored(GDVehicleObject referenceVehicle)
        {
            bool shouldBeIgnored = false;
            shouldBeIgnored = m_vehiclesToBeIgnored.Contains(referenceVehicle);

            if (shouldBeIgnored)
            {
                shouldBeIgnored = !IsVehicleCarryingObjective(referenceVehicle);
            }

            return shouldBeIgnored;
        }

        /// <summary>
        /// A pad is unavailable while any blackboard entry's pad (second) has the same UniqueID.
        /// </summary>
        public bool PressurePadAvaliable(GDContraptionObjectPressurePad pressurePadToCheck)
        {
            bool pressurePadAvaliable = true;

            for (int i = 0; i < Blackboard.PressurePadsBeingSatOn.Count; ++i)
            {
                if (Blackboard.PressurePadsBeingSatOn[i].second.UniqueID == pressurePadToCheck.UniqueID)
                {
                    pressurePadAvaliable = false;
                    break;
                }
            }

            return pressurePadAvaliable;

        }

        /// <summary>
        /// Matches the vehicle against the sitter (first) of each blackboard entry by UniqueID.
        /// </summary>
        public bool VehicleSittingOnAPressurePad(GDVehicleObject vehicle)
        {
            for (int i = 0; i < Blackboard.PressurePadsBeingSatOn.Count; ++i)
            {
                if (Blackboard.PressurePadsBeingSatOn[i].first.UniqueID == vehicle.UniqueID)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Uses the vehicle's own flag when its team equals teamReference, otherwise the enemy
        /// flag. The distance is compared squared, so the default 50 becomes 2500 against the
        /// flag's spawn location. No flag found returns false.
        /// </summary>
        public bool IsVehicleNearFlagBase(GDVehicleObject referenceVehicle, Team teamReference, float distanceToQualify = 50.0f)
        {
            FlagInformation flagInfo = GetFlagInformationForVehicle(referenceVehicle, (referenceVehicle.Team != teamReference));

            if (flagInfo != null)
            {
                if ((flagInfo.SpawnLocation - referenceVehicle.CachedPosition).sqrMagnitude < Mathf.Pow(distanceToQualify, 2))
                {

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks the carrying state set in the current game mode's properties: bomb in
        /// BombDelivery, flag in CaptureTheFlag. Other modes, or a vehicle without a states
        /// component, return false.
        /// </summary>
        public bool IsVehicleCarryingObjective(GDVehicleObject referenceVehicle)
        {
            GDStatesComponent states = referenceVehicle.VehicleAI.VehicleStatesComponent;
            if (states)
            {
                GameModeProperties properties = GameModeSpecificProperties.GetCurrentGameModeProperties();
                switch (m_gameMode)
                {
                    case EGameMode.BombDelivery:
                        if (states.IsStateActive((properties as GameModeBombDeliveryProperties).CarryingBombState)) return true;
                        break;
                    case EGameMode.CaptureTheFlag:
                        if (states.IsStateActive((properties as GameModeCaptureTheFlagProperties).CarryingFlagState)) return true;
                        break;
                }
            }

            return false;
        }
    }
}
