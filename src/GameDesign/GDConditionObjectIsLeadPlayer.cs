/*
 * Passes when the selected object is the vehicle of the local lead entrant.
 */
using UnityEngine;

namespace GameDesign
{
	public class GDConditionObjectIsLeadPlayer : GDCondition
	{
		[Tooltip("The object of which we want to test the type")]
		[SerializeField]
		private GDObjectSelectorSingle m_objectToTest = GDObjectSelectorSingle.CurrentTarget;

		public GDConditionObjectIsLeadPlayer()
		{
		}
		
		public override bool IsFulfilledInternal(ref GDContext context)
		{
			GDObject objectRef = context.SelectObject(m_objectToTest);
			if (objectRef != null)
			{
				// This is a reference comparison against the lead entrant's current vehicle.
				return Gameplay.EntrantSystem.Instance().LocalLeadEntrant.Vehicle == objectRef;
			}

			return false;
		}
	}
}
