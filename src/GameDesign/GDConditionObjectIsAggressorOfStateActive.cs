/*
 * Passes when the target has m_whichState active and the selected aggressor appears in that state
 * instance's AggressorList.
 */
using UnityEngine;

namespace GameDesign
{
	public class GDConditionObjectIsAggressorOfStateActive : GDCondition
	{
		[Tooltip("The state we want to know if is active")]
        [StateNameOnly]
		[SerializeField]
		private GDState m_whichState;
		
		[Tooltip("The target")]
		[SerializeField]
		private GDObjectSelectorSingle m_target = GDObjectSelectorSingle.CurrentTarget;

        [Tooltip("The aggressor")]
        [SerializeField]
        private GDObjectSelectorSingle m_aggressor;

        public GDConditionObjectIsAggressorOfStateActive()
		{
		}

		public override bool IsFulfilledInternal(ref GDContext context)
		{
			bool result = false;
		    GDObject objectRef = context.SelectObject(m_target);
		    if (objectRef != null)
			{
                var gdstateInstanceComponent = objectRef.GetGameplayComponent<GDStatesComponent>();
                // A target without a states component, or without the state active, leaves the
                // result false.
                if (gdstateInstanceComponent != null && gdstateInstanceComponent.IsStateActive(m_whichState) == true)
                {
                    // The aggressor is selected only once the state is known to be active.
                    GDObject aggressorRef = context.SelectObject(m_aggressor);
                    GDStateInstance state = gdstateInstanceComponent.GetStateInstance(m_whichState);
                    result = state.AggressorList.Contains(aggressorRef);
                }
            }
		    else
		    {
		    }

		    return result;

		}
	}
}
