/*
 * Asks the action-tracking component on m_withObject whether it recorded an action since its last
 * death by the root owner of the tested object.
 */
using UnityEngine;

namespace GameDesign
{
	public class GDConditionHasAssist : GDCondition
	{
		[SerializeField]
		private bool m_ignoreActionType = false;

		[SerializeField]
		private GDObjectSelectorSingle m_objectToTest = GDObjectSelectorSingle.CurrentTarget;
		[SerializeField]
		private GDObjectSelectorSingle m_withObject;
		[SerializeField]
		private ActionTrackingSystem.ActionType m_actionType = ActionTrackingSystem.ActionType.DamageAssist;

		public GDConditionHasAssist()
		{
		}
		
		public override bool IsFulfilledInternal(ref GDContext context)
		{
			GDObject objectRef = context.SelectObject(m_objectToTest);
			GDObject other  = context.SelectObject(m_withObject);
		 	if (objectRef != null && other != null)
			{
				// The lookup uses the owner of the tested object's context, not the tested object
				// itself.
				GDEntrantObject rootOwner = objectRef.Context.Owner;
				
				// When m_ignoreActionType is set, FindAction receives null instead of
				// m_actionType.
				ActionTrackingSystem.ActionType? actionType = null;
				if (!m_ignoreActionType)
				{
					actionType = m_actionType;
				}

				GDActionTrackingComponent actionComponent = other.GetGameplayComponent<GDActionTrackingComponent>();
				// A missing tracking component, or either selector failing to resolve, gives
				// false.
				if(actionComponent != null)
				{
					GDActionTrackingComponent.Action action = actionComponent.FindAction(GDActionTrackingComponent.ActionSpanTime.LastDeath, rootOwner, actionType);
					return action != null;
				}
			}
			else
			{
			}

		    return false;
		}
	}
}
