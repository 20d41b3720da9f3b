/*
 * Drives a vehicle along a track-boost animation while a timed state is active. On activation,
 * TriggerTrackBoost takes the boost from the context's aggressor and the vehicle from Self,
 * stretches the state duration to the clip length times the boost's multiplier, and copies the
 * boost's correction settings into one reused AnimationParams. Each OnUpdate samples the clip at
 * two close times, derives velocities and pushes two key frames through ForceAnimation.
 * OnDeactivate clears the boost, which halts OnUpdate, and stops the forced animation.
 */
using Engine;
using Engine.Audio;
using UnityEngine;


namespace GameDesign
{
    public class GDStateTrackBoostingInstance : GDStateTimedInstance
    {
        AnimationParams m_animationParams;
        /// <summary>
        /// Non-null only between a successful TriggerTrackBoost and deactivation; OnUpdate and
        /// TriggerTrackBoost both treat it as the "currently boosting" flag.
        /// </summary>
        GDTrackBoost m_trackBoost;
        GDVehicleObject m_affectedVehicle;

        Animator m_trackBoostAnimator;
        GameObject m_trackBoostAnimatorGameObject;


        public GDStateTrackBoostingInstance(GDState state, GDObject owner)
            :base(state, owner)
        {
            m_animationParams = new AnimationParams();
            m_animationParams.m_replicationData = new VehicleReplicationData();
        }

        protected override void OnActivate(ref GDContext context)
        {
            base.OnActivate(ref context);

            TriggerTrackBoost(ref context);
        }


        /// <summary>
        /// Left empty so that refreshing the state does not call TriggerTrackBoost again; a running
        /// boost keeps its clip and timing.
        /// </summary>
        protected override void OnRefresh(ref GDContext context)
        {
        }


        protected override void OnDeactivate(GDRemoveStateMode removeMode, ref GDContext context)
        {
            // Clearing this first makes later OnUpdate calls return early and lets a later
            // activation start a new boost.
            m_trackBoost = null;

            if (m_affectedVehicle != null && m_affectedVehicle.VehiclePhysics != null)
            {
                m_affectedVehicle.VehiclePhysics.StopAnimation();
            }


            base.OnDeactivate(removeMode, ref context);
        }



        protected override void OnUpdate()
        {
            base.OnUpdate();
            if (m_trackBoost == null)
            {
                return;
            }
            

            GameObject go = m_trackBoostAnimatorGameObject;
            // Assumes the boost animator is playing at least one clip on layer 0; an empty clip
            // info array would throw here.
            AnimatorClipInfo[] clipInfos = m_trackBoostAnimator.GetCurrentAnimatorClipInfo(0);
            AnimationClip clip = clipInfos[0].clip;

            float animationTimeBuffer = 0.05f;

            // For example, with DurationTween 0.75 and a 2 s clip, time0 is 0.5 s and time1 is
            // 0.55 s.
            float time0 = (1.0f - DurationTween) * clip.length;
            float time1 = time0 + animationTimeBuffer;

            // Scaled after time1 is taken: 0.05 s of clip time spans 0.05 times the multiplier in
            // game time, because TriggerTrackBoost made the state last clip length times the
            // multiplier.
            animationTimeBuffer *= m_trackBoost.DurationMulitplier;

            // Once time0 passes clip.length minus 0.05 (1.95 s for a 2 s clip), a second sample
            // would fall past the end, so the forced animation is released instead.
            if (time1 > clip.length)
            {
                //the animation has played for the last fraction. We can stop here
                m_affectedVehicle.VehiclePhysics.StopAnimation();
                return;
            }

            GDVehiclePhysicsComponent vehiclePhysics = m_affectedVehicle.VehiclePhysics;
            VehicleReplicationData rd = m_animationParams.m_replicationData;
            rd.FillFromRigidbody(vehiclePhysics.Rigidbody, 0.1f);

            clip.SampleAnimation(go, time0);
            Engine.GenericTransform physT0 = new GenericTransform(go.transform);

            clip.SampleAnimation(go, time1);
            Engine.GenericTransform physT1 = new GenericTransform(go.transform);

            // Both key frames get the same velocities; with a multiplier of 2, a 1 unit move
            // between samples gives 1 / 0.1 = 10 units per second.
            Vector3 linearVelocity = (physT1.Position - physT0.Position) / animationTimeBuffer;
            Vector3 angVel          = CalculateAngularVel(physT0.Rotation, physT1.Rotation, animationTimeBuffer);

            rd.m_keyFrames[0].position = physT0.Position + physT0.Up * 4;
            rd.m_keyFrames[0].orientation = physT0.Rotation;
            rd.m_keyFrames[0].velocity = linearVelocity;
            rd.m_keyFrames[0].angularVelocity = angVel;
            rd.m_keyFrames[0].timeStamp = (float)GameTime.Time;

            rd.m_keyFrames[1].position = physT1.Position + physT1.Up * 4;
            rd.m_keyFrames[1].orientation = physT1.Rotation;
            rd.m_keyFrames[1].velocity = linearVelocity;
            rd.m_keyFrames[1].angularVelocity = angVel;
            rd.m_keyFrames[1].timeStamp = (float)GameTime.Time + animationTimeBuffer;

            m_affectedVehicle.VehiclePhysics.ForceAnimation(m_animationParams);
        }


        /// <summary>
        /// Builds the rotation from start to end, splits it into axis and angle, and scales the
        /// axis by angle over duration to give an angular velocity vector.
        /// </summary>
        Vector3 CalculateAngularVel(Quaternion start, Quaternion end, float duration)
        {
            Quaternion q;
            Vector3 axis = Vector3.zero;
            float angle = 0.0f;

            QuaternionHelper.calculateOrientationBetweenQuaternions(start, end, out q);
            QuaternionHelper.convertQuaternionToAxisAndAngle(q, out axis, out angle);
            axis *= angle / duration;

            return axis;
        }
        


        private void TriggerTrackBoost(ref GDContext context)
        {
            if (m_trackBoost != null)
            {
                //already animating - do not restart
                return;
            }

            // If the aggressor is not a GDTrackBoost or Self is not a vehicle, the state stays
            // active without animating, since m_trackBoost stays null.
            GDTrackBoost trackBoost = context.CurrentAggressor as GDTrackBoost;
            if (trackBoost == null)
            {
                return;
            }

            GDVehicleObject vehicleObject = context.Self as GDVehicleObject;
            if (vehicleObject == null)
            {
                return;
            }


            m_trackBoost = trackBoost;
            m_trackBoostAnimator = m_trackBoost.GetAnimator();
            m_trackBoostAnimatorGameObject = m_trackBoostAnimator.gameObject;            
            m_affectedVehicle = vehicleObject;

            AnimatorClipInfo[] clipInfos      = m_trackBoostAnimator.GetCurrentAnimatorClipInfo(0);
            AnimationClip clip              = clipInfos[0].clip;

            //override duration
            GDStateTrackBoosting state = m_state as GDStateTrackBoosting;
            // The duration is set on m_state and then copied into this instance; a 2 s clip with
            // multiplier 1.5 gives 3 s. The cast requires m_state to be a GDStateTrackBoosting.
            state.OverrideStateDuration(clip.length * trackBoost.DurationMulitplier);
            RemainingDuration = state.Duration;
            
            //Setup anim params from TrackBoost design
            m_animationParams.maxPositionError              = trackBoost.MaxPositionError;
            m_animationParams.velocityCorrectionStrength    = trackBoost.VelocityCorrectionStrength;
            m_animationParams.positionCorrectionStrength    = trackBoost.PositionCorrectionStrength;
            m_animationParams.maxOrientationError           = trackBoost.MaxOrientationError;
            m_animationParams.orientationCorrectionStrength = trackBoost.OrientationCorrectionStrength;
            m_animationParams.angVelCorrectionStrength      = trackBoost.AngVelCorrectionStrength;
            m_animationParams.positionSmoothingLimit        = -1.0f; 

        }
    }
}
