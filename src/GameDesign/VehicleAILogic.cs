/*
 * Turns a target point and an optional path into throttle, steering and brake values for an
 * AI-driven vehicle. It also keeps per-weapon firing arrays and a stuck detector for subclasses to
 * use. Initialise must run first: it stores the vehicle, sizes the weapon arrays and caches the
 * vehicle system and level context that DriveToLocation, VehicleAvoidance and CheckIfStuck read.
 * DriveToLocation derives a steering angle, adds edge and vehicle avoidance in Battle games, and
 * adds corner braking when a path is given. Update and DisplayDebugInfoForAI are empty hooks for
 * subclasses.
 */
using Engine;
using UnityEngine;
using System.Collections.Generic;

namespace GameDesign
{
    public class VehicleAILogic
    {
        protected GDVehicleAIComponent m_AIComponent;
        protected GDVehicleObject m_vehicle;
        protected AIDifficulty m_AIDifficulty;
        protected float m_maxThrottleClamp = 1.0f;

        /// <summary>
        /// Divides the vehicle-avoidance result before it is subtracted from the steering angle, so
        /// a full ±1 avoidance moves the angle by only 0.1.
        /// </summary>
        private const float c_steeringMultipler = 10.0f;

        /// <summary>
        /// The vehicle counts as stuck once it has stayed within 5 units of its last recorded
        /// position for more than 1.5 seconds.
        /// </summary>
        private const float c_stuckTime = 1.5f;
        private const float c_stuckDistance = 5.0f;

        private const float c_cornerBrakingRangleSqr = 14400.0f;
        private const float c_cornerAngleMax = 65.0f;
        private const float c_cornerAngleMin = 20.0f;
        /// <summary>
        /// Bounds on squared speed, not speed, because DriveToLocation passes
        /// Vehicle.GetVelocity().sqrMagnitude.
        /// </summary>
        private const float c_cornerVelocityMax = 4000.0f;
        private const float c_cornerVelocityMin = 100.0f;

        /// <summary>
        /// Squared-distance budget (35 units squared) for walking along the path; DriveToLocation
        /// scales it by speed first.
        /// </summary>
        private const float c_maxPreditionDistance = 1225.0f;
        /// <summary>
        /// Squared, so VehicleAvoidance ignores any nearest vehicle more than 50 units away.
        /// </summary>
        private const float c_lookAheadDistanceForwardSqr = 2500.0f;
        private const float c_lookAheadDistanceSide = 20.0f;
        private const float c_predictionScalar = 0.5f;

        /// <summary>
        /// Squared ranges (30 units racing, 20 units battle) within which the predicted positions
        /// of two vehicles trigger avoidance.
        /// </summary>
        private const float c_racingAvoidanceRangeSqr = 900.0f;
        private const float c_battleAvoidanceRangeSqr = 400.0f;

        private const float c_edgeAvoidanceRangeSqr = 900.0f;
        /// <summary>
        /// Compared with the normalised steering angle, where ±1 is a half turn; below -0.8 the
        /// target lies more than 144 degrees off to one side.
        /// </summary>
        private const float c_edgeAvoidanceAngleThreshold = -0.8f;
        private const float c_navMeshSearchValue = 5.0f;

        private const float c_minSplineOffset = 2.0f;
        private const float c_maxSplineOffset = 8.0f;

        /// <summary>
        /// Anchor and timer for CheckIfStuck; the anchor only moves when the vehicle gets more than
        /// c_stuckDistance away from it.
        /// </summary>
        private Vector3 m_lastSignificantPosition;
        private float m_timeSinceLastSignificantPositionUpdate;

        public float m_cornerAngle;
        public float m_cornerAngleNormalised;
        public float m_dist;
        public float m_distNormalised;

        /// <summary>
        /// Each array has one slot per GDWeaponType value, allocated in Initialise; this class
        /// never reads or writes the slots.
        /// </summary>
        private bool[] m_weaponsToFire;
        private float[] m_weaponReactionTimers;
        private float[] m_weaponTargetReactionTimes;

        protected Gameplay.VehicleSystem m_vehicleSystem;
        protected LevelLoadingContext m_levelContext;

        #region Properties
        public float Throttle { get; set; }
        public float Steering { get; set; }
        public float Brake { get; set; }
        public float SteeringAngle { get; set; }
        public Vector3 TwinStickSteeringVector { get; set; }

        public GDVehicleObject Vehicle
        {
            get
            {
                return m_vehicle;
            }
        }

        public AIDifficulty AIDifficulty
        {
            get
            {
                return m_AIDifficulty;
            }
        }

        public bool[] WeaponsToFire
        {
            get
            {
                return m_weaponsToFire;
            }
            set { m_weaponsToFire = value; }
        }

        public float[] WeaponReactionTimers
        {
            get
            {
                return m_weaponReactionTimers;
            }
            set { m_weaponReactionTimers = value; }
        }

        public float[] WeaponCurrentReactionTimes
        {
            get
            {
                return m_weaponTargetReactionTimes;
            }
            set { m_weaponTargetReactionTimes = value; }
        }
        #endregion


        #region Public API
        /// <summary>
        /// Must run before any other call, since DriveToLocation, CheckIfStuck and VehicleAvoidance
        /// dereference the vehicle, vehicle system and level context stored here.
        /// </summary>
        public virtual void Initialise(GDVehicleAIComponent AIComponent, GDVehicleObject vehicle)
        {
            m_AIComponent = AIComponent;
            m_vehicle = vehicle;

            // Starts the stuck anchor at the current position, so stuck timing counts from
            // initialisation.
            m_lastSignificantPosition = m_vehicle.GetRigidBody().position;

            int numberOfWeapons = Engine.EnumUtils.Count<GDWeaponType>();

            m_weaponsToFire = new bool[numberOfWeapons];
            m_weaponReactionTimers = new float[numberOfWeapons];
            m_weaponTargetReactionTimes = new float[numberOfWeapons];

            // Difficulty is always Medium here; subclasses can replace it.
            m_AIDifficulty = new AIDifficulty(AIDifficulty.EAIDifficulty.Medium, vehicle);

            m_vehicleSystem = Gameplay.VehicleSystem.Instance();
            m_levelContext = LevelLoadingContext.Instance();
        }

        public virtual void Update()
        {
           
        }

        public void DisplayDebugInfo()
        {
            // Walks the whole ownership chain with null checks, so debug output only appears while
            // this vehicle's player camera is active.
            if (Vehicle != null && Vehicle.Entrant != null && Vehicle.Entrant.PlayerFlow != null && Vehicle.Entrant.PlayerFlow.PlayerCameraLogic != null && Vehicle.Entrant.PlayerFlow.PlayerCameraLogic.IsActive)
            {
                DisplayDebugInfoForAI();
            }
        }

        /// <summary>
        /// The angle is atan2(x, z) of the location divided by PI and negated, so it falls in [-1,
        /// 1] with 0 straight along +z; for (1, 0, 1), atan2 gives PI/4 and the angle is -0.25.
        /// Throttle and brake come from that angle; a path of two or more points can only raise
        /// Brake further.
        /// </summary>
        public virtual void DriveToLocation(Vector3 location, List<Vector3> path = null)
        {
            VehicleHandlingAsset.aiConfigurationClass aiConfig = Vehicle.VehicleSetup.Handling.aiConfig;

            //atan2 = radians
            float angleToSteerAt = -(Mathf.Atan2(location.x - 0, location.z - 0) / Mathf.PI);
            // Called in every archetype because in Racing it also sets the race logic's
            // CollisionAvoidanceScaler; its return value changes steering only in Battle.
            float vehicleAvoidance = VehicleAvoidance();

            // When a Battle target is far behind to one side, steering comes from EdgeAvoidance
            // instead: ±1, negated so the turn points away from the nearest navmesh edge.
            if (m_levelContext.GameArchetype == Gameplay.EGameArchetype.Battle && angleToSteerAt < c_edgeAvoidanceAngleThreshold)
            {
                angleToSteerAt = -EdgeAvoidance();
            }

            // Dead zone of about 7 degrees either side that snaps small angles to zero.
            angleToSteerAt = angleToSteerAt < 0.04f && angleToSteerAt > -0.04f ? 0.0f : angleToSteerAt;

            //SteeringAngle is just for debugging.
            SteeringAngle = angleToSteerAt;

            // Throttle falls as the angle grows; with throttleBackOffSpeed 2 and angle 0.25, 1 -
            // 0.5 = 0.5 before clamping to the config limits.
            Throttle = Mathf.Clamp(1.0f - Mathf.Abs(angleToSteerAt) * aiConfig.throttleBackOffSpeed, aiConfig.minThrottle, aiConfig.maxThrottle);

            if (m_levelContext.GameArchetype == Gameplay.EGameArchetype.Battle)
            {
                // Applied after Throttle is set, so avoidance changes steering but not throttle.
                angleToSteerAt -= (vehicleAvoidance / c_steeringMultipler);
            }

            // Brake below depends only on Throttle: at or above 0.8 it is zero, else (1 -
            // Throttle) × maxBrake × 0.8; Throttle 0.5 with maxBrake 1 gives 0.4.
            Steering = Mathf.Clamp(angleToSteerAt * aiConfig.steeringLinearity, -1.0f, 1.0f);

            // Battle logic that is not de-snagging gets no brake while reversing, so braking
            // cannot fight the reverse gear.
            if (this is VehicleAILogicBattle && !((this as VehicleAILogicBattle).LocomotionState is AILocomotionStateDeSnagging))
            {
                if (!Vehicle.VehiclePhysics.VehicleSimulatonContext.m_reverseEngaged)
                    Brake = (1.0f - (Throttle > 0.8f ? 1.0f : Throttle)) * aiConfig.maxBrake * 0.8f;
                else
                    Brake = 0.0f;
            }
            else
            {
                Brake = (1.0f - (Throttle > 0.8f ? 1.0f : Throttle)) * aiConfig.maxBrake * 0.8f;
            }
            

            

            if (path != null && path.Count >= 2)
            {
                // Passes squared speed and the bounds to AI.AIManager.MapRange with outputs 0.1 to
                // 1, shrinking the look-ahead at low speed.
                float velocityScale = AI.AIManager.MapRange(Vehicle.GetVelocity().sqrMagnitude, c_cornerVelocityMin, c_cornerVelocityMax, 0.1f, 1.0f);
                float NewMaxPreditionDistance = c_maxPreditionDistance * velocityScale;

                // Stays at path[0] if the budget outlasts every segment, which leaves the target
                // direction below as a zero vector.
                Vector3 ForwardSplineReading = path[0];

                //Prediction of what part of the spline the person is about to drive into
                for (int i = 0; i < path.Count - 1; ++i)
                {
                    // Subtracts squared segment lengths from the budget; with budget 1225 and
                    // squared lengths 400 then 2000, 825 remains and the point lands sqrt(825) ≈
                    // 28.7 units along the second segment.
                    Vector3 SplineSegment = path[i + 1] - path[i];
                    float SplineSegmentDistance = SplineSegment.sqrMagnitude;

                    if (SplineSegmentDistance < NewMaxPreditionDistance)
                    {
                        NewMaxPreditionDistance -= SplineSegmentDistance;
                    }
                    else
                    {
                        ForwardSplineReading = path[i] + (SplineSegment.normalized * Mathf.Sqrt(NewMaxPreditionDistance));
                        break;
                    }
                }

                //Now work out the angle between the vehicle forward and the spline.
                Vector3 forwardRelative = Vehicle.CachedForward;
                // Measured from path[0], not from the vehicle position.
                Vector3 TargetDirectionProjected = ForwardSplineReading - path[0];

                float angle = Vector3.Angle(forwardRelative, TargetDirectionProjected);

                // Maps the corner angle between 20 and 65 degrees onto 0 to 1, then scales it by
                // speed, so sharp turns at speed brake hardest.
                float MappedTheta = AI.AIManager.MapRange(angle, c_cornerAngleMin, c_cornerAngleMax, 0f, 1f);

                //Speed
                float speedMod = MappedTheta * velocityScale;

                if (this is VehicleAILogicBattle && !((this as VehicleAILogicBattle).LocomotionState is AILocomotionStateDeSnagging))
                {
                    if (!Vehicle.VehiclePhysics.VehicleSimulatonContext.m_reverseEngaged)
                        Brake = speedMod > Brake ? speedMod : Brake;
                    else
                        Brake = 0.0f;
                }
                else
                {
                    // Keeps the larger of the corner brake and the throttle-derived brake.
                    Brake = speedMod > Brake ? speedMod : Brake;
                }
            }
        }

        /// <summary>
        /// Clears only the timer; the anchor position stays, so the vehicle must still move 5 units
        /// from it.
        /// </summary>
        public void ResetCheckIfStuckTimer()
        {
            m_timeSinceLastSignificantPositionUpdate = 0.0f;
        }

        /// <summary>
        /// Adds Time.deltaTime each call, so it must be called once per frame for the 1.5 second
        /// threshold to mean seconds.
        /// </summary>
        public bool CheckIfStuck()
        {
            m_timeSinceLastSignificantPositionUpdate += Time.deltaTime;

            Vector3 pos = m_vehicle.GetRigidBody().position;

            // Moving more than 5 units (squared 25) re-anchors and restarts the timer; otherwise
            // the timer keeps growing until it passes c_stuckTime.
            if ((pos - m_lastSignificantPosition).sqrMagnitude > c_stuckDistance * c_stuckDistance)
            {
                m_lastSignificantPosition = pos;
                m_timeSinceLastSignificantPositionUpdate = 0.0f;
            }
            else
            {
                if (m_timeSinceLastSignificantPositionUpdate > c_stuckTime)
                {
                    return true;
                }
            }

            return false;
        }
        #endregion

        /// <summary>
        /// Returns -1 when the nearest navmesh edge is to the right of or dead ahead of the forward
        /// vector, and +1 when it is to the left.
        /// </summary>
        private float EdgeAvoidance()
        {
            NavMeshHit hit;
            // ~0 is an area mask that includes every navmesh area.
            NavMesh.FindClosestEdge(Vehicle.CachedPosition, out hit, ~0);
            Vector3 VectorToEdge = hit.position - Vehicle.CachedPosition;

            float edgeDir = AngleDirection(Vehicle.CachedForward, VectorToEdge.normalized, Vehicle.CachedUp);

            if (edgeDir >= 0.0f)
                edgeDir = -1;
            else
                edgeDir = 1;

            // Within 30 units of the edge, if no navmesh point lies within 5 units the vehicle
            // counts as off the mesh, and the direction flips.
            if (VectorToEdge.sqrMagnitude < c_edgeAvoidanceRangeSqr)
            {
                if (!NavMesh.SamplePosition(Vehicle.CachedPosition, out hit, c_navMeshSearchValue, ~0))
                {
                    edgeDir *= -1;
                }
            }

            return edgeDir;
        }

        /// <summary>
        /// Finds the closest vehicle not well behind, predicts both vehicles ahead along their
        /// average velocities, and returns a signed steer amount when the predicted positions come
        /// close; positive means the other vehicle is predicted to the left or absent, zero means
        /// no avoidance.
        /// </summary>
        private float VehicleAvoidance()
        {
            int vehicleCount = m_vehicleSystem.GetVehicleCount();

            float leastDist = float.MaxValue;
            GDVehicleObject vehicleToAvoid = null;

            for (int i = 0; i < vehicleCount; ++i)
            {
                GDVehicleObject vehicle = m_vehicleSystem.GetVehicle(i);
                // Skips null entries, vehicles without an obstacle component, this vehicle itself
                // and destroyed vehicles.
                if (vehicle && vehicle.VehicleObstacle)
                {
                    if (vehicle.UniqueID == m_vehicle.UniqueID || vehicle.IsDestroyed)
                        continue;

                    Vector3 dirToVehicle = (vehicle.CachedPosition - m_vehicle.CachedPosition).normalized;

                    float distSqr = (vehicle.transform.position - m_vehicle.CachedPosition).sqrMagnitude;

                    // A dot above -0.25 keeps vehicles within about 104 degrees of forward; those
                    // behind are ignored.
                    if (distSqr < leastDist && Vector3.Dot(dirToVehicle, Vehicle.CachedForward) > -0.25f)
                    {
                        leastDist = distSqr;
                        vehicleToAvoid = vehicle;
                    }
                }
            }

            if (vehicleToAvoid == null || leastDist > c_lookAheadDistanceForwardSqr)
                return 0.0f;

            // Prediction reaches half the current gap: a vehicle 40 units away gives a 20 unit
            // look-ahead.
            float lookAheadDistance = Mathf.Sqrt(leastDist) * c_predictionScalar;

            Vector3 aheadVehiclePos = vehicleToAvoid.CachedPosition + (vehicleToAvoid.VehicleObstacle.AverageVelocity.normalized * lookAheadDistance);
            Vector3 aheadSelfPos = m_vehicle.CachedPosition + (Vehicle.VehicleObstacle.AverageVelocity.normalized * lookAheadDistance);
        
            float DistSqr = (aheadVehiclePos - aheadSelfPos).sqrMagnitude;
            // Forward dot product of -1 (head on) maps to 1, and 1 (same heading) maps to 0.2 in
            // Battle or 0 otherwise.
            float DotResult = Vector3.Dot(m_vehicle.CachedForward, vehicleToAvoid.CachedForward);
            float MapLowVal = 1f;

            if (m_levelContext.GameArchetype == Gameplay.EGameArchetype.Battle)
            {
                MapLowVal = MapRange(DotResult, -1f, 1f, 1f, 0.2f);
            }
            else
            {
                MapLowVal = MapRange(DotResult, -1f, 1f, 1f, 0f);
            }

            //-1 = Left
            //1 = Right;
            //0 = No/Bad Results
            float outResult = AngleDirection(Vehicle.VehicleObstacle.AverageVelocity, aheadVehiclePos - aheadSelfPos, Vehicle.CachedUp);
            float AvoidanceRange = c_racingAvoidanceRangeSqr;

            if (m_levelContext.GameArchetype == Gameplay.EGameArchetype.Battle)
            {
                AvoidanceRange = c_battleAvoidanceRangeSqr;
            }

            float steerMod = 0f;
            if (DistSqr < AvoidanceRange)
            {
                // Closer predicted positions give larger values: 1 at the squared length of the
                // collision mesh, falling to 0 at the avoidance range.
                float basicResult = MapRange(DistSqr, Mathf.Pow(m_vehicle.VehicleModel.CollisionMesh.bounds.size.z, 2f), AvoidanceRange, 1, 0);
                steerMod = basicResult * MapLowVal;

                // Below, a low factor (only outside Battle, forward dot above 0.6) means the
                // vehicles share a heading; the squared-speed difference then scales avoidance,
                // clamped to 0.25 to 1.
                float speedMod = 1f;

                //Low value = Vehicles most likely going same direction
                if (MapLowVal < 0.2f)
                {
                    speedMod = Mathf.Clamp(Mathf.Abs(vehicleToAvoid.VehicleObstacle.AverageVelocity.sqrMagnitude - Vehicle.VehicleObstacle.AverageVelocity.sqrMagnitude), 0.25f, 1.0f);

                    if (m_levelContext.GameArchetype == Gameplay.EGameArchetype.Racing)
                    {
                        float distanceBetweenBoth = vehicleToAvoid.Progress.Progress - Vehicle.Progress.Progress;
                        // Racing vehicles within 10 progress units of each other ignore heading
                        // and speed factors and get full avoidance.
                        if (distanceBetweenBoth < 10f && distanceBetweenBoth > -10f)
                        {
                            steerMod = basicResult;
                            speedMod = 1.0f;
                        }
                    }
                }

                steerMod *= speedMod;

                if (m_levelContext.GameArchetype == Gameplay.EGameArchetype.Racing)
                {
                    VehicleAILogicRace logicRace = this as VehicleAILogicRace;
                    if (logicRace != null)
                    {
                        if (outResult >= 0f)
                        {
                            // Steer amounts from 0 to 0.5 map onto magnitudes 2 to 8, clamped
                            // beyond; 0.25 gives 5, negative when the other vehicle is to the
                            // right.
                            logicRace.CollisionAvoidanceScaler = MapRange(steerMod, 0f, 0.5f, -2.0f, -8.0f);
                        }
                        else
                        {
                            logicRace.CollisionAvoidanceScaler = MapRange(steerMod, 0f, 0.5f, 2.0f, 8.0f);
                        }
                    }
                }

                // Flips the sign when the other vehicle is predicted to the right or straight
                // ahead.
                if (outResult >= 0f)
                {
                    steerMod *= -1f;
                }
            }

            return steerMod;
        }
        
        /// <summary>
        /// Returns the sign of (fwd × vectorToTarget) · up: 1 for a target on the right in Unity's
        /// left-handed axes, -1 for the left, 0 when collinear.
        /// </summary>
        private float AngleDirection(Vector3 fwd, Vector3 vectorToTarget, Vector3 up)
        {
            Vector3 perp = Vector3.Cross(fwd, vectorToTarget);
            float dir = Vector3.Dot(perp, up);

            if (dir > 0f)
            {
                return 1f;
            }
            else if (dir < 0f)
            {
                return -1f;
            }
            return 0f;

        }

        virtual protected void DisplayDebugInfoForAI()
        {
            
        }

        /// <summary>
        /// Clamps input to [inMin, inMax] before interpolating, so the result never leaves the
        /// output range; reversed output bounds are allowed, as in MapRange(0.25, 0, 0.5, 2, 8) =
        /// 5.
        /// </summary>
        private float MapRange(float input, float inMin, float inMax, float outMin, float outMax)
        {
            return outMin + (Mathf.Clamp(input, inMin, inMax) - inMin) * (outMax - outMin) / (inMax - inMin);
        }

    }
}
