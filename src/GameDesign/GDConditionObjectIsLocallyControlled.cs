/*
 * Passes when the selected object reports itself as locally controlled. An unresolved object gives
 * false.
 */
using UnityEngine;

namespace GameDesign
{
	public class GDConditionObjectIsLocallyControlled : GDCondition
	{
		[Tooltip("The object of which we want to test the type")]
		[SerializeField]
		private GDObjectSelectorSingle m_objectToTest = GDObjectSelectorSingle.CurrentTarget;

		public GDConditionObjectIsLocallyControlled()
		{
		}
		
		public override bool IsFulfilledInternal(ref GDContext context)
		{
			GDObject objectRef = context.SelectObject(m_objectToTest);
			if (objectRef != null)
			{
				return objectRef.IsLocallyControlled;
			}

			return false;
		}
	}
}
