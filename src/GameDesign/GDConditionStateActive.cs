/*
 * Checks whether one state is active on an object picked from the context through a selector. When
 * the selector yields no object, or the object has no states component, the answer comes from the
 * configured invalid behaviour instead of from the state.
 */
using UnityEngine;
using Engine;

namespace GameDesign
{
		[ConditionAttribute ("Self/State is Active")]
		public class GDConditionStateActive : GDCondition
		{
			[Tooltip("The behaviour when invalid objects are being passed in")]
			[SerializeField]
			private GDConditionInvalidBehaviour m_behaviourWhenInvalid = GDConditionInvalidBehaviour.IgnoreAndReturnFalse;

			[Tooltip("The object we want to test the state on")]
			[SerializeField]
			private GDObjectSelectorSingle m_whichObject;

			[Tooltip("The state we want to know if is active")]
			[StateNameOnly]
			[SerializeField]
			private GDState m_whichState;

			public override bool IsFulfilledInternal(ref GDContext context)
			{
				GDObject whichObject = context.SelectObject(m_whichObject);

				if (whichObject != null)
				{
					GDStatesComponent statesComp = whichObject.GetGameplayComponent<GDStatesComponent>();

					if (statesComp != null)
					{
						return statesComp.IsStateActive(m_whichState);
					}
				}

				// Only the two return-true behaviours give true. Every other value, including the
				// default IgnoreAndReturnFalse, gives false, and nothing here emits a warning.
				return m_behaviourWhenInvalid == GDConditionInvalidBehaviour.IgnoreAndReturnTrue ||
					   m_behaviourWhenInvalid == GDConditionInvalidBehaviour.WarnAndReturnTrue;
			}
		} 
}
