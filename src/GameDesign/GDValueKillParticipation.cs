/*
 * Computes how much the owner behind an instigating object contributed toward killing a target, as
 * reported by the target's action tracking component. Both objects, the instigator's owner and the
 * target's tracking component must all exist, or the result is invalid zero.
 */
using UnityEngine;

namespace GameDesign
{
    public class GDValueKillParticipation : GDValue
    {
        [SerializeField]
        private GDObjectSelectorSingle m_instigator;
        [SerializeField]
        private GDObjectSelectorSingle m_target = GDObjectSelectorSingle.CurrentTarget;

        public override float GetValueFloat(ref GDContext context, out bool isValid)
        {
            // fetch objects
            GDObject weaponObject = context.SelectObject(m_instigator);
            GDObject targetObject = context.SelectObject(m_target);

            if (weaponObject != null && targetObject != null)
            {
                // get entrant
                GDEntrantObject entrant = weaponObject.Context.Owner;
                // The entrant is the owner from the instigator's context, so credit is computed
                // for that owner rather than for the instigating object itself.
                if (entrant != null)
                {
                    // get track action component
                    GDActionTrackingComponent actionTracking = targetObject.GetGameplayComponent<GDActionTrackingComponent>();
                    if (actionTracking != null)
                    {
                        // calculate percentage
                        isValid = true;
                        return actionTracking.ComputeKillParticipationPercentage(entrant);
                    }
                }
            }

            isValid = false;
            return 0.0f;
        }
    }
}
