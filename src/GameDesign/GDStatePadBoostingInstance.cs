/*
 * Drives a vehicle along a ballistic path after it hits a boost pad. Activation or refresh
 * captures the pad's settings, the start time and position, the launch velocity and the gravity.
 * Each tick builds two keyframes on that path and hands them to the vehicle physics as an
 * animation. OnUpdate ends the state as Expired once the pad's duration has elapsed.
 * m_animationValid gates ticks and StopAnimation, so both do nothing unless InitialiseAnimation
 * succeeded.
 */
using UnityEngine;

using Engine;

namespace GameDesign
{
    public class GDStatePadBoostingInstance : GDStateTimedInstance
    {
        /// <summary>
        /// Look-ahead between the two keyframes sent each tick, in the same time units as Duration.
        /// </summary>
        private const float c_fixedDeltaTime = 0.5f;
        private const float c_fixedEndAnimationDuration = 0.05f;

        private bool m_animationValid = false;
        private float m_startTime = 0.0f;
        /// <summary>
        /// Reused on every tick; its replication data holds the two keyframes that
        /// ProcessAnimationTick fills.
        /// </summary>
        private AnimationParams m_animationParams = new AnimationParams();
        private Vector3 m_finalVelocity = Vector3.zero;
        private Vector3 m_initialialPosition = Vector3.zero;
        private Vector3 m_vehicleGravity = Vector3.zero;

        public GDStatePadBoostingInstance(GDState state, GDObject owner)
            : base(state, owner)
        {
            m_animationParams.m_replicationData = new VehicleReplicationData();
        }

        /// <summary>
        /// Fraction of the duration still remaining: 1 at the start, falling toward 0 at the end
        /// and below 0 after it, and 0 while inactive. Example: duration 2 with 0.5 elapsed gives
        /// (2 - 0.5) / 2 = 0.75.
        /// </summary>
        public override float DurationTween
        {
            get
            {
                float tween = 0.0f;

                if (m_isActive)
                {
                    GDStatePadBoosting stateAsset = m_state as GDStatePadBoosting;
                    if (stateAsset != null)
                    {
                        float totalDuration = stateAsset.Duration;
                        float timeLeft = totalDuration - ((float)Engine.GameTime.Time - m_startTime);

                        tween = timeLeft / totalDuration;
                    }
                }

                return tween;
            }
        }

        // ========= GDStateInstance =========
        protected override void OnActivate(ref GDContext context)
        {
            base.OnActivate(ref context);
            InitialiseAnimation(ref context);
        }

        protected override void OnDeactivate(GDRemoveStateMode removeMode, ref GDContext context)
        {
            base.OnDeactivate(removeMode, ref context);

            // End the state in a way that preserves the velocity at the end of the animation, but enables control when the animation has finished.
            bool playLastAnimationFrame = removeMode == GDRemoveStateMode.Expired;

            // Any removal mode other than Expired stops the animation without setting a velocity.
            StopAnimation(playLastAnimationFrame);
        }

        protected override void OnRefresh(ref GDContext context)
        {
            base.OnRefresh(ref context);
            // A refresh restarts the path from the vehicle's current position and the current
            // time, using the new pad's settings.
            InitialiseAnimation(ref context);
        }

        protected override void OnTick()
        {
            base.OnTick();

            if (m_animationValid)
            {
                GDVehicleObject vehicle = m_owner as GDVehicleObject;
                if (vehicle == null)
                {
                    // An owner that is not a vehicle only has its animation fields cleared; no
                    // velocity is set, because StopAnimation also needs a vehicle.
                    bool moveToEnd = true;
                    StopAnimation(moveToEnd);
                }
                else
                {
                    float totalDuration = 0.0f;

                    GDStatePadBoosting stateAsset = m_state as GDStatePadBoosting;
                    if (stateAsset != null)
                    {
                        totalDuration = stateAsset.Duration;
                    }

                    // Turns the remaining fraction back into elapsed time: with duration 2 and
                    // DurationTween 0.75 this gives 0.5.
                    float functionTime =  (1.0f - DurationTween) * totalDuration;
                    ProcessAnimationTick(vehicle, functionTime, c_fixedDeltaTime, totalDuration);
                }
            }
        }

        protected override void OnUpdate()
        {
            // Forcibly end the state as soon as the time-left has elapsed

            float totalDuration = 0.0f;

            GDStatePadBoosting stateAsset = m_state as GDStatePadBoosting;
            if (stateAsset != null)
            {
                totalDuration = stateAsset.Duration;
            }

            float timeLeft = totalDuration - ((float)Engine.GameTime.Time - m_startTime);

            if (timeLeft <= 0.0f)
            {
                // For LocalOnLocalObjects only the locally controlled owner removes the state, and
                // only with local affect modes; otherwise the removal uses all four modes.
                if (m_state.NetworkMode == GDNetworkReplication.LocalOnLocalObjects)
                {
                    if (m_owner.IsLocallyControlled)
                    {
                        GDContext goonaContext = m_owner.Context;
                        // The removal carries the aggressor that first applied the state.
                        goonaContext.CurrentAggressor = m_initialAggressor;
                        m_owner.DeactivateState(m_state, GDRemoveStateMode.Expired, GDRemoteAffectMode.LocalAffectsLocal | GDRemoteAffectMode.RemoteAffectsLocal, ref goonaContext);
                    }
                }
                else
                {
                    GDContext goonaContext = m_owner.Context;
                    goonaContext.CurrentAggressor = m_initialAggressor;
                    m_owner.DeactivateState(m_state, GDRemoveStateMode.Expired, GDRemoteAffectMode.LocalAffectsLocal | GDRemoteAffectMode.RemoteAffectsLocal | GDRemoteAffectMode.LocalAffectsRemote | GDRemoteAffectMode.RemoteAffectsRemote, ref goonaContext);
                }

                timeLeft = 0.0f;
            }
        }

        private void InitialiseAnimation(ref GDContext context)
        {
            m_animationValid = false;

            // Only a boost pad aggressor acting on a vehicle owner starts an animation; otherwise
            // m_animationValid stays false.
            GDBoostPad boostPad = context.CurrentAggressor as GDBoostPad;
            if (boostPad == null)
            {
                return;
            }

            GDVehicleObject vehicle = m_owner as GDVehicleObject;
            if (vehicle == null)
            {
                return;
            }

            GDVehiclePhysicsComponent vehiclePhysics = vehicle.VehiclePhysics;

            GDStatePadBoosting boostState = m_state as GDStatePadBoosting;
            if(boostState != null)
            {
                // Done before the start time is recorded, so DurationTween and OnUpdate measure
                // against the pad's duration.
                boostState.OverrideStateDuration(boostPad.Duration);
            }

            m_startTime = (float)Engine.GameTime.Time;
            m_initialialPosition = vehiclePhysics.Rigidbody.transform.position;
            // The pad's target speed along its forward axis, which is the path's velocity at time
            // 0.
            m_finalVelocity = boostPad.TargetSpeed * boostPad.CachedForward;

            if (boostPad.UseGravity)
            {
                // The simulator's extra gravity is negated and added on the y axis to
                // Physics.gravity, giving the path's constant acceleration; without UseGravity the
                // path is a straight line.
                float extraGravity = -vehiclePhysics.VehicleSimulator.getVehicleConfig().m_ExtraGravity;
                m_vehicleGravity = new Vector3(0.0f, extraGravity, 0.0f) + UnityEngine.Physics.gravity;
            }
            else
            {
                m_vehicleGravity = Vector3.zero;
            }

            m_animationParams.maxPositionError = boostPad.MaxPositionError;
            m_animationParams.velocityCorrectionStrength = boostPad.VelocityCorrectionStrength;
            m_animationParams.positionCorrectionStrength = boostPad.PositionCorrectionStrength;
            m_animationParams.maxOrientationError = boostPad.MaxOrientationError;
            m_animationParams.orientationCorrectionStrength = boostPad.OrientationCorrectionStrength;
            m_animationParams.angVelCorrectionStrength = boostPad.AngVelCorrectionStrength;
            m_animationParams.positionSmoothingLimit = -1; //N.B. This overriden here as this state is authorative

            VehicleReplicationData replicationData = m_animationParams.m_replicationData;

            // Two keyframes, matching the two that ProcessAnimationTick fills each tick; the pad's
            // rotation and zero angular velocity are their starting values.
            for (int i = 0; i < 2; i++)
            {
                replicationData.m_keyFrames[i].orientation = boostPad.CachedRotation;
                replicationData.m_keyFrames[i].velocity = m_finalVelocity;
                replicationData.m_keyFrames[i].angularVelocity = Vector3.zero;
            }

            m_animationValid = true;
        }

        private void StopAnimation(bool playLastFrame)
        {
            if (m_animationValid)
            {
                GDVehicleObject vehicle = m_owner as GDVehicleObject;
                if (vehicle != null)
                {
                    GDVehiclePhysicsComponent vehiclePhysics = vehicle.VehiclePhysics;

                    vehiclePhysics.StopAnimation();

                    if (playLastFrame)
                    {
                        float stateDuration = 0.0f;

                        GDStatePadBoosting stateAsset = m_state as GDStatePadBoosting;
                        if (stateAsset != null)
                        {
                            stateDuration = stateAsset.Duration;
                        }

                        GDContext context = vehicle.Context;
                        // Equals the velocity ProcessAnimationFrame gives at time Duration, so the
                        // vehicle keeps the speed it had at the end of the path.
                        Vector3 finalVelocity = m_finalVelocity + m_vehicleGravity * stateDuration;

                        vehicle.SetVelocity(finalVelocity, ref context);
                    }
                }


                // Reset only while an animation is valid, so a repeated call has no effect.
                m_startTime = 0.0f;
                m_vehicleGravity = Vector3.zero;
                m_initialialPosition = Vector3.zero;
                m_finalVelocity = Vector3.zero;
                m_animationValid = false;
            }
        }

        private void ProcessAnimationTick(GDVehicleObject vehicle, float functionTime, float deltaTime, float totalDuration)
        {
            GDVehiclePhysicsComponent vehiclePhysics = vehicle.VehiclePhysics;
            VehicleReplicationData replicationData = m_animationParams.m_replicationData;

            // Prevent the animation from overshooting the end of the trajectory, can cause a snap at the end of the track boost.
            float endAnimationTime = functionTime + deltaTime;
            // Example: duration 2, elapsed 1.8 and step 0.5 give 2.3, which is clamped to 2, so
            // the second keyframe lands on the end of the path.
            if (endAnimationTime > totalDuration)
            {
                endAnimationTime = totalDuration;
            }

            ProcessAnimationFrame(ref replicationData.m_keyFrames[0], functionTime);
            ProcessAnimationFrame(ref replicationData.m_keyFrames[1], endAnimationTime);

            // The keyframes are stamped m_startTime + t: the first at the current elapsed time and
            // the second up to one step later.
            vehiclePhysics.TriggerAnimation(m_animationParams);
        }

        private void ProcessAnimationFrame(ref VehicleNetworkKeyFrame keyFrame, float functionTime)
        {
            // Constant-acceleration motion: position = start + v t + 0.5 g t² and velocity = v + g
            // t. Example: v = (0, 0, 20), g = (0, -9.81, 0) and t = 1 give an offset of (0,
            // -4.905, 20) and a velocity of (0, -9.81, 20).
            Vector3 velocityTime = m_finalVelocity * functionTime;
            Vector3 accelerationTime = 0.5f * m_vehicleGravity * functionTime * functionTime;
            Vector3 worldPos = m_initialialPosition + velocityTime + accelerationTime;

            keyFrame.timeStamp = m_startTime + functionTime;
            keyFrame.velocity = m_finalVelocity + m_vehicleGravity * functionTime;
            keyFrame.position = worldPos;

            // The vehicle faces along its current velocity, with up perpendicular to it in the
            // vertical plane containing it; this replaces the pad rotation set in
            // InitialiseAnimation.
            Vector3 right = Vector3.Cross(keyFrame.velocity, Vector3.up);
            Vector3 up = Vector3.Cross(right, keyFrame.velocity);
            keyFrame.orientation = Quaternion.LookRotation(keyFrame.velocity, up);
        }
    }
}
