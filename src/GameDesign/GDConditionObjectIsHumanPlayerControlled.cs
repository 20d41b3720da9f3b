/*
 * Passes when the selected object's root owner has a persona that is not flagged as an NPC.
 */
using UnityEngine;

namespace GameDesign
{
	public class GDConditionObjectIsHumanPlayerControlled : GDCondition
	{
		[Tooltip("The object of which we want to test the type")]
		[SerializeField]
		private GDObjectSelectorSingle m_objectToTest = GDObjectSelectorSingle.CurrentTarget;

		public GDConditionObjectIsHumanPlayerControlled()
		{
		}
		
		public override bool IsFulfilledInternal(ref GDContext context)
		{
			GDObject objectRef = context.SelectObject(m_objectToTest);
			if (objectRef != null)
			{
				GDEntrantObject rootOwner = objectRef.Context.Owner;
				// An object with no owner, or no selected object, gives false.
				if (rootOwner != null)
				{
					return !rootOwner.Persona.IsNPC;
				}
			}
			else
			{
			}

			return false;
		}
	}
}
