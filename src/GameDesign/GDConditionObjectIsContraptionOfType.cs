/*
 * Passes when the selected object is a contraption whose ContraptionAsset equals m_type.
 */
using UnityEngine;

namespace GameDesign
{
	public class GDConditionObjectIsContraptionOfType : GDCondition
	{
		[SerializeField]
		private GDContraption m_type = null;

		[SerializeField]
		private GDObjectSelectorSingle m_objectToTest = GDObjectSelectorSingle.CurrentTarget;

		[Tooltip("The behaviour when invalid objects are being passed in")]
		[SerializeField]
		private GDCondition.GDConditionInvalidBehaviour m_behaviourWhenInvalid;

		public GDConditionObjectIsContraptionOfType()
		{
		}

		public override bool IsFulfilledInternal(ref GDContext context)
		{
			GDObject objectRef = context.SelectObject(m_objectToTest);
			if (objectRef != null)
			{
				GDContraptionObject gdContraption = objectRef as GDContraptionObject;
				if (gdContraption != null)
				{
					// A contraption of a different asset gives false directly and does not use the
					// invalid behaviour.
					return gdContraption.ContraptionAsset == m_type;
				}
			}
			else
			{
			}

			// Reached when nothing is selected or the object is not a contraption. Only the two
			// ReturnTrue behaviours give true.
			return m_behaviourWhenInvalid == GDCondition.GDConditionInvalidBehaviour.IgnoreAndReturnTrue || m_behaviourWhenInvalid == GDCondition.GDConditionInvalidBehaviour.WarnAndReturnTrue;
		}
	}
}
