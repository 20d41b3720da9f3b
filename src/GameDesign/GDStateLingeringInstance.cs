/*
 * Each frame while time remains, blends every modification the state sets from its configured
 * value back toward that modification's default, shaped by the state's tween curve, so the effect
 * fades out as the countdown runs down.
 */
using UnityEngine;

// Placed in a namespace to avoid clashes with user code
namespace GameDesign
{
    public class GDStateLingeringInstance : GDStateTimedInstance
    {
        public GDStateLingeringInstance(GDState state, GDObject owner)
            : base(state, owner)
        {
        }
        protected override void OnUpdate()
        {
            base.OnUpdate();

            // The base update has already counted the timer down; once it reaches zero, and for
            // infinite states whose timer starts at a duration of zero or less, no blending
            // happens.
            if (m_coundownTimer > 0 && m_owner.Modifications != null)
            {
                var lingeringState = m_state as GDStateLingering;
                // The fraction of time used: with Duration 4 and 1 second left, delta is 1 - 1/4 =
                // 0.75, so values start fully applied and approach the default near expiry.
                float delta = 1.0f - (m_coundownTimer / lingeringState.Duration);
                delta = lingeringState.ModificationTween.Evaluate(delta);
                int numMods = m_state.Modifications.Length;
                if (numMods > 0)
                {
                    GDModificationComponent modificationComponent = m_owner.Modifications;
                    for (int i = 0; i < numMods; i++)
                    {
                        GDModificationValue mod = m_state.Modifications[i];
                        float defaultValue = GDModificationSetup.GetDefaultValue(mod.Modification);
                        float value = Mathf.Lerp(mod.Value, defaultValue, delta);
                        modificationComponent.SetModificationValue(mod.Modification, value, m_state);
                    }
                }
            }
        }
    }
}
