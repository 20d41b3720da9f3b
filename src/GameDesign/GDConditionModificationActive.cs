/*
 * Reports whether a given modification is enabled on the selected object's modification component.
 */
using UnityEngine;

namespace GameDesign
{
	public class GDConditionModificationActive : GDCondition
	{
		[Tooltip("The modification we want to know if is active")]
		[SerializeField]
		private GDModification m_whichModification = GDModification.Flying;
		
		[Tooltip("The object we want to test the modification on")]
		[SerializeField]
		private GDObjectSelectorSingle m_whichObject;

		[Tooltip("The behaviour when invalid objects are being passed in")]
		[SerializeField]
		private GDCondition.GDConditionInvalidBehaviour m_behaviourWhenInvalid = GDCondition.GDConditionInvalidBehaviour.IgnoreAndReturnFalse;
		
		public GDConditionModificationActive()
		{
		}

		public override bool IsFulfilledInternal(ref GDContext context)
		{
		    GDObject objectRef = context.SelectObject(m_whichObject);
		    if (objectRef != null)
		    {
		        GDModificationComponent modificationComponent = objectRef.Modifications;
				// A resolved object that has no modification component falls through to the
				// invalid-object result below.
				if (modificationComponent != null)
				{
                    return modificationComponent.IsEnabled(m_whichModification);
				}
		    }
		    else
		    {
		    }

			// Both ReturnTrue behaviours give true, and every other behaviour gives false. This
			// method only picks the value and does not log anything.
			return m_behaviourWhenInvalid == GDCondition.GDConditionInvalidBehaviour.IgnoreAndReturnTrue || m_behaviourWhenInvalid == GDCondition.GDConditionInvalidBehaviour.WarnAndReturnTrue;
		}
	}
}
