using UnityEngine;
using System.Collections.Generic;
using AI;

namespace GameDesign
{
    /// <summary>
    /// This class stores a main offMesh path and has some extra bits for navigation
    /// </summary>
    public abstract class AILocomotionStateNavigating : AIState
    {
        /// <summary>
        /// Not referenced by any of the members shown here.
        /// </summary>
        struct CornerInfo
        {
            public int index;
            public float length;

            public CornerInfo(int indexIn, float lengthIn)
            {
                index = indexIn;
                length = lengthIn;
            }
        }

        // Static protected and private
        // Max distance to search for a navmesh from a point
        private const float c_maxNavmeshSearchRadius = 60.0f;

        // Protected and private consts
        // Default offset for the waypoint radius
        private const float c_defaultWaypointRadius = 30.0f;

        // Default offset for the waypoint radius
        private const float c_defaultWaypointRadiusSqr = c_defaultWaypointRadius * c_defaultWaypointRadius;

        // Distance from the off mesh link position for it to count as being visited
        private const float c_offMeshLinkVisitedRadiusSqr = 15.0f * 15.0f;
        /// <summary>
        /// Being within 30 units (900 squared) of a link node counts as approaching it. This also
        /// sets how far the vehicle can drift from the link before it stops tracking it.
        /// </summary>
        private const float c_offMeshLinkApproachedRadiusSqr = c_defaultWaypointRadiusSqr;
        /// <summary>
        /// Lower bound of the random support distance; the radius passed to GetSupportPosition is
        /// the upper bound.
        /// </summary>
        private const float c_minimumSupportRange = 15.0f;

        // How close the central drone has to get to its platform before it takes it down
        private const float c_centralDroneStoppingDistanceSqr = 50.0f * 50.0f;

        // Support angle from the target vehicles forward vector
        private const float c_supportAngleTowardsForwardVector = 20.0f;
        // Support angle from the target vehicles backwards vector
        private const float c_supportAngleTowardsBackwardsVector = 90.0f;

        // How often the path is recalculated (if it isn't forced)
        private const float c_calculatePathInterval = 0.25f;

        // How long the vehicle can be without a navmesh position before it is destroyed
        private const float c_imStuckKillMeTimerAmount = 10.0f;

        // How long to keep chasing a target that isn't on the navmesh
        private const float c_targetNotOnNavMeshTimerAmount = 5.0f;

        private const float c_distanceToOffMeshLinkNodeSqr = 2.0f * 2.0f;

        // Private not serialised            
        // Timer until path recalculation
        private float m_timeUntilPathRecalc;

        // Timer to check if the vehicle has stopped moving, and is supposed to
        private float m_imStuckKillMeTimer = 0.0f;

        // Timer to check if we stopped chasing where the target is
        private float m_timeUntillStopChasingTargetNotOnNavMesh = c_targetNotOnNavMeshTimerAmount;

        // Protected not serialised
        // How close the vehicles should get to the objective where it can start sitting for its dwell time
        protected float m_waypointRadius = c_defaultWaypointRadius;

        // Protected OffMeshLink specific
        protected float m_fixedPathCornerRadius = c_defaultWaypointRadius;

        // Debug offsets the path corners by the same amount over and over, so you can see multiple paths rather than overlapping ones
        private Vector3 m_debugPathOffset = new Vector3();

        // The path that this navagent will take
        protected CustomNavMeshPath m_dynamicPath = null;

        // How long the vehicle should remain stopped when reaching the objective
        private float m_atDestinationTime = 0.0f;

        // The timer used to keep the vehicle stopped at the end
        private float m_finishedTimer = 0.0f;

        /// <summary>
        /// Dwell time restored after each path calculation that doesn't go via a contraption,
        /// because the working value is set to float.MaxValue while one does.
        /// </summary>
        private float m_defaultAtDestinationTime = 0.0f;

        // The current off mesh link that the ai is travelling over
        private OffMeshLink m_currentOffMeshLink = null;

        /// <summary>
        /// Set once the vehicle reaches or passes the link's first path corner; while set, that
        /// corner is removed from the dynamic path.
        /// </summary>
        private bool m_visitedFirstOffMeshLinkNode = false;

        /// <summary>
        /// Same as above for the corner after the link.
        /// </summary>
        private bool m_visitedSecondOffMeshLinkNode = false;

        /// <summary>
        /// Closest flattened squared distance seen so far to each link corner. float.MaxValue means
        /// nothing has been measured since the link was set.
        /// </summary>
        private float m_closestDistanceToFirstOffMeshLinkNodeSqr = float.MaxValue;
        private float m_closestDistanceToSecondOffMeshLinkNodeSqr = float.MaxValue;

        /// <summary>
        /// These links are switched off while a path is calculated so the route avoids them, then
        /// switched back on. The list is cleared on Enter and on navigation complete.
        /// </summary>
        protected List<OffMeshLink> m_offMeshLinksToIgnore = new List<OffMeshLink>();

        // Hits that the general purpose sample position call can generate
        private NavMeshHit m_generalNavMeshHit = new NavMeshHit();

        // Calculated paths
        private NavMeshPath m_calculationPath = new NavMeshPath();

        // The position of where the vehicle is in terms of a navmesh
        private NavMeshHit m_vehicleNavMeshHit = new NavMeshHit();

        // The position of the location the vehicle is trying to reach in terms of a navmesh
        private NavMeshHit m_targetLocationNavMeshHit = new NavMeshHit();

        // The overriding corners used to navigate this vehicle. Designed to override the navigation for drones past the arena until they arrive at the launch point
        private List<Vector3> m_overridingCorners = new List<Vector3>();

        // The overriding navmesh path
        private NavMeshPath m_overridingNavMeshPath = new NavMeshPath();

        // The ai manager
        protected AIManager m_aiManager = null;

        // Other path calculation details
        protected NavMeshPathDetails m_navMeshPathDetails = new NavMeshPathDetails();

        /// <summary>
        /// NavigationSetup runs before m_dynamicPath exists, so its path reset is skipped here by
        /// the null check.
        /// </summary>
        public AILocomotionStateNavigating(VehicleAILogicBattle ai) : base(ai)
        {
            NavigationSetup();

            // Make sure that the off mesh links to ignore member is setup
            m_offMeshLinksToIgnore = new List<OffMeshLink>();

            // Create this new nav mesh path
            m_dynamicPath = new CustomNavMeshPath(new NavMeshPath());

            m_aiManager = AIManager.Instance();

            // Create a unique vector for debug purposes so that the path are offset by different amounts for each vehicle, which also looks quite pretty
            var vehicleSystem = Gameplay.VehicleSystem.Instance();
            int vehicleCount = vehicleSystem.GetVehicleCount();
            // Only the vehicle whose unique ID matches gets an offset, based on its index. Integer
            // Random.Range excludes the max, so index 2 gets y in 2..16 and x in -3..1.
            for (int i = 0; i < vehicleCount; ++i)
            {
                if (vehicleSystem.GetVehicle(i).UniqueID == ai.Vehicle.UniqueID)
                {
                    m_debugPathOffset.y += Random.Range(i, i + 15);
                    // Pattern the x, z out a bit
                    if (i % 2 == 0)
                    {
                        m_debugPathOffset.x += Random.Range(-1 - i, i);
                    } else
                    {
                        m_debugPathOffset.z += Random.Range(-1 - i, i);
                    }
                }
            }
        }

        //GettersSetters
        // Getter, and specific case setter for the navmeshHit (default hit with variables nulled out)
        public NavMeshHit GeneralPurposeNavMeshHit
        {
            get
            {
                return m_generalNavMeshHit;
            }
            set
            {
                m_generalNavMeshHit = value;
            }
        }

        public List<OffMeshLink> OffMeshLinksToIgnore
        {
            get
            {
                return m_offMeshLinksToIgnore;
            }
            set
            {
                m_offMeshLinksToIgnore = value;
            }
        }

        public float WaypointRadius
        {
            get
            {
                return m_waypointRadius;
            }
            set
            {
                m_waypointRadius = value;
            }
        }

        public float DefaultWaypointRadius
        {
            get
            {
                return c_defaultWaypointRadius;
            }
        }

        public CustomNavMeshPath DynamicPath
        {
            get
            {
                return m_dynamicPath;
            }
            set
            {
                m_dynamicPath = value;
            }
        }

        public OffMeshLink CurrentOffMeshLink
        {
            get
            {
                return m_currentOffMeshLink;
            }
            set
            {
                // Setting through the property also clears both visited flags and closest
                // distances for the new link.
                SetOffMeshLink(value);
            }
        }

        // Sets up all relevant variables for when you want to move onto the next waypoint
        public void NavigationSetup(float sitAtDestinationTime = 0.0f, bool revertToPreviousAIState = false, AIState prevousAIState = null, Vector3? targetLocation = null)
        {
            // Both the working dwell time and its default are set, because each path calculation
            // may overwrite the working value.
            m_atDestinationTime = m_defaultAtDestinationTime = sitAtDestinationTime;
            RevertToPreviousAIState = revertToPreviousAIState;
            PreviousAIState = prevousAIState;
            if (m_calculationPath != null)
            {
                m_calculationPath.ClearCorners();
            }
            m_currentOffMeshLink = null;
            // Clearing the hits makes Update's off-navmesh branches see no hit until the next
            // failed direct path samples them again.
            m_vehicleNavMeshHit = new NavMeshHit();
            m_targetLocationNavMeshHit = new NavMeshHit();

            if (m_dynamicPath != null)
            {
                // Reset leaves no corners, and an empty corner list forces the next
                // CalculatePathToLocation to run whatever the timer says.
                m_dynamicPath.Reset();
            }

            // A fresh budget to keep chasing a target that lies off the navmesh.
            m_timeUntillStopChasingTargetNotOnNavMesh = c_targetNotOnNavMeshTimerAmount;
        }

        /// <summary>
        /// Controls the start state in the state machine
        /// </summary>
        public override void Enter()
        {
            // Reset the timer for the next enter in the sate machine
            m_timeUntilPathRecalc = c_calculatePathInterval;

            // Restarts the dwell timer so an earlier arrival doesn't count towards this one.
            m_finishedTimer = 0.0f;

            // Links ignored during a previous run of this state are forgotten on every entry.
            if (m_offMeshLinksToIgnore != null)
            {
                m_offMeshLinksToIgnore.Clear();
            }
            else
            {
                m_offMeshLinksToIgnore = new List<OffMeshLink>();
            }

            m_visitedFirstOffMeshLinkNode = false;
            m_visitedFirstOffMeshLinkNode = false;
            m_currentOffMeshLink = null;
            m_closestDistanceToFirstOffMeshLinkNodeSqr = float.MaxValue;
            m_closestDistanceToSecondOffMeshLinkNodeSqr = float.MaxValue;
        }

        /// <summary>
        /// Controls the update call in the state machine
        /// </summary>
        public override void Update()
        {
            // All controls are zeroed first, so a frame that doesn't reach the driving logic
            // leaves the vehicle with no input.
            m_ai.Steering = m_ai.Brake = m_ai.Throttle = 0.0f;

            // Runs every frame, but only pathfinds when the interval has elapsed or the path is
            // empty. Otherwise it just pins the first corner to the vehicle.
            CalculatePathToLocation(TargetLocation);

            // Check whether the target is falling off the level
            if (TargetObject != null)
            {
                // Works out which vehicle to watch: the target itself, or whoever carries a
                // targeted flag or bomb. It stays null when nobody is carrying it.
                GDVehicleObject targetVehicle = TargetObject as GDVehicleObject;
                if (targetVehicle == null)
                {
                    GDContraptionObjectiveFlag targetFlag = TargetObject as GDContraptionObjectiveFlag;
                    if (targetFlag != null)
                    {
                        if (targetFlag.Courrier != null)
                        {
                            targetVehicle = targetFlag.Courrier.Vehicle;
                        }
                    }
                    else
                    {
                        GDContraptionObjectiveBomb targetBomb = TargetObject as GDContraptionObjectiveBomb;
                        if (targetBomb != null && targetBomb.Courrier != null)
                        {
                            targetVehicle = targetBomb.Courrier.Vehicle;
                        }
                    }
                }

                // The falling check only runs on the manager's full-update frames. If the switch
                // to stopping is refused, the update carries on.
                if (m_aiManager.ShouldDoFullUpdateThisFrame(m_ai) && (targetVehicle != null && m_aiManager.IsTargetVehicleFallingOffLevel(targetVehicle)))
                {
                    if (m_ai.ChangeLocomotionState(m_ai.LocStateStop))
                    {
                        return;
                    }
                }
            }


            if (m_dynamicPath != null)
            {
                // A complete path is driven directly. Otherwise the stuck timer and the navmesh
                // hits from the last calculation decide what happens.
                if (m_dynamicPath.Status == NavMeshPathStatus.PathComplete)
                {
                    DrivingLogic();
                }
                else
                {
                    // After 10 seconds in total without a navmesh position, the vehicle is
                    // instantly killed and the timer starts again.
                    if (m_imStuckKillMeTimer >= c_imStuckKillMeTimerAmount)
                    {
                        // Destroy the vehicle with an instant kill, as it has been off the navmesh for too long
                        GDContext context = m_ai.Vehicle.Context;

                        m_ai.Vehicle.SetStatus(GDObjectStatus.Destroyed, GDStatusChangeType.InstantKill, ref context);
                        m_imStuckKillMeTimer = 0.0f;
                    } else if (m_vehicleNavMeshHit.hit)
                    {
                        if (!m_targetLocationNavMeshHit.hit)
                        {
                            // Once the budget runs out it is refilled and the AI falls back to
                            // wandering.
                            if (m_timeUntillStopChasingTargetNotOnNavMesh < 0.0f)
                            {
                                m_timeUntillStopChasingTargetNotOnNavMesh = c_targetNotOnNavMeshTimerAmount;
                                // Revert back to wandering if it can't get to the target
                                if (m_aiManager.GameMode == Gameplay.EGameMode.BombDelivery ||
                                    m_aiManager.GameMode == Gameplay.EGameMode.CaptureTheFlag ||
                                    m_aiManager.GameMode == Gameplay.EGameMode.Territory)
                                {
                                    // Objective modes use the default wandering setup; other modes
                                    // pass 5.0 to Setup.
                                    m_ai.LocStateWandering.Setup();
                                }
                                else
                                {
                                    m_ai.LocStateWandering.Setup(5.0f);
                                }

                                if (m_ai.ChangeLocomotionState(m_ai.LocStateWandering))
                                {
                                    return;
                                }
                            } else
                            {
                                // The partial path is driven while the budget lasts, and the
                                // budget counts down by frame time.
                                DrivingLogic();
                                m_timeUntillStopChasingTargetNotOnNavMesh -= Time.deltaTime;
                            }
                        } else
                        {
                            DrivingLogic();
                        }
                    }
                    else
                    {
                        // Shouldn't really be reaching this, but if it does count towards destroying the stuck vehicle
                        m_imStuckKillMeTimer += Time.deltaTime;
                    }
                }
            }
            // Count down timer until path recalc
            m_timeUntilPathRecalc -= Time.deltaTime;
        }

        /// <summary>
        /// Handle all the logic for navigating and finishing courses etc
        /// </summary>
        public void DrivingLogic()
        {
            // Any frame that reaches the driving logic clears the off-navmesh kill timer.
            m_imStuckKillMeTimer = 0.0f;

            bool atDestination = false;
            // A path with 0 or 1 corners has nowhere left to go, so navigation completes at once.
            if (m_dynamicPath.Corners.Count > 1)
            {
                // Arrival is only tested with exactly two corners: the pinned vehicle position and
                // the final point. Seeking states use their own end radius instead.
                if (m_dynamicPath.Corners.Count == 2)
                {
                    float waypointRadius = m_waypointRadius;
                    if (this is AILocomotionStateSeeking)
                    {
                        waypointRadius = ((GameDesign.AILocomotionStateSeeking)this).EndWaypointRadius;
                    }

                    // This is a full 3D distance, unlike the flattened off mesh link checks.
                    if (Vector3.Distance(m_ai.Vehicle.transform.position, GetNextCorner(m_dynamicPath.Corners)) <= waypointRadius)
                    {
                        atDestination = true;
                    }
                }
                if (atDestination)
                {
                    // The vehicle is held still until the dwell time has passed. While the path
                    // goes via a contraption the dwell is float.MaxValue, so the vehicle stays
                    // stopped rather than completing.
                    if (m_finishedTimer >= m_atDestinationTime)
                    {
                        OnNavigationComplete();
                    }
                    else
                    {
                        m_ai.StopVehicle(true);
                    }
                    m_finishedTimer += Time.deltaTime;
                }
                else if (m_ai.CheckIfStuck())
                {
                    // The stuck check only runs away from the destination, so a vehicle parked for
                    // its dwell time is not de-snagged.
                    OnDeSnag();
                }
                else
                {
                    OnNavigate();
                    // Leaving the destination radius restarts the dwell timer.
                    m_finishedTimer = 0.0f;
                }
            }
            else
            {
                OnNavigationComplete();
            }
        }

        /// <summary>
        /// Calculates the path to the location, if enough time has elapsed since the last calculation.
        /// Keeps the ai locomotion state machine from spamming the expensive pathfinding calculation every update loop
        /// </summary>
        /// <param name="target"></param>
        /// <param name="forceRecalculation"></param>
        /// <returns></returns>
        public CustomNavMeshPath CalculatePathToLocation(Vector3 target, bool forceRecalculation = false)
        {
            // If there isn't much time until the next path calculation, and the dynamic path has been given corners already
            if (m_timeUntilPathRecalc <= 0.0f || forceRecalculation || m_dynamicPath.Corners.Count == 0)
            {
                // The ignored links are switched off only for the pathfinding below and are
                // switched back on once the new path is stored.
                int offMeshLinkCount = OffMeshLinksToIgnore.Count;
                for (int i = 0; i < offMeshLinkCount; ++i)
                {
                    OffMeshLinksToIgnore[i].activated = false;
                } 

                // Reset the timer
                m_timeUntilPathRecalc = c_calculatePathInterval;

                // A direct path from the raw positions is tried first. Only when that fails are
                // both ends snapped to the navmesh within 60 units and the path retried.
                if (!m_aiManager.CalculatePath(m_ai.Vehicle.transform.position, target, -1, ref m_calculationPath, m_navMeshPathDetails))
                {
                    bool vehicleOnNavcast = false;
                    bool destinationOnNavCast = false;

                    // Search for a navmesh location from the vehicles position
                    AIManager.SearchForNavmeshFromLocation(m_ai.Vehicle.transform.position, out m_vehicleNavMeshHit, c_maxNavmeshSearchRadius);

                    // Copy the relevant details down into local variables
                    vehicleOnNavcast = m_vehicleNavMeshHit.hit;
                    // Both ends are sampled before deciding, so the hits Update reads are set even
                    // when the path is abandoned.
                    Vector3 vehiclePositionOnNavmesh = m_vehicleNavMeshHit.position;

                    // Search for a navmesh location from the destination position
                    AIManager.SearchForNavmeshFromLocation(target, out m_targetLocationNavMeshHit, c_maxNavmeshSearchRadius);
                    // Copy the relevant detauls down into local variables
                    destinationOnNavCast = m_targetLocationNavMeshHit.hit;
                    Vector3 targetPositionOnNavmesh = m_targetLocationNavMeshHit.position;


                    // If the vehicle and the target are inside the navmesh
                    if (vehicleOnNavcast && destinationOnNavCast)
                    {
                        // Recalculate the path,
                        m_aiManager.CalculatePath(vehiclePositionOnNavmesh, targetPositionOnNavmesh, 1, ref m_calculationPath, m_navMeshPathDetails);
                    } else
                    {
                        // One end is off the navmesh, so the path is marked invalid and its old
                        // corners are kept. Update then counts towards the stuck kill or the
                        // target-off-navmesh timer.
                        m_dynamicPath.Status = NavMeshPathStatus.PathInvalid;
                        for (int i = 0; i < offMeshLinkCount; ++i)
                        {
                            OffMeshLinksToIgnore[i].activated = true;
                        }
                        return m_dynamicPath;
                    }
                } else
                {
                    // The spoof navigating to point means that the hit doesn't need to be resampled, and that the nav to corner logic doesn't break
                    m_vehicleNavMeshHit.hit = true;
                    // The faked hits make Update treat both ends as on the navmesh until a later
                    // failure samples them again.
                    m_vehicleNavMeshHit.position = m_ai.Vehicle.CachedPosition;
                    m_targetLocationNavMeshHit.hit = true;
                    m_targetLocationNavMeshHit.position = TargetLocation;
                }


                // Replaces the corners and status, which also brings back any corners removed at
                // off mesh links.
                m_dynamicPath.Path = m_calculationPath;

                m_atDestinationTime = m_navMeshPathDetails.IsGoingViaContraption ? float.MaxValue : m_defaultAtDestinationTime; // Reset this to a big value to ensure that the drone continues on its path without deviating from it


                for (int i = 0; i < offMeshLinkCount; ++i)
                {
                    OffMeshLinksToIgnore[i].activated = true;
                }

                // A path is only returned when a calculation ran in this call; otherwise callers
                // get null.
                return m_dynamicPath;
            }
            // Otherwise, keep the orgin of the path pinned to the vehicle
            else if (m_dynamicPath != null && m_dynamicPath.Corners != null && m_dynamicPath.Corners.Count > 0 && m_ai.Vehicle != null)
            {
                // Between calculations the first corner follows the vehicle, so index 1 stays the
                // next point to drive to.
                m_dynamicPath.Corners[0] = m_ai.Vehicle.CachedPosition;
            }

            // No path has been created. Use the one already set up and figure out what is going on
            return null;
        }

        // Destination has been reached for this state, this can be overriden for child specific logic
        public virtual void OnNavigationComplete()
        {
            // Stops the vehicle and forgets the ignored links before switching state, so the next
            // route can use those links again.
            m_ai.StopVehicle(true);
            if (OffMeshLinksToIgnore.Count > 0)
            {
                OffMeshLinksToIgnore.Clear();
            }
    
            // Check whether it should revert
            if (m_revertToPreviousAIState)
            {
                // Reverting replaces the state with the stored one; the default is to go idle with
                // a setup of 0.
                m_ai.ReplaceLocomotionState(PreviousAIState);
            }
            else
            {
                m_ai.LocStateIdle.Setup(0.0f);
                if (m_ai.ChangeLocomotionState(m_ai.LocStateIdle))
                {
                    return;
                }
            }
        }

        // If this ai state has been stuck, then do this
        public virtual void OnDeSnag()
        {
            // The current locomotion state is handed to the de-snagging setup before the switch.
            m_ai.LocStateDeSnagging.Setup(m_ai.LocomotionState);
            m_ai.ChangeLocomotionState(m_ai.LocStateDeSnagging);
        }

        // If this ai state is navigating, then do this
        public virtual void OnNavigate()
        {
            // Check for off mesh links
            int cornerIndexToCheckPrevious;
            int cornerIndexToCheckForward;
            // The level-wide link search only runs when the path is approaching a link, because it
            // scans every link in the level.
            if (m_aiManager.IsApproachingLevelOffMeshLink(m_dynamicPath.Corners, out cornerIndexToCheckPrevious, out cornerIndexToCheckForward))
            {
                // Search all the off mesh links in the level - this could be an expensive lookup if done too often
                SetOffMeshLink(m_aiManager.GetNearbyOffMeshLink(m_dynamicPath.Corners[cornerIndexToCheckPrevious], m_dynamicPath.Corners[cornerIndexToCheckForward], m_aiManager.LevelOffMeshLinks));
            }

            if (m_currentOffMeshLink != null && m_currentOffMeshLink != null)
            {
                // A link the path is meant to ignore is dropped without resetting the visited
                // flags.
                int offMeshLinksIgnoredCount = m_offMeshLinksToIgnore.Count;
                if (offMeshLinksIgnoredCount != 0)
                {
                    for (int i = 0; i < offMeshLinksIgnoredCount; ++i)
                    {
                        if (m_offMeshLinksToIgnore[i] == m_currentOffMeshLink)
                        {
                            m_currentOffMeshLink = null;
                            break;
                        }
                    }
                }
            }

            // This needs the link found above, and runs before the validity check can clear that
            // link.
            bool shouldUseOverridingCorners = HandleCentralDronePlatform();

            // Check whether the current off mesh link is still valid
            CheckIfOffMeshLinkIsValid();

            // If it should use overriding corners, make sure there are enough corners (otherwise it just carry on)
            if (shouldUseOverridingCorners && m_overridingCorners.Count > 0)
            {
                DebugDrawPath(m_overridingCorners, Color.red);

                // Check to see if it is close enough to take it down
                float overridingPathLength = AI.AIManager.GetPathLengthSqr(m_overridingCorners);

                // The length is squared, so it is compared with 50 * 50 = 2500. A length of
                // exactly 0 falls through to driving.
                if (overridingPathLength > 0.0f && overridingPathLength <= c_centralDroneStoppingDistanceSqr)
                {
                    m_ai.ResetCheckIfStuckTimer(); // Stop it from thinking it is stuck and de-snagging if it has seemed to stop
                    m_ai.StopVehicle(true);
                } else
                {
                    // Navigate towards the closest (second) point so the vehicle doesn't skip the first point
                    m_ai.DriveToLocation(m_ai.Vehicle.CachedInverseTransformPoint(GetNextCorner(m_overridingCorners)), m_overridingCorners);
                }
            }
            else
            {
                // Navigate towards the closest (second) point so the vehicle doesn't skip the first point
                m_ai.DriveToLocation(m_ai.Vehicle.CachedInverseTransformPoint(GetNextCorner(m_dynamicPath.Corners)), m_dynamicPath.Corners);
            }
        }

        /// <summary>
        /// Converts the list for the array hook; none of the debug draw hooks draws anything.
        /// </summary>
        private void DebugDrawPath(List<Vector3> corners, Color color)
        {
            DebugDrawPath(corners.ToArray(), color);
        }

        private void DebugDrawPath(CustomNavMeshPath path, Color color)
        {
        }

        private void DebugDrawPath(NavMeshPath path, Color color)
        {
        }

        // Debug drawing hook for paths
        private void DebugDrawPath(Vector3[] corners, Color color)
        {
        }

        // Gets the next corner in the path. If there isn't one, return 0 vector
        private Vector3 GetNextCorner(List<Vector3> path)
        {
            int nextIndex = GetNextCornerIndex(path);
            // An empty path gives Vector3.zero.
            return nextIndex != -1 ? path[nextIndex] : Vector3.zero;
        }

        // Gets the next corner index
        private int GetNextCornerIndex(List<Vector3> path)
        {
            // Index 0 is the vehicle's own pinned position, so any path with two or more corners
            // targets index 1. A single corner is its own target, and an empty path gives -1.
            if (path.Count == 0)
            {
                return -1;
            }

            if (path.Count == 1)
            {
                return 0;
            }

            if (path.Count == 2)
            {
                return 1;
            }

            return 1;
        }

        // Goes to a point in the provided bounds (it colapses to a bounds box, values can be 0s which means they are ignored)
        public void GotoPointInBounds(Transform fromTransform, Bounds bounds, bool randomPointInBounds = false)
        {
            // Tries up to 5 candidate points until one lies within 60 units of the navmesh.
            int pointChecks = 0;
            Vector3 target = Vector3.zero;
            int maxPointChecks = 5;

            do
            {
                if (!randomPointInBounds)
                {
                    // Integer Random.Range excludes 4, so options 0 to 3 pick one of four local
                    // corners of the bounds.
                    int pickedOption = Random.Range(0, 4);
                    switch (pickedOption)
                    {
                        case 0:
                            target = fromTransform.TransformPoint(bounds.min);
                            break;
                        case 1:
                            target = fromTransform.TransformPoint(bounds.max);
                            break;
                        case 2:
                            target = fromTransform.TransformPoint(new Vector3(bounds.min.x, bounds.min.y, bounds.max.z));
                            break;
                        case 3:
                            target = fromTransform.TransformPoint(new Vector3(bounds.max.x, bounds.max.y, bounds.min.z));
                            break;
                    }
                } else
                {
                    // Picks random x and z inside the bounds at local height 0. A zero-size axis
                    // always gives that axis' bound.
                    target = fromTransform.TransformPoint(new Vector3(Random.Range(bounds.min.x, bounds.max.x), 0.0f, Random.Range(bounds.min.z, bounds.max.z)));
                }

                AIManager.SearchForNavmeshFromLocation(target, out m_generalNavMeshHit, c_maxNavmeshSearchRadius);

                ++pointChecks;
            } while (pointChecks < maxPointChecks && !m_generalNavMeshHit.hit);

            // In this case the random point in the bounds wasn't found on a navmesh, so retry to pick another point (max of 5 times)
            if (m_generalNavMeshHit.hit)
            {
                NavMeshPath calcPath = new NavMeshPath();
                // A point on the navmesh can still be unreachable, so a complete path is required
                // before it is used.
                NavMesh.CalculatePath(m_ai.Vehicle.transform.position, m_generalNavMeshHit.position, -1, calcPath);
                if (calcPath.status == NavMeshPathStatus.PathComplete)
                {
                    // Found a valid point in the bounds, so recalculate the path to it
                    SetTarget(TargetObject, m_generalNavMeshHit.position);
                    // Forced so the new target takes effect straight away rather than after the
                    // interval.
                    CalculatePathToLocation(TargetLocation, true);
                } else
                {
                    // Set it to go to the position infront of the wall, such that the ai isn't cancelled as a result of the method's navmesh check
                    SetTarget(TargetObject, fromTransform.position);
                }
            }
            else
            {
                // No valid point was found, so pass through overlapping with the object which should end this state anyway - could be an imminint infinit loop (it should be caught by the state machine though)
                SetTarget(TargetObject, fromTransform.position);
            }
        }

        /// <summary>
        /// Tries to signal whether it is safe to start tracking the next off mesh link
        /// </summary>
        /// <param name="cornerIndexToCheck">Corner index value</param>
        /// <param name="vehicleLocation">Current vehicle position</param>
        /// <param name="visitedOffMeshLink">Visited state</param>
        public void CheckOffMeshLinkCorner(int cornerIndexToCheck, Vector3 vehicleLocation, ref bool visitedOffMeshLink, ref float closestDistanceToOffMeshLinkSqr)
        {
            // An index of -1 or past the end is ignored, because corners may already have been
            // removed.
            if (cornerIndexToCheck != -1 && cornerIndexToCheck < m_dynamicPath.Corners.Count)
            {
                if (!visitedOffMeshLink)
                {
                    // Heights are dropped so ramps and link height differences don't affect
                    // whether a node counts as reached.
                    vehicleLocation.y = 0.0f;

                    // This is used to shuffle the off mesh nodes along the nav mesh path rather than through the geometry
                    Vector3 vehiclePosFlattened = vehicleLocation;
                    vehiclePosFlattened.y = 0.0f;

                    // Check whether the off mesh link node is close enough that it can be considered visited and ignored
                    Vector3 nextCornerFlattened = m_dynamicPath.Corners[cornerIndexToCheck];
                    nextCornerFlattened.y = 0.0f;

                    // Sort out the closest value
                    float distToOffMeshLinkSqr = (vehiclePosFlattened - nextCornerFlattened).sqrMagnitude;
                    // The nearest approach is tracked so that passing the node can be detected.
                    if (distToOffMeshLinkSqr < closestDistanceToOffMeshLinkSqr)
                    {
                        closestDistanceToOffMeshLinkSqr = distToOffMeshLinkSqr;
                    }

                    // If we are close to the node, or approaching it and have passed by it, mark it as visited
                    if (((vehicleLocation - nextCornerFlattened).sqrMagnitude < c_offMeshLinkVisitedRadiusSqr) ||
                        (closestDistanceToOffMeshLinkSqr < c_offMeshLinkApproachedRadiusSqr && distToOffMeshLinkSqr > closestDistanceToOffMeshLinkSqr))
                    {
                        // For example, being within 15 units counts at once. Having come within 30
                        // units and now moving further away also counts.
                        visitedOffMeshLink = true;
                    }
                }

                if (visitedOffMeshLink)
                {
                    // A visited node's corner is taken out of the path so the vehicle steers on
                    // along the path rather than back to it. Later indices shift down by one.
                    m_dynamicPath.Corners.RemoveAt(cornerIndexToCheck);
                }
            }
        }

        // Goes to a point within the provided radius
        public void GotoPointInRadius(Transform transform, float radius)
        {
            // Samples a square in the transform's local space. Radius 100 gives x and z in
            // -100..100, with up to 5 tries.
            Vector3 target = Vector3.zero;
            int pointChecks = 0;
            int maxPointChecks = 5;

            do
            {
                ++pointChecks;
                Vector3 randomPoint = new Vector3(Random.Range(-radius, radius), 0.0f, Random.Range(-radius, radius));
                target = transform.TransformPoint(randomPoint);

                AIManager.SearchForNavmeshFromLocation(target, out m_generalNavMeshHit, c_maxNavmeshSearchRadius);
            } while (pointChecks < maxPointChecks && !m_generalNavMeshHit.hit);

            // In this case the random point in the bounds wasn't found on a navmesh, so retry to pick another point (max of 5 times)
            if (m_generalNavMeshHit.hit)
            {
                NavMeshPath calcPath = new NavMeshPath();
                NavMesh.CalculatePath(m_ai.Vehicle.transform.position, m_generalNavMeshHit.position, -1, calcPath);
                if (calcPath.status == NavMeshPathStatus.PathComplete)
                {
                    // Found a valid point in the bounds, so recalculate the path to it
                    SetTarget(TargetObject, m_generalNavMeshHit.position);
                    CalculatePathToLocation(TargetLocation, true);
                }
                else
                {
                    // Set it to go to the position infront of the wall, such that the ai isn't cancelled as a result of the method's navmesh check
                    SetTarget(TargetObject, transform.position);
                }
            }
            else
            {
                // No valid point was found, so pass through overlapping with the object which should end this state anyway - could be an imminint infinit loop (it should be caught by the state machine though)
                SetTarget(TargetObject, transform.position);
            }
        }

        // Gets a position relative to the protected or attacked vehicle
        public Vector3 GetSupportPosition(Transform transform, float radius)
        {
            // Pick a side
            int side = Random.Range(1, 3) == 1 ? 1 : -1;

            // Work out an angle (think folded fan shaped with a middle angle from the side vector, recalculated to a new forward vector)
            Vector3 result = Quaternion.AngleAxis(Random.Range(c_supportAngleTowardsForwardVector * -side, c_supportAngleTowardsBackwardsVector * side), Vector3.up) * (m_ai.Vehicle.Entrant.transform.right * side);

            // Transform it to be worldspace
            result = m_ai.Vehicle.transform.TransformDirection(result);

            // Multiply it by the distance, within max distance and min support distance
            result *= Random.Range(c_minimumSupportRange, radius);

            // This is an offset, not a position. Side is 1 or -1; for side 1 the right vector
            // turns by -20 to 90 degrees and is scaled by 15 up to radius.
            return result;
        }

        /// <summary>
        /// Any change of link, including clearing it, restarts tracking of both nodes.
        /// </summary>
        public void SetOffMeshLink(OffMeshLink newOffMeshLink = null)
        {
            m_currentOffMeshLink = newOffMeshLink;
            m_visitedFirstOffMeshLinkNode = false;
            m_closestDistanceToFirstOffMeshLinkNodeSqr = float.MaxValue;
            m_visitedSecondOffMeshLinkNode = false;
            m_closestDistanceToSecondOffMeshLinkNodeSqr = float.MaxValue;
        }

        /// <summary>
        /// Updates the overriding logic and corners for the central drones when it nears a central drone platform
        /// </summary>
        /// <returns>Whether it should use overriding corners or not</returns>
        private bool HandleCentralDronePlatform()
        {
            // Only acts when the level has central drone information and a link is being tracked.
            Engine.AICentralDroneInformation aiCentralDroneInformation = m_aiManager.CentralDroneInformation;
            bool useOverridingCorners = false;

            if (aiCentralDroneInformation != null && m_currentOffMeshLink != null)
            {
                // Cleared first so it only stays true while the tracked link is one of the central
                // drone links.
                aiCentralDroneInformation.TraversingCentralDroneOffMeshLink = false;
                // Check whether this is one of its off mesh links
                for (int i = aiCentralDroneInformation.OffMeshLinks.Count, j = 0; j < i; ++j)
                {
                    if (m_currentOffMeshLink == aiCentralDroneInformation.OffMeshLinks[j])
                    {
                        aiCentralDroneInformation.TraversingCentralDroneOffMeshLink = true;
                        break;
                    }
                }

                // Overriding only applies while the vehicle is off the moving platform; once it is
                // aboard, normal path driving resumes.
                if (aiCentralDroneInformation.TraversingCentralDroneOffMeshLink && !m_ai.Vehicle.VehiclePhysics.VehicleSimulator.getBodyState().IsOnMovingPlatform())
                {
                    // if the vehicle isn't on the moving platform
                    // Work out which central drone platform link it is closest to - although it is being targetted towards one link, the pathfinding could place the drone closer to the wrong link and cause it to path to the wrong one
                    float distanceToLinkSqr = float.MaxValue;
                    Engine.AICentralDronePlatformOffMeshLink closestLink = null;
                    for (int i = aiCentralDroneInformation.LinkedOffMeshLinks.Count, j = 0; j < i; ++j)
                    {
                        float currentDistanceToLinkSqr = (aiCentralDroneInformation.LinkedOffMeshLinks[j].Link.endTransform.position - m_ai.Vehicle.CachedPosition).sqrMagnitude;
                        if (currentDistanceToLinkSqr < distanceToLinkSqr)
                        {
                            distanceToLinkSqr = currentDistanceToLinkSqr;
                            closestLink = aiCentralDroneInformation.LinkedOffMeshLinks[j];
                        }
                    }

                    if (closestLink != null)
                    {
                        // Sanity sample the nav mesh positions
                        NavMeshHit navMeshHit;
                        // Overriding is only used when either end of the platform link can't be
                        // found on the navmesh within 5 units.
                        bool startPositionValid = NavMesh.SamplePosition(closestLink.Link.startTransform.position, out navMeshHit, 5.0f, -1);
                        bool targetPositionValid = NavMesh.SamplePosition(closestLink.LinkedLink.startTransform.position, out navMeshHit, 5.0f, -1);

                        if (!startPositionValid || !targetPositionValid)
                        {
                            // Calculate a new path
                            useOverridingCorners = true;
                            // The timer equals the interval only just after a main path
                            // calculation reset it, so this path is rebuilt no more often than the
                            // main one.
                            if (m_timeUntilPathRecalc == c_calculatePathInterval)
                            {
                                NavMesh.CalculatePath(m_ai.Vehicle.CachedPosition, closestLink.Link.endTransform.position, -1, m_overridingNavMeshPath);
                            }

                            m_overridingCorners.Clear();

                            // Copy the corners into the overriding corners
                            if (m_overridingNavMeshPath.corners.Length > 2)
                            {
                                // Paths with more than two corners are used as they are. Otherwise
                                // a straight line from the vehicle to the link end is used, which
                                // also covers a path that was never calculated.
                                m_overridingCorners.AddRange(m_overridingNavMeshPath.corners);
                            }
                            else
                            {
                                m_overridingCorners.Add(m_ai.Vehicle.CachedPosition);
                                m_overridingCorners.Add(closestLink.Link.endTransform.position);
                            }
                        }
                    }
                }
            }

            return useOverridingCorners;
        }

        /// <summary>
        /// Checks whether an off mesh link that it is using is still valid or not
        /// </summary>
        private void CheckIfOffMeshLinkIsValid()
        {
            // The corner checks run before the release tests, so corners removed this frame are
            // already gone when the path is checked.
            if (m_currentOffMeshLink != null)
            {
                // If the first node in the off mesh link has been visited, stop tracking this shortcut link as it can be down one way
                int cornerIndexToCheckPrevious;
                int cornerIndexToCheckForward;

                // Find the corners around the off mesh link
                m_aiManager.GetCornerIndicesForOffMeshLink(m_currentOffMeshLink, m_dynamicPath.Corners, out cornerIndexToCheckPrevious, out cornerIndexToCheckForward);

                // Check both corners
                int cornerCountBeforeCheck = m_dynamicPath.Corners.Count;
                CheckOffMeshLinkCorner(cornerIndexToCheckPrevious, m_ai.Vehicle.CachedPosition, ref m_visitedFirstOffMeshLinkNode, ref m_closestDistanceToFirstOffMeshLinkNodeSqr);
                if (m_dynamicPath.Corners.Count < cornerCountBeforeCheck && cornerIndexToCheckForward > cornerIndexToCheckPrevious)
                {
                    --cornerIndexToCheckForward;
                }
                CheckOffMeshLinkCorner(cornerIndexToCheckForward, m_ai.Vehicle.CachedPosition, ref m_visitedSecondOffMeshLinkNode, ref m_closestDistanceToSecondOffMeshLinkNodeSqr);

                // Sanity check ensure that the end positions are still valid
                Vector3 offMeshLinkPosition = m_currentOffMeshLink.startTransform.position;
                offMeshLinkPosition.y = 0.0f;

                Vector3 offMeshLinkSecondPosition = m_currentOffMeshLink.endTransform.position;
                offMeshLinkSecondPosition.y = 0.0f; // Ingnore the heights, because it should be traversing the link not locked on it
                // See if the navmesh still reports the off mesh link as intact
                NavMesh.SamplePosition(m_currentOffMeshLink.startTransform.position, out m_generalNavMeshHit, 5.0f, -1);
                // Uses the same 5 unit sample radius as the central drone check; if either end is
                // missing, the link is dropped below.
                bool startNodeIntact = m_generalNavMeshHit.hit;

                NavMesh.SamplePosition(m_currentOffMeshLink.endTransform.position, out m_generalNavMeshHit, 5.0f, -1);
                bool endNodeIntact = m_generalNavMeshHit.hit;

                // Get the vehicle position
                Vector3 vehiclePosition = m_ai.Vehicle.CachedPosition;
                vehiclePosition.y = 0.0f;

                // Check the path traverses the off mesh link in the first place
                if (!m_aiManager.PathTraversesLevelOffMeshLink(DynamicPath.Corners, m_currentOffMeshLink))
                {
                    // Stops tracking a link that the current path no longer crosses.
                    SetOffMeshLink();
                } else
                {
                    // Stop tracking the link if the vehicle is away from both of its ends
                    if ((vehiclePosition - offMeshLinkPosition).sqrMagnitude > c_offMeshLinkApproachedRadiusSqr && (vehiclePosition - offMeshLinkSecondPosition).sqrMagnitude > c_offMeshLinkApproachedRadiusSqr)
                    {
                        // Away means more than 30 units (900 squared) from a node, with heights
                        // ignored.
                        SetOffMeshLink();
                    }
                    else if (m_visitedFirstOffMeshLinkNode && 
                        (vehiclePosition - offMeshLinkSecondPosition).sqrMagnitude > c_offMeshLinkApproachedRadiusSqr) // If it has visited the first node and is away from the second, stop tracking it too
                    {
                        SetOffMeshLink();
                    }
                    else if (m_visitedSecondOffMeshLinkNode &&
                        (vehiclePosition - offMeshLinkPosition).sqrMagnitude > c_offMeshLinkApproachedRadiusSqr) // If it has visited the second node and is away from the first, stop tracking it too
                    {
                        SetOffMeshLink();
                    }
                    else if (m_visitedFirstOffMeshLinkNode && m_visitedSecondOffMeshLinkNode)
                    {
                        // Both nodes have been passed, so the link has been crossed.
                        SetOffMeshLink();
                    }
                    else if (!startNodeIntact || !endNodeIntact)
                    {
                        // Something broke so stop thinking the nodes are intact
                        SetOffMeshLink();
                    }
                }
            }
        }
    }
}
