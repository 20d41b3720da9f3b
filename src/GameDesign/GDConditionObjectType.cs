using Engine;
using UnityEngine;

namespace GameDesign
{
	/// <summary>
	/// Passes when the selected object's type overlaps m_isOfType and, unless no relation is
	/// required, its relationship to m_withObject overlaps m_andHasRelation.
	/// </summary>
	public class GDConditionObjectType : GDCondition
	{
		[Tooltip("The object of which we want to test the type")]
		[SerializeField]
		private GDObjectSelectorSingle m_objectToTest = GDObjectSelectorSingle.CurrentTarget;
		[Tooltip("The object to test the relation with")]
		[SerializeField]
		private GDObjectSelectorSingle m_withObject;

		[EnumFlags]
		[Tooltip("Check if the object is of a specific type")]
		[SerializeField]
		protected GDObjectType m_isOfType = GDObjectType.Vehicle;
		[EnumFlags]
		[Tooltip("Check if the object has a specific relation with 'Which Object'")]
		[SerializeField]
		protected GDObjectRelationship m_andHasRelation = GDObjectRelationship.Self | GDObjectRelationship.Ally | GDObjectRelationship.Enemy;

		[Tooltip("The behaviour when invalid objects are being passed in")]
		[SerializeField]
		private GDCondition.GDConditionInvalidBehaviour m_behaviourWhenInvalid = GDCondition.GDConditionInvalidBehaviour.IgnoreAndReturnFalse;
		
		
		
		public GDConditionObjectType()
		{
		}
		
		public override bool IsFulfilledInternal(ref GDContext context)
		{
			GDObject objectRef = context.SelectObject(m_objectToTest);
			
			// Resolved before the null check on the tested object, whether or not the relation
			// test will run.
			GDObject withObjectRef = context.SelectObject(m_withObject);
			if (objectRef != null)
			{
				GDObjectType type = objectRef.GetObjectType();

				if ((type & m_isOfType) != 0)
				{
					// A relation mask of None skips the relationship test, so the type match alone
					// passes.
					if (m_andHasRelation == GDObjectRelationship.None)
					{
						return true;
				
					}

					// For example, with the default Self, Ally and Enemy mask, any relationship
					// carrying one of those flags passes.
					GDObjectRelationship relation = objectRef.CalculateObjectRelationship(withObjectRef);
					if ((relation & m_andHasRelation) != 0)
					{
						return true;
					}

				}
			}
			else
			{
			}
			// Reached on a missing object, a type mismatch, or a failed relation test. All three
			// use m_behaviourWhenInvalid, where only the ReturnTrue variants give true.
			return m_behaviourWhenInvalid == GDCondition.GDConditionInvalidBehaviour.IgnoreAndReturnTrue || m_behaviourWhenInvalid == GDCondition.GDConditionInvalidBehaviour.WarnAndReturnTrue;
		}
	}
}
