/*
 * Moves the owner from where it stood into its slot on the transporter contraption, arriving by
 * the contraption's deadline. Activation stores the aggressor as the contraption and clears the
 * ready flag. Each update retries the deadline and slot lookups until both succeed, then records
 * the start time and pose once and eases position and rotation toward the slot. Deactivation snaps
 * the owner onto the slot, so the final pose is reached even if the animation never finished.
 */
using Engine;
using UnityEngine;

// placed in a namespace to avoid possible class name clashes
namespace GameDesign
{
    public class GDStatePlacementTransporterInstance : GDStateTimedInstance
    {
        private GDContraptionPlacementTransporterObject m_contraption;
        // Time warp permitted here - input from game time speed switching
        double m_aniationStartTime = 0;
        private Vector3 m_startPosition = Vector3.zero;
        private Quaternion m_startRotation = Quaternion.identity;
        /// <summary>
        /// Set only once both the deadline and the slot transform have been obtained; it gates all
        /// movement.
        /// </summary>
        private bool m_deadlineValid = false;
        private double m_deadline = 0;
        private GenericTransform m_targetTransform;

        public GDStatePlacementTransporterInstance(GDState state, GDObject owner)
            :base(state, owner)
        {
        }
        protected override void OnActivate(ref GDContext context)
        {
            base.OnActivate(ref context);
            // Update and deactivate both query this object for the deadline and the slot
            // transform.
            m_contraption = context.CurrentAggressor as GDContraptionPlacementTransporterObject;
            // Cleared so that each activation reads a fresh deadline and slot.
            m_deadlineValid = false;
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();

            // If either lookup fails, the owner stays put this frame and the lookups run again
            // next frame.
            if (!m_deadlineValid)
            {
                // supply corrected time only
                if (m_contraption.GetDeadline(out m_deadline)
                    && m_contraption.GetObjectSlotTransform(m_owner, out m_targetTransform))
                {
                    m_deadlineValid = true;
                    // The start pose and time are fixed here, when the target first becomes known,
                    // not at activation.
                    m_aniationStartTime = GameTime.Time;
                    m_startPosition = m_owner.CachedPosition;
                    m_startRotation = m_owner.CachedRotation;
                }
            }

            if (m_deadlineValid)
            {
                // Travel time. Starting at time 10 with a deadline of 12 gives 2 seconds, and at
                // time 11 the linear progress is 0.5 before easing.
                float deltaTime = (float)(m_deadline - m_aniationStartTime);
                float t;
                if (deltaTime > 0)
                {
                    // Allow time warp to flow through here
                    t = Mathf.Clamp((float)(GameTime.Time - m_aniationStartTime) / deltaTime, 0, 1);
                    t = Tween.QuadEaseInOut(t);
                }
                else
                {
                    // A deadline at or before the start time puts the owner straight onto the
                    // target.
                    t = 1;
                }
                m_owner.Position = Vector3.Lerp(m_startPosition, m_targetTransform.Position, t);
                m_owner.Rotation = Quaternion.Slerp(m_startRotation, m_targetTransform.Rotation, t);
            }
        }
        protected override void OnDeactivate(GDRemoveStateMode removeMode, ref GDContext context)
        {
            base.OnDeactivate(removeMode, ref context);

            // In case we missed some
            if (!m_deadlineValid)
            {
                // No start pose is needed here because the owner is placed directly on the target.
                if (m_contraption.GetDeadline(out m_deadline)
                    && m_contraption.GetObjectSlotTransform(m_owner, out m_targetTransform))
                {
                    m_deadlineValid = true;
                }

            }

            if (m_deadlineValid)
            {
                m_owner.Position = m_targetTransform.Position;
                m_owner.Rotation = m_targetTransform.Rotation;

            }
        }
    }
}
