/*
 * Drives an AI race vehicle each update, either along an AI spline or across a nav mesh towards
 * the exit of a spline intersection. It changes splines by overtaking, by keeping on screen in
 * elimination mode and by falling back to the nearest spline when progress stalls. The order in
 * Update matters: the driving pass sets the steering target and outputs first, and later steps can
 * override them, namely DeSnag's braking, pickup steering and obstacle avoidance. The zone flags
 * cached during spline driving gate pickup seeking and rubber banding. Rubber banding writes a
 * throttle factor into the vehicle simulator config every active frame.
 */
using AI;
using Engine;
using Gameplay;
using System.Collections.Generic;
using UnityEngine;

namespace GameDesign
{
    public class VehicleAILogicRace : VehicleAILogic
    {
        /// <summary>
        /// Selects which human-controlled vehicle the rubber banding distance is measured against:
        /// the most advanced one or the least advanced one.
        /// </summary>
        public enum RubberBandingTarget
        {
            LeadPlayer,
            LastPlayer
        }

        /// <summary>
        /// minDistance and maxDistance are progress gaps from the target. minValue and maxValue are
        /// the throttle change applied at those gaps, interpolated in between and held at maxValue
        /// beyond maxDistance.
        /// </summary>
        public struct RubberBandingData
        {
            public RubberBandingTarget target;
            public float minValue;
            public float maxValue;
            public float minDistance;
            public float maxDistance;
        }
        
        /// <summary>
        /// Squared distance, equal to 20 units, within which another spline's point at the same
        /// progress may be jumped to when overtaking.
        /// </summary>
        private const float c_overtakeMaxSplineJumpSqr = 400.0f;
        private const float c_overtakeActivationTime = 1.0f;
        private const float c_overtakeWhenWithinDistance = 10.0f;
        private const float c_navMeshEndRadius = 8.0f;
        private const float c_shortLookAheadDistance = 20.0f;
        private const float c_lookAheadDistance = 50.0f;
        private const float c_predictionScalar = 0.5f;
        private const float c_pickupLookAhead = 100.0f;
        private const float c_maxDeviationForPickup = 0.25f;
        private const float c_scalerThresholdForScaling = 0.05f;
        private const float c_scalerReductionFactor = 0.7f;
        /// <summary>
        /// A look-ahead point scoring below this frustum distance starts a search for another
        /// spline whose look-ahead point scores at least 0.
        /// </summary>
        private const float c_distanceOutsideFrustumSwitchSpline = -10.0f;
        private const float c_avoidPickupsInFrustmByLessThan = 20.0f;
        /// <summary>
        /// Stall detection requires progress to change by more than c_stuckProgress within
        /// c_stuckProgressTime seconds; otherwise the nearest spline is chosen again.
        /// </summary>
        private const float c_stuckProgress = 50.0f;
        private const float c_stuckProgressTime = 2.0f;
        private const float c_reverseTime = 0.5f;
        /// <summary>
        /// Range from which each weapon's randomised delay is drawn, measured from the moment its
        /// AI conditions are met until it fires.
        /// </summary>
        private const float c_minNerfReactionTime = 0.3f;
        private const float c_maxNerfReactionTime = 0.6f;

        /// <summary>
        /// Null until the first DriveOnSpline picks the nearest spline.
        /// </summary>
        private AISplineComponent m_currentSpline = null;
        private float m_currentSplinePosition = 0.0f;
        private float m_overtakeTime = 0.0f;
        private bool m_onNavMesh = false;
        private NavMeshSplineIntersections m_currentNavMeshIntersectionPoint;

        private Vector3 m_currentSteeringTarget = Vector3.zero;
        private float m_collisionAvoidanceScaler = 0.0f;
        /// <summary>
        /// Refreshed only on full-update frames by UpdateSplineZones, but read every frame.
        /// </summary>
        private bool m_isInNoSwitchZoneCached;
        private bool m_isInFullThrottleZoneCached;
        private float m_lastSignificantProgress;
        private float m_timeSinceLastSignificantProgress;
        /// <summary>
        /// Reused hit buffer, so RaycastNonAlloc reports at most four hits.
        /// </summary>
        private RaycastHit[] raycastHits = new RaycastHit[4];
        private int m_splineObstaclesLayerMask;

        /// <summary>
        /// Refilled each time CheckForPickups runs. It is preallocated to the nerf count so that
        /// filling it needs no growth.
        /// </summary>
        List<GDContraptionStateMachineObject> m_availablePickups;
        private bool m_rubberBandingIsActive = false;
        private RubberBandingData m_rubberBandingDataSlowDown = new RubberBandingData();
        private RubberBandingData m_rubberBandingDataSpeedUp = new RubberBandingData();

        private AIManager m_aiManager;
        private CameraManager m_cameraManager;
        private LevelLoadingContext m_levelLoadingContext;
        private LevelFlowSystem m_levelFlowSystem;
        private TrackSpaceSystem m_trackSpaceSystem;

        /// <summary>
        /// While positive, DeSnag counts it down and forces full brake.
        /// </summary>
        private float m_reverseTimer = 0.0f;

        public AISplineComponent CurrentSpline
        {
            get { return m_currentSpline; }
            set { m_currentSpline = value; }
        }

        public float CurrentSplinePosition
        {
            get { return m_currentSplinePosition; }
        }

        public bool RubberBandingIsActive
        {
            get { return m_rubberBandingIsActive; }
            set { m_rubberBandingIsActive = value; }
        }

        public RubberBandingTarget RubberBandingSlowDownTarget
        {
            get { return m_rubberBandingDataSlowDown.target; }
            set { m_rubberBandingDataSlowDown.target = value; }
        }

        public RubberBandingTarget RubberBandingSpeedUpTarget
        {
            get { return m_rubberBandingDataSpeedUp.target; }
            set { m_rubberBandingDataSpeedUp.target = value; }
        }

        public RubberBandingData RubberBandingSlowDownData
        {
            get { return m_rubberBandingDataSlowDown; }
            set { m_rubberBandingDataSlowDown = value; }
        }

        public RubberBandingData RubberBandingSpeedUpData
        {
            get { return m_rubberBandingDataSpeedUp; }
            set { m_rubberBandingDataSpeedUp = value; }
        }

        public float CollisionAvoidanceScaler
        {
            get { return m_collisionAvoidanceScaler; }
            set { m_collisionAvoidanceScaler = value; }
        }

        public override void Initialise(GDVehicleAIComponent AIComponent, GDVehicleObject vehicle)
        {
            base.Initialise(AIComponent, vehicle);

            m_aiManager = AIManager.Instance();
            m_cameraManager = CameraManager.Instance();
            m_levelLoadingContext = LevelLoadingContext.Instance();
            m_levelFlowSystem = LevelFlowSystem.Instance();
            m_trackSpaceSystem = TrackSpaceSystem.Instance();

            // Rubber banding starts on only in Race mode. The public setter can change it
            // afterwards.
            m_rubberBandingIsActive = m_levelLoadingContext.GameMode == Gameplay.EGameMode.Race;

            // Slow-down defaults: once the AI leads the most advanced human by more than 25,
            // throttle drops by 0.1, rising to 0.2 at a lead of 40% of the track length.
            m_rubberBandingDataSlowDown.minValue = 0.1f;
            m_rubberBandingDataSlowDown.maxValue = 0.2f;
            m_rubberBandingDataSlowDown.minDistance = 25.0f;
            m_rubberBandingDataSlowDown.maxDistance = vehicle.GetGameplayComponent<GDProgressComponent>().TrackLength * 0.4f;
            m_rubberBandingDataSlowDown.target = RubberBandingTarget.LeadPlayer;

            // Speed-up defaults: once the AI trails the least advanced human by more than 25,
            // throttle rises by 0.25, up to 0.5 at a deficit of 30% of the track length. Both
            // distances here are negative.
            m_rubberBandingDataSpeedUp.minValue = 0.25f;
            m_rubberBandingDataSpeedUp.maxValue = 0.5f;
            m_rubberBandingDataSpeedUp.minDistance = -25.0f;
            m_rubberBandingDataSpeedUp.maxDistance = vehicle.GetGameplayComponent<GDProgressComponent>().TrackLength * -0.3f;
            m_rubberBandingDataSpeedUp.target = RubberBandingTarget.LastPlayer;

            m_availablePickups = new List<GDContraptionStateMachineObject>(m_aiManager.Nerfs.Count);

            // Each AI gets its own random throttle cap between 0.8 and 1.0.
            m_maxThrottleClamp = Random.Range(0.8f, 1.0f);

            m_reverseTimer = 0.0f;

            // Restricts the obstacle raycast in CheckForCollisions to this layer.
            m_splineObstaclesLayerMask = LayerMask.GetMask("SplineObstacles");

            // Seeds a random reaction delay for each weapon slot.
            for (int i = 0, count = WeaponCurrentReactionTimes.Length; i < count; i++)
            {
                WeaponCurrentReactionTimes[i] = Random.Range(c_minNerfReactionTime, c_maxNerfReactionTime);
            }
        }

        public override void Update()
        {
            base.Update();

            // A destroyed or uncontrollable vehicle resets the stuck timer and skips driving,
            // de-snagging, pickups, avoidance, weapons and rubber banding this frame.
            if (Vehicle.IsDestroyed || !Vehicle.IsControllable)
            {
                ResetCheckIfStuckTimer();
                return;
            }

            if (!m_onNavMesh)
            {
                DriveOnSpline();
            }
            else
            {
                DriveOnNavMesh();
            }

            // Arms a 0.5 second brake. DeSnag runs after the driving pass, so its zero steering
            // and throttle replace the driving outputs, although CheckForPickups and
            // CheckForCollisions run later in the frame and can still overwrite them.
            if (CheckIfStuck())
            {
                m_reverseTimer = c_reverseTime;
            }
            DeSnag();

            if (!m_isInNoSwitchZoneCached)
            {
                CheckForPickups();
            }

            CheckForCollisions();

            HandleNerfs();

            ApplyRubberBanding();

            // The avoidance offset decays by 70% of its value per second. At 60 fps a value of 1.0
            // loses about 0.0117 per frame, and it snaps to zero once inside ±0.05.
            if (CollisionAvoidanceScaler > c_scalerThresholdForScaling || CollisionAvoidanceScaler < -c_scalerThresholdForScaling)
            {
                CollisionAvoidanceScaler -= CollisionAvoidanceScaler * c_scalerReductionFactor * Time.deltaTime;
            }
            else
            {
                CollisionAvoidanceScaler = 0.0f;
            }
            
        }

        /// <summary>
        /// Enters nav mesh mode, aiming at the intersection of the current spline whose entry lies
        /// nearest the vehicle. If there are no intersections the point stays null, and
        /// DriveOnNavMesh falls back to spline mode.
        /// </summary>
        public void SwitchToNavMesh()
        {
            m_onNavMesh = true;

            float shortestDistSqr = float.MaxValue;
            m_currentNavMeshIntersectionPoint = null;
            Vector3 pos = Vehicle.transform.position;

            List<NavMeshSplineIntersections> intersections = m_aiManager.NavMeshIntersectionsForSpline(m_currentSpline);
            int count = intersections.Count;
            for (int i = 0; i < count; ++i)
            {
                NavMeshSplineIntersections intersection = intersections[i];
                float distSqr = (intersection.Entry - pos).sqrMagnitude;
                if (distSqr < shortestDistSqr)
                {
                    shortestDistSqr = distSqr;
                    m_currentNavMeshIntersectionPoint = intersection;
                }
            }
        }

        /// <summary>
        /// Runs only on full-update frames. While another AI shares this spline within 10 units,
        /// the time since the last full update accumulates. After more than 1 second, the vehicle
        /// jumps to the first other spline whose point at the same progress lies within 20 units.
        /// When no spline qualifies, the timer keeps running and the search repeats on the next
        /// full update.
        /// </summary>
        private void CheckForOvertaking()
        {
            if (!m_aiManager.ShouldDoFullUpdateThisFrame(this))
            {
                return;
            }

            if (m_aiManager.IsAIOnSplineInRange(m_currentSpline, this, c_overtakeWhenWithinDistance))
            {
                List<AISplineComponent> splines = m_trackSpaceSystem.AISplines;
                Vector3 pos = m_vehicle.CachedPosition;
                float progress = m_vehicle.Progress.Progress;

                m_overtakeTime += m_aiManager.TimeSinceLastFullUpdate();

                if (m_overtakeTime > c_overtakeActivationTime)
                {
                    for (int i = 0, count = splines.Count; i < count; i++)
                    {
                        AISplineComponent spline = splines[i];
                        if (spline == m_currentSpline)
                        {
                            continue;
                        }
                        float distForward = spline.Mapping.GetSplineDistance(progress);
                        Vector3 positionOnSpline = spline.GetPosition(distForward);
                        Vector3 delta = positionOnSpline - pos;
                        if (delta.sqrMagnitude < c_overtakeMaxSplineJumpSqr)
                        {
                            CurrentSpline = spline;
                            m_overtakeTime = 0.0f;
                            break;
                        }
                    }
                }
            }
            else
            {
                m_overtakeTime = 0.0f;
            }
        }

        /// <summary>
        /// Applies only in elimination mode and never to the vehicle in racing position 0. It
        /// scores the point 50 units ahead on the current spline, which was positioned earlier in
        /// this frame's DriveOnSpline.
        /// </summary>
        private void CheckForEliminationScreenBoundary()
        {
            if (m_aiManager.GameMode != EGameMode.Elimination)
            {
                return;
            }
            GDProgressComponent progress = Vehicle.GetGameplayComponent<GDProgressComponent>();
            if (progress.RacingPosition == 0)
            {
                return;
            }

            Vector3 pos = m_currentSpline.FastSpline.GetPosition(m_currentSplinePosition + c_lookAheadDistance);
            float distOutsideFrustum = GetEliminationShortestDistanceToFrustum(pos);
            float myProgress = m_vehicle.Progress.Progress;

            if (distOutsideFrustum < c_distanceOutsideFrustumSwitchSpline)
            {
                float largestDistOutsideFrustum = float.MinValue;
                AISplineComponent newSpline = null;
                List<AISplineComponent> splines = m_trackSpaceSystem.AISplines;
                for (int i = 0, count = splines.Count; i < count; i++)
                {
                    AISplineComponent spline = splines[i];
                    if (spline == m_currentSpline)
                    {
                        continue;
                    }
                    float distForward = spline.Mapping.GetSplineDistance(myProgress);
                    Vector3 positionOnSplineAhead = spline.FastSpline.GetPosition(distForward + c_lookAheadDistance);
                    float newDist = GetEliminationShortestDistanceToFrustum(positionOnSplineAhead);
                    // Keeps the highest-scoring spline, with later splines winning ties. With no
                    // other splines the best score stays at float.MinValue, so no switch happens.
                    if (newDist >= largestDistOutsideFrustum)
                    {
                        largestDistOutsideFrustum = newDist;
                        newSpline = spline;
                    }
                }
                if (largestDistOutsideFrustum >= 0)
                {
                    CurrentSpline = newSpline;
                }
            }
        }

        /// <summary>
        /// Follows the current spline by steering at a point ahead of the vehicle's mapped
        /// position. The look-ahead grows with speed, and the target is shifted sideways by the
        /// collision avoidance offset.
        /// </summary>
        private void DriveOnSpline()
        {
            VehicleHandlingAsset.aiConfigurationClass aiConfig = Vehicle.VehicleSetup.Handling.aiConfig;
            float progress = m_vehicle.Progress.Progress;

            if (m_currentSpline == null)
            {
                // Only on this path is the spline position set by SwitchToNearestSpline rather
                // than by the mapping below. If there are no splines, nothing is driven this
                // frame.
                SwitchToNearestSpline();

                if (m_currentSpline == null)
                {
                    return;
                }
            }
            else
            {
                m_currentSplinePosition = m_currentSpline.Mapping.GetSplineDistance(progress);
            }

            Vector3 positionOnSpline = m_currentSpline.GetPosition(m_currentSplinePosition);
            
            UpdateSplineZones(positionOnSpline);

            // Overtaking and screen-boundary switches are suppressed in no-switch zones. The stall
            // fallback below still applies there.
            if (!m_isInNoSwitchZoneCached)
            {
                CheckForOvertaking();
                CheckForEliminationScreenBoundary();
            }

            // Basic spline navigation.
            if (CheckIfSplineProgressIsLow())
            {
                // Vehicle has not made forward progress for N seconds, so switch to the nearest spline.
                SwitchToNearestSpline();
            }

            float currentSpeed = m_vehicle.GetRigidBody().velocity.magnitude;
            // Blends the look-ahead linearly by speed, with no clamp. With lookaheadMaxSpeed 40,
            // minLookahead 10 and maxLookahead 30, a speed of 20 gives 20, and a speed of 60 gives
            // 40, which is past maxLookahead.
            float lerpTime = currentSpeed / (float)aiConfig.lookaheadMaxSpeed;
            float lookaheadBlend = lerpTime * ((float)aiConfig.maxLookahead - (float)aiConfig.minLookahead) + (float)aiConfig.minLookahead;

            m_currentSteeringTarget = m_currentSpline.GetPosition(m_currentSplinePosition + lookaheadBlend);

            Vector3 dir = (m_currentSteeringTarget - positionOnSpline).normalized;
            // Rotating the path direction 90° about Y gives its horizontal right-hand
            // perpendicular, so a positive avoidance offset moves the target to the right of the
            // spline.
            Vector3 deviation = Quaternion.Euler(0, 90, 0) * dir;

            // DriveToLocation receives the target in the rigidbody's local space.
            DriveToLocation( m_vehicle.GetRigidBody().transform.InverseTransformPoint(m_currentSteeringTarget + deviation * m_collisionAvoidanceScaler), null);
        }

        /// <summary>
        /// In full-throttle zones the factor is forced to 1. Otherwise it starts at 1 and is
        /// lowered for a lead over the slow-down target and raised for a deficit to the speed-up
        /// target, and both can apply in one frame. When rubber banding is inactive, the last
        /// written factor is left in the config.
        /// </summary>
        private void ApplyRubberBanding()
        {
            if (m_rubberBandingIsActive)
            {
                if (m_isInFullThrottleZoneCached)
                {
                    m_vehicle.VehiclePhysics.VehicleSimulator.getVehicleConfig().m_rubberBandingFactor = 1.0f;
                }
                else
                {
                    float progress = m_vehicle.GetGameplayComponent<GDProgressComponent>().Progress;

                    float targetProgressForSlowingDown = GetTargetProgress(m_rubberBandingDataSlowDown.target);
                    float targetProgressForSpeedingUp = GetTargetProgress(m_rubberBandingDataSpeedUp.target);

                    float distanceFromSlowDownTarget = progress - targetProgressForSlowingDown;
                    float distanceFromSpeedUpTarget = progress - targetProgressForSpeedingUp;

                    float throttle = 1.0f;
                    if (distanceFromSlowDownTarget > m_rubberBandingDataSlowDown.minDistance)
                    {
                        // Example on a 1000-unit track, where maxDistance is 400: a lead of 125
                        // gives t = 100/375 ≈ 0.267, so throttle drops by 0.1 × 0.267 + 0.1 ≈
                        // 0.127, to about 0.873. Only the upper bound of t needs clamping, because
                        // the condition above keeps t positive.
                        float t = (distanceFromSlowDownTarget - m_rubberBandingDataSlowDown.minDistance) / (m_rubberBandingDataSlowDown.maxDistance - m_rubberBandingDataSlowDown.minDistance);
                        throttle -= (m_rubberBandingDataSlowDown.maxValue - m_rubberBandingDataSlowDown.minValue) * (t > 1.0f ? 1.0f : t) + m_rubberBandingDataSlowDown.minValue;
                    }
                    if (distanceFromSpeedUpTarget < m_rubberBandingDataSpeedUp.minDistance)
                    {
                        // Example on a 1000-unit track, where maxDistance is -300: trailing by 100
                        // gives t = -75/-275 ≈ 0.273, so throttle rises by 0.25 × 0.273 + 0.25 ≈
                        // 0.318, to about 1.318.
                        float t = (distanceFromSpeedUpTarget - m_rubberBandingDataSpeedUp.minDistance) / (m_rubberBandingDataSpeedUp.maxDistance - m_rubberBandingDataSpeedUp.minDistance);
                        throttle += (m_rubberBandingDataSpeedUp.maxValue - m_rubberBandingDataSpeedUp.minValue) * (t > 1.0f ? 1.0f : t) + m_rubberBandingDataSpeedUp.minValue;
                    }
                    m_vehicle.VehiclePhysics.VehicleSimulator.getVehicleConfig().m_rubberBandingFactor = throttle;
                }
            }
        }

        /// <summary>
        /// Returns the highest or the lowest progress among valid non-NPC vehicles, depending on
        /// the target. It returns 0 when none exists.
        /// </summary>
        private float GetTargetProgress(RubberBandingTarget target)
        {
            float targetProgress = 0.0f;
            bool foundPlayer = false;
            for (int i = 0, count = m_vehicleSystem.GetVehicleCount(); i < count; i++)
            {
                GDVehicleObject vehicle = m_vehicleSystem.GetVehicle(i);
                switch (target)
                {
                    case RubberBandingTarget.LeadPlayer:
                        if (vehicle.IsValid && !vehicle.Entrant.Persona.IsNPC)
                        {
                            float progress = vehicle.Progress.Progress;
                            if (!foundPlayer || progress > targetProgress)
                            {
                                foundPlayer = true;
                                targetProgress = progress;
                            }
                        }
                        break;
                    case RubberBandingTarget.LastPlayer:
                        if (vehicle.IsValid && !vehicle.Entrant.Persona.IsNPC)
                        {
                            float progress = vehicle.Progress.Progress;
                            if (!foundPlayer || progress < targetProgress)
                            {
                                foundPlayer = true;
                                targetProgress = progress;
                            }
                        }
                        break;
                }
            }
            return targetProgress;
        }

        /// <summary>
        /// Sampling the nav mesh within 5 units of the vehicle failing drives the spline this frame
        /// but stays in nav mesh mode. A missing intersection leaves nav mesh mode. Arriving within
        /// 8 units of the exit also leaves nav mesh mode, without steering this frame.
        /// </summary>
        private void DriveOnNavMesh()
        {
            NavMeshHit navMeshHit;
            if (!NavMesh.SamplePosition(m_vehicle.GetRigidBody().transform.position, out navMeshHit, 5.0f, NavMesh.AllAreas))
            {
                DriveOnSpline();
                return;
            }
            
            if (m_currentNavMeshIntersectionPoint == null)
            {
                m_onNavMesh = false;
                DriveOnSpline();
                return;
            }

            NavMeshPath path = new NavMeshPath();
            bool pathFound = NavMesh.CalculatePath(navMeshHit.position, m_currentNavMeshIntersectionPoint.Exit, NavMesh.AllAreas, path);

            if ((m_vehicle.GetRigidBody().transform.position - m_currentNavMeshIntersectionPoint.Exit).sqrMagnitude < Mathf.Pow(c_navMeshEndRadius, 2.0f))
            {
                m_onNavMesh = false;
                return;
            }
            
            if (!pathFound || path.corners.Length < 2)
            {
                DriveOnSpline();
                return;
            }

            // corners[0] is the sampled start, so corners[1] is the next point to steer at.
            DriveToLocation(m_vehicle.GetRigidBody().transform.InverseTransformPoint(path.corners[1]), null);
        }

        private void DeSnag()
        {
            if (m_reverseTimer > 0.0f)
            {
                m_reverseTimer -= Time.deltaTime;
                Steering = 0.0f;
                Throttle = 0.0f;
                Brake = 1.0f;
            }
        }

        /// <summary>
        /// Checks obstacles within a look-ahead range that shrinks to 20 for the elimination leader
        /// and to 35 for second place. Each nearby obstacle's collider is moved ahead along its
        /// average velocity, scaled by half its distance, before the raycast and is restored
        /// afterwards. A hit forces a crawl throttle, light brake and full steering lock.
        /// </summary>
        private void CheckForCollisions()
        {
            AIObstacle[] obstacles = m_aiManager.SplineObstacles;
            Vector3 pos = m_vehicle.CachedPosition; 
            float rayLength = c_lookAheadDistance;

            if (m_aiManager.GameMode == EGameMode.Elimination)
            {
                int racingPos = Vehicle.Progress.RacingPosition;
                if (racingPos == 0)
                {
                    rayLength = c_shortLookAheadDistance;
                }
                else if (racingPos == 1)
                {
                    rayLength = 35.0f;
                }
            }

            float rayLengthSqr = rayLength * rayLength;
            for (int i = 0, count = obstacles.Length; i < count; i++)
            {
                AIObstacle obstacle = obstacles[i];
                float potentialCollisionDistanceSqr = (obstacle.Transform.position - pos).sqrMagnitude;
                if (potentialCollisionDistanceSqr < rayLengthSqr)
                {
                    float predictionScale = Mathf.Sqrt(potentialCollisionDistanceSqr) * c_predictionScalar;
                    Collider collider = obstacle.Collider;
                    Vector3 previousPosition = collider.transform.position;
                    collider.transform.position = collider.transform.position + obstacle.AverageVelocity * predictionScale;

                    // The ray always uses the full 50-unit length on the obstacle layer. Any
                    // collider on that layer can produce a hit, not only the obstacle that was
                    // just moved.
                    int hitCount = Physics.RaycastNonAlloc(pos, m_vehicle.transform.forward, raycastHits, c_lookAheadDistance, m_splineObstaclesLayerMask);
                    if (hitCount > 0)
                    {
                        Vector3 normalizedForward = Vector3.zero;
                        if (obstacle.AverageVelocity != Vector3.zero)
                        {
                            normalizedForward = m_vehicle.transform.InverseTransformDirection(obstacle.AverageVelocity).normalized;
                        }
                        else
                        {
                            normalizedForward = m_vehicle.transform.InverseTransformDirection((raycastHits[0].collider.transform.position - pos).normalized);
                        }

                        // The side is taken from the obstacle's velocity in vehicle space, or from
                        // the direction to the first hit when the obstacle is still. A positive x,
                        // for example motion to the vehicle's right, gives Steering 1.
                        float avoidanceAngle = Mathf.Atan2(normalizedForward.x, normalizedForward.z);

                        Throttle = c_scalerThresholdForScaling;
                        Brake = 0.2f;

                        if (avoidanceAngle > 0.0f)
                        {
                            Steering = 1.0f;
                        }
                        else
                        {
                            Steering = -1.0f;
                        }
                    }
                    collider.transform.position = previousPosition;
                }
            }
        }

        /// <summary>
        /// Seeks pickups only when the AI has abilities, when it leads in elimination mode, and
        /// when no weapon can activate or is active. The chosen pickup replaces the spline steering
        /// target set earlier this frame.
        /// </summary>
        private void CheckForPickups()
        {
            if (!m_levelLoadingContext.HasAiAbilites)
            {
                return;
            }

            EGameMode gameMode = m_aiManager.GameMode;
            if (gameMode == EGameMode.Elimination && Vehicle.Progress.RacingPosition != 0) // Only the leading AI is interested in pickups
            {
                return;
            }

            // Do not look for pickups if the AI has active weapons or are about to pick one up.
            for (int i = 0, count = m_vehicle.Weapons.Length; i < count; i++)
            {
                GDWeaponComponent Weapon = m_vehicle.Weapons[i];
                if (Weapon.Activatability == GDWeaponComponent.EActivatability.CanActivate || Weapon.IsActive)
                {
                    return;
                }
            }

            m_availablePickups.Clear();
            for (int i = 0; i < m_aiManager.Nerfs.Count; i++)
            {
                if (m_aiManager.Nerfs[i].CurrentStateHash == AIDefines.s_pickupAvailableStateHashed)
                {
                    m_availablePickups.Add(m_aiManager.Nerfs[i]);
                }
            }

            if (m_availablePickups.Count == 0)
            {
                return;
            }

            float smallestSteeringDeviation = float.MaxValue;
            GDContraptionObject bestPickup = null;

            for (int i = 0, count = m_availablePickups.Count; i < count; i++)
            {
                GDContraptionStateMachineObject pickup = m_availablePickups[i];
                if ((m_vehicle.transform.position - pickup.transform.position).sqrMagnitude >= Mathf.Pow(c_pickupLookAhead, 2.0f))
                    continue;

                Vector3 normalizedTargetRadialDirection = m_vehicle.transform.InverseTransformPoint(pickup.transform.position).normalized;
                // Angles are fractions of π in the range -1..1, negated. For a pickup 30° to the
                // right, atan2 gives 0.524, which becomes -0.167. With the current target straight
                // ahead at 0, the deviation is 0.167, within the 0.25 (45°) limit.
                float targetAngle = -(Mathf.Atan2(normalizedTargetRadialDirection.x, normalizedTargetRadialDirection.z) / Mathf.PI);

                Vector3 normalizedCurrentRadialDirection = m_vehicle.transform.InverseTransformPoint(m_currentSteeringTarget).normalized;
                float currentAngle = -(Mathf.Atan2(normalizedCurrentRadialDirection.x, normalizedCurrentRadialDirection.z) / Mathf.PI);

                float steeringDeviation = currentAngle - targetAngle;

                // The comparison uses the signed deviation, so among qualifying pickups the one
                // with the lowest signed value is chosen.
                if (Mathf.Abs(steeringDeviation) < c_maxDeviationForPickup && steeringDeviation < smallestSteeringDeviation)
                {
                    smallestSteeringDeviation = steeringDeviation;
                    bestPickup = pickup;
                }
            }

            if (bestPickup != null)
            {
                bool shouldIgnorePickup = false;
                if (gameMode == EGameMode.Elimination)
                {
                    // In elimination mode, pickups scoring under 20 from the camera frustum are
                    // skipped. A missing camera logic yields 0, so every pickup is skipped then.
                    if (GetEliminationShortestDistanceToFrustum(bestPickup.transform.position) < c_avoidPickupsInFrustmByLessThan)
                    {
                        shouldIgnorePickup = true;
                    }
                }

                if (!shouldIgnorePickup)
                {
                    m_currentSteeringTarget = bestPickup.CachedPosition;
                    DriveToLocation(m_vehicle.GetRigidBody().transform.InverseTransformPoint(m_currentSteeringTarget), null);
                }
            }
        }

        /// <summary>
        /// Recomputes each weapon slot's fire flag every frame. While a usable weapon's AI
        /// conditions hold, its timer grows until it reaches the slot's random delay, and then the
        /// flag stays set each frame. Otherwise the timer decays towards 0 and a new delay is
        /// drawn. With a 0.45 s delay and 0.1 s frames, the weapon fires on the sixth frame, once
        /// the timer holds 0.5. The slot arrays are indexed by the weapon type number.
        /// </summary>
        private void HandleNerfs()
        {
            if (!m_levelLoadingContext.HasAiAbilites)
            {
                return;
            }

            for (int i = 0, count = m_vehicle.Weapons.Length; i < count; i++)
            {
                GDWeaponComponent Weapon = m_vehicle.Weapons[i];
                WeaponsToFire[(int)Weapon.WeaponType] = false;
                if (Weapon.Activatability == GDWeaponComponent.EActivatability.CanActivate || Weapon.IsActive)
                {
                    GDContext Context = Weapon.GetWeaponContext();
                    bool ShouldActivateWeapons = Weapon.WeaponAsset.AIActiviationConditions.AreFulfilled(ref Context);
                    if (ShouldActivateWeapons)
                    {
                        if (WeaponReactionTimers[(int)Weapon.WeaponType] >= WeaponCurrentReactionTimes[(int)Weapon.WeaponType])
                        {
                            WeaponsToFire[(int)Weapon.WeaponType] = true;
                        }
                        else
                        {
                            WeaponReactionTimers[(int)Weapon.WeaponType] += GameTime.DeltaTime;
                        }
                    }
                    else
                    {
                        WeaponReactionTimers[(int)Weapon.WeaponType] = Mathf.Max(0, WeaponReactionTimers[(int)Weapon.WeaponType] - GameTime.DeltaTime);
                        WeaponCurrentReactionTimes[(int)Weapon.WeaponType] = Random.Range(c_minNerfReactionTime, c_maxNerfReactionTime);
                    }
                }
                else
                {
                    WeaponReactionTimers[(int)Weapon.WeaponType] = Mathf.Max(0, WeaponReactionTimers[(int)Weapon.WeaponType] - GameTime.DeltaTime);
                    WeaponCurrentReactionTimes[(int)Weapon.WeaponType] = Random.Range(c_minNerfReactionTime, c_maxNerfReactionTime);
                }
            }
        }

        /// <summary>
        /// Returns the game camera's frustum distance for the point in an elimination level flow.
        /// It returns 0 when the flow is not elimination or the camera director or its logic is
        /// missing.
        /// </summary>
        private float GetEliminationShortestDistanceToFrustum(Vector3 position)
        {
            float distOutsideFrustum = 0.0f;
            LevelFlow levelFlow = m_levelFlowSystem.LevelFlow;
            if (levelFlow is LevelFlowElimination)
            {
                CameraDirector cameraDirector = m_cameraManager.GetCameraDirector(CameraID.GameCamera0);
                if (cameraDirector != null && cameraDirector.CurrentLogic != null)
                {
                    distOutsideFrustum = cameraDirector.GetShortestDistanceToFrustum(position);
                }
            }
            return distOutsideFrustum;
        }

        /// <summary>
        /// On full-update frames, reads both zone flags from the current spline's vertex nearest
        /// the spline position. Both flags are cleared when no vertex index is found.
        /// </summary>
        private void UpdateSplineZones(Vector3 posOnSpline)
        {
            if (m_aiManager.ShouldDoFullUpdateThisFrame(this))
            {
                int closestSegmentIndex = m_currentSpline.HighPrecisionSpline.GetClosestVertexIndex(m_currentSplinePosition);
                if (closestSegmentIndex >= 0)
                {
                    m_isInNoSwitchZoneCached = m_currentSpline.GetIsNoSwitchZone(closestSegmentIndex);
                    m_isInFullThrottleZoneCached = m_currentSpline.GetIsFullThrottleZone(closestSegmentIndex);
                }
                else
                {
                    m_isInNoSwitchZoneCached = false;
                    m_isInFullThrottleZoneCached = false;
                }
            }
        }
        
        /// <summary>
        /// Compares each spline's point at the vehicle's current progress and keeps the nearest by
        /// squared distance, together with its position. An empty list leaves the spline unchanged.
        /// </summary>
        private void SwitchToNearestSpline()
        {
            float curDist = float.MaxValue;
            List<AISplineComponent> splines = m_trackSpaceSystem.AISplines;
            Vector3 pos = m_vehicle.CachedPosition;
            float progress = m_vehicle.Progress.Progress;
            for (int i = 0, count = splines.Count; i < count; ++i)
            {
                AISplineComponent spline = splines[i];
                float distForward = spline.Mapping.GetSplineDistance(progress);
                Vector3 positionOnSpline = spline.GetPosition(distForward);
                float distance = (pos - positionOnSpline).sqrMagnitude;

                if (distance < curDist)
                {
                    curDist = distance;
                    m_currentSpline = spline;
                    m_currentSplinePosition = distForward;
                }
            }
        }
        
        /// <summary>
        /// Returns true once each time progress has stayed within 50 units of the baseline for more
        /// than 2 seconds, and moves the baseline to the current progress either way. A steady
        /// stall therefore repeats the nearest-spline switch roughly every 2 seconds.
        /// </summary>
        private bool CheckIfSplineProgressIsLow()
        {
            m_timeSinceLastSignificantProgress += Time.deltaTime;
            float progress = m_vehicle.Progress.Progress;

            if (Mathf.Abs(progress - m_lastSignificantProgress) > c_stuckProgress)
            {
                m_lastSignificantProgress = progress;
                m_timeSinceLastSignificantProgress = 0.0f;
            }
            else if (m_timeSinceLastSignificantProgress > c_stuckProgressTime)
            {
                m_lastSignificantProgress = progress;
                m_timeSinceLastSignificantProgress = 0.0f;
                return true;
            }
            return false;
        }
    }
} // GameDesign
