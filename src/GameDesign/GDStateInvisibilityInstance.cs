/*
 * Runs one active invisibility state on its owner. Activation enables a Transparency modification,
 * and each update recomputes an alpha from the local lead entrant's vehicle and writes it into
 * that modification. An Untargettable modification is toggled whenever the alpha crosses the
 * asset's threshold, and m_isUntargettable keeps those enable and disable calls paired.
 * Deactivation removes Transparency, and also Untargettable if this instance added it.
 */
using UnityEngine;


namespace GameDesign
{
    public class GDStateInvisibilityInstance : GDStateTimedInstance
    {
        private GDStateInvisibility m_invisibilityState;
        private bool m_isUntargettable = false;

        public GDStateInvisibilityInstance(GDState state, GDObject owner)
            : base(state, owner)
        {
            // Precondition: state must be a GDStateInvisibility, since UpdateTransparency and
            // OnUpdate use this field without a null check.
            m_invisibilityState = state as GDStateInvisibility;
        }

        protected float m_alpha = 1.0f;

        [Engine.ExposeProperty] public float Alpha
        {
            get { return m_alpha; }
        }

        // ========= GDStateInstance =========
        protected override void OnActivate(ref GDContext context)
        {
            base.OnActivate(ref context);

            m_owner.Modifications.EnableModification(GDModification.Transparency, m_state);
            UpdateTransparency();

            m_isUntargettable = false;
        }

        protected override void OnRefresh(ref GDContext context)
        {
            base.OnRefresh(ref context);
        }

        protected override void OnDeactivate(GDRemoveStateMode removeMode, ref GDContext context)
        {
            base.OnDeactivate(removeMode, ref context);

            RemoveTransparency();

            if (m_isUntargettable)
            {
                m_owner.Modifications.DisableModification(GDModification.Untargettable, m_state);
                m_isUntargettable = false;
            }
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();

            UpdateTransparency();

            // Example with default settings: an enemy 22.5 units away gets alpha 0.5, which equals
            // the 0.5 threshold, so it becomes untargettable; an ally at that distance gets 0.75
            // and stays targettable.
            if (m_alpha <= m_invisibilityState.TargettabilityOpacityThreshold)
            {
                if (!m_isUntargettable)
                {
                    m_owner.Modifications.EnableModification(GDModification.Untargettable, 0.0f, m_state, false);
                    m_isUntargettable = true;
                }
            }
            else if (m_isUntargettable)
            {
                m_owner.Modifications.DisableModification(GDModification.Untargettable, m_state);
                m_isUntargettable = false;
            }
        }

        private void UpdateTransparency()
        {
            // With no viewpoint vehicle the owner is made fully transparent (alpha 0).
            GDVehicleObject viewpointVehicle = Gameplay.EntrantSystem.Instance().LocalLeadEntrant.Vehicle;

            if (viewpointVehicle != null)
            {
                GDObjectRelationship objectRelationship = m_owner.CalculateObjectRelationship(viewpointVehicle);

                // The Self test comes first, so the local vehicle is always drawn at alpha 1
                // whatever other relationship flags are set.
                if ((objectRelationship & GDObjectRelationship.Self) != 0)
                {
                    m_alpha = 1.0f;
                }
                else
                {
                    float distance = Vector3.Magnitude(viewpointVehicle.CachedPosition - m_owner.CachedPosition);
                    // Maps distance to 0..1, with 0 at or inside MaxOpacityDistance and 1 at or
                    // beyond MinOpacityDistance. With defaults 15 and 30, a distance of 22.5 gives
                    // (22.5 - 15) / (30 - 15) = 0.5.
                    float normalisedDistance = Mathf.Clamp01((distance - m_invisibilityState.MaxOpacityDistance) / (m_invisibilityState.MinOpacityDistance - m_invisibilityState.MaxOpacityDistance));

                    // A relationship that is neither Ally nor Enemy leaves m_alpha at its previous
                    // value, which is still written below.
                    if ((objectRelationship & GDObjectRelationship.Ally) != 0)
                    {
                        m_alpha = Mathf.Lerp(m_invisibilityState.MaxAllyOpacity, m_invisibilityState.MinAllyOpacity, normalisedDistance);
                    }
                    else if ((objectRelationship & GDObjectRelationship.Enemy) != 0)
                    {
                        m_alpha = Mathf.Lerp(m_invisibilityState.MaxEnemyOpacity, m_invisibilityState.MinEnemyOpacity, normalisedDistance);
                    }
                }
            }
            else
            {
                m_alpha = 0.0f;
            }

            m_owner.Modifications.SetModificationValue(GDModification.Transparency, m_alpha, m_state);
        }

        private void RemoveTransparency()
        {
            m_owner.Modifications.DisableModification(GDModification.Transparency, m_state);
        }
    }
}
