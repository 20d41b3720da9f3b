/*
 * Passes when the selected object's category shares at least one flag with m_isOfCategory.
 */
using Engine;
using UnityEngine;

namespace GameDesign
{
	public class GDConditionObjectCategory : GDCondition
	{
		[Tooltip("The object of which we want to test the category")]
		[SerializeField]
		private GDObjectSelectorSingle m_objectToTest = GDObjectSelectorSingle.CurrentTarget;

		[EnumFlags]
		[Tooltip("Check if the object is of a specific category")]
		[SerializeField]
		protected GDObjectCategory m_isOfCategory = GDObjectCategory.None;
		
		public GDConditionObjectCategory()
		{
		}
		
		public override bool IsFulfilledInternal(ref GDContext context)
		{
			GDObject objectRef = context.SelectObject(m_objectToTest);
			if (objectRef != null)
			{
				GDObjectCategory category = objectRef.GetObjectCategory();

				// Several selected categories act as an Or: any single overlap passes. An
				// unresolved object gives false.
				if ((category & m_isOfCategory) != 0)
				{
					return true;
				}
			}
			else
			{
			}
			return false;
		}
	}
}
