/*
 * Passes when the target lies strictly within m_range of the reference object.
 */
using UnityEngine;

namespace GameDesign
{
	public class GDConditionRangeCheck : GDCondition
	{
		[Tooltip("The reference object to use in the distance test")]
		[SerializeField]
		private GDObjectSelectorSingle m_referenceObject;

		[Tooltip("The target object to use in the distance test")]
		[SerializeField]
		private GDObjectSelectorSingle m_target = GDObjectSelectorSingle.CurrentTarget;

		[Tooltip("the value to compare the count to.")]
		[SerializeField]
		private float m_range = 0;

		public GDConditionRangeCheck()
		{
		}

		public override bool IsFulfilledInternal(ref GDContext context)
		{
			GDObject targetRef = context.SelectObject(m_target);
			GDObject referenceRef = context.SelectObject(m_referenceObject);

			// If either selector fails to resolve, the result is false.
			if(referenceRef == null || targetRef == null)
			{
				return false;
			}

			// Uses the live transform positions with a strict less-than. A range of 0 can
			// therefore never pass, and a distance equal to m_range fails.
			if(Vector3.Distance(referenceRef.transform.position, targetRef.transform.position) < m_range)
			{
				return true;
			}

			return false;
		}
}
}
