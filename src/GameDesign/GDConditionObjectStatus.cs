/*
 * Passes when the selected object's status equals m_status exactly.
 */
using UnityEngine;

namespace GameDesign
{
	public class GDConditionObjectStatus : GDCondition
	{
		[Tooltip("The object of which we want to test the type")]
		[SerializeField]
		private GDObjectSelectorSingle m_objectToTest = GDObjectSelectorSingle.CurrentTarget;
		
		[Tooltip("Check the status")]
		[SerializeField]
		protected GDObjectStatus m_status = GDObjectStatus.Active;
		
		public GDConditionObjectStatus()
		{
		}
		
		public override bool IsFulfilledInternal(ref GDContext context)
		{
			GDObject objectRef = context.SelectObject(m_objectToTest);
			if (objectRef != null)
			{
				// A missing object always gives false, whatever m_status is.
				return objectRef.Status == m_status;
			}
			else
			{
			}

            return false;
		}
	}
}
