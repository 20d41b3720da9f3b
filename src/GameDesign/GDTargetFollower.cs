/*
 * Turns this transform, relative to its parent, toward the weapon's current target while the
 * weapon is active and has one, and back to the parent's forward direction otherwise. Yaw and
 * pitch are kept as separate angles in degrees and each is limited to m_rotationSpeed times the
 * frame delta. The local rotation is rebuilt every update from these two angles.
 */
using System;
using UnityEngine;
using Engine;
using GameDesign;

namespace GameDesign
{
    public class GDTargetFollower : GDComponent
    {
        protected GDWeaponComponent m_weapon;
        protected Transform m_transform;
        protected Transform m_parentTransform;

        /// <summary>
        /// Yaw about the parent's up axis, stored wrapped by Mod to 360 degrees.
        /// </summary>
        protected float m_horizontalAngle;
        /// <summary>
        /// Pitch in degrees. It is not wrapped, because Atan2 with a non-negative second argument
        /// keeps the target pitch within ±90.
        /// </summary>
        protected float m_verticalAngle;

        [SerializeField]
        private float m_rotationSpeed = 360.0f; // Degrees per second

        public GDTargetFollower()
            : base()
        {

        }
        
        public override void InitialiseComponent(GDObject self)
        {
            base.InitialiseComponent(self);

            m_self.OnUpdateComponent += new GDObject.UpdateDelegate(UpdateComponent);

            m_weapon = m_self.GetGameplayComponent<GDWeaponComponent>();

            m_transform = this.transform;
            // A parent is required, since both the idle direction and the local-space maths use
            // it.
            m_parentTransform = m_transform.parent;
        }
        
        public void UpdateComponent()
        {
            bool alignParentRotation = true;
            if (m_weapon.IsActive)
            {
                GDObject target = m_weapon.Targetting.CurrentTarget;
                if (target != null)
                {
                    alignParentRotation = false;
                    Vector3 toTarget =
                        Vector3.Normalize(target.CachedCentre - m_transform.position);
                    // The direction is normalised, so only its orientation matters.
                    UpdateRotation(ref toTarget);
                }
            }

            if (alignParentRotation)
            {
                Vector3 parentForward = m_parentTransform.forward;
                UpdateRotation(ref parentForward);
            }
        }

        protected void UpdateRotation(ref Vector3 desiredDirection)
        {
            Quaternion parentRotation = m_parentTransform.rotation;

            // Calculate the horizontal component.            
            Quaternion horizontalDelta;
            {
                Quaternion toLocalSpace = Quaternion.Inverse(parentRotation);
                // Moves the direction into parent space so the yaw is measured against the parent,
                // not the world.
                Vector3 localSpaceToTarget = toLocalSpace * desiredDirection;
                localSpaceToTarget = 
                    VectorUtils.ProjectVectorOnPlane(localSpaceToTarget, Vector3.up);
                float desiredHorizontalAngle = VectorUtils.AngleOfVectorInZXPlane(localSpaceToTarget);

                // Expresses the desired yaw relative to the current m_horizontalAngle before
                // clamping, with a 360-degree period.
                float unboundedHorizontalAngle = FloatExtensions.CenterAround(desiredHorizontalAngle, m_horizontalAngle, 360.0f);
                float maximumAngleThisFrame = m_rotationSpeed * GameTime.DeltaTime;
                // Steps at most maximumAngleThisFrame toward the target. From 10 toward 30 with a
                // 6-degree limit, the result is 16.
                unboundedHorizontalAngle = Mathf.Clamp(unboundedHorizontalAngle,
                    m_horizontalAngle - maximumAngleThisFrame,
                    m_horizontalAngle + maximumAngleThisFrame);
                m_horizontalAngle = unboundedHorizontalAngle.Mod(360.0f);

                horizontalDelta = Quaternion.Euler(0.0f, m_horizontalAngle, 0.0f);
            }

            Quaternion verticalDelta;
            {
                Quaternion toHorizontalTransformedLocalSpace = 
                    Quaternion.Inverse(parentRotation * horizontalDelta);
                Vector3 horizontalTransformedLocalSpaceToTarget =
                    toHorizontalTransformedLocalSpace * desiredDirection;

                float horizontalPlaneDistance = Mathf.Sqrt((horizontalTransformedLocalSpaceToTarget.x * horizontalTransformedLocalSpaceToTarget.x) +
                    (horizontalTransformedLocalSpaceToTarget.z * horizontalTransformedLocalSpaceToTarget.z));
                // Negated y because a positive rotation about X in Unity tips forward downward; a
                // target above gives a negative, upward pitch.
                float desiredVerticalAngle = Mathf.Atan2(
                    -horizontalTransformedLocalSpaceToTarget.y, horizontalPlaneDistance);
                float maximumAngleThisFrame = m_rotationSpeed * GameTime.DeltaTime;
                float degreeAngle = desiredVerticalAngle * Mathf.Rad2Deg;
                degreeAngle = Mathf.Clamp(degreeAngle,
                    m_verticalAngle - maximumAngleThisFrame,
                    m_verticalAngle + maximumAngleThisFrame);
                m_verticalAngle = degreeAngle;
                desiredVerticalAngle = degreeAngle * Mathf.Deg2Rad;

                verticalDelta = Quaternion.Euler(desiredVerticalAngle * Mathf.Rad2Deg, 0.0f, 0.0f);
            }

            // Yaw applied before pitch, set as local rotation so the parent's own rotation still
            // carries this transform.
            m_transform.localRotation = horizontalDelta * verticalDelta;
        }
    }
}
