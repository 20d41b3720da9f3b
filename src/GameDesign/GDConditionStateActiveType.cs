/*
 * True when the selected object has at least one active state whose type shares a bit with the
 * configured type mask. A missing object or a missing states component gives false.
 */
using UnityEngine;
using System.Collections.Generic;
using Engine;


namespace GameDesign
{
	[ConditionAttribute ("Self/Has Any State From Type Active")]
	public class GDConditionStateActiveType : GDCondition
	{
		[Tooltip("The object we want to test the state on")]
		[SerializeField]
		private GDObjectSelectorSingle m_whichObject;

		[Tooltip("The state type we want to know if is active")]
		[SerializeField]
		private GDStateType m_whichStateType = GDStateType.Unspecified;

		public override bool IsFulfilledInternal(ref GDContext context)
		{
			GDObject whichObject = context.SelectObject(m_whichObject);

			if (whichObject != null)
			{
				GDStatesComponent statesComp = whichObject.GetGameplayComponent<GDStatesComponent>();

				if (statesComp != null)
				{
					foreach (KeyValuePair<GDState, GDStateInstance> kv in statesComp.StateInstances)
					{
						GDStateInstance stateInstance = kv.Value;

						// The state type is tested as flags, so any overlapping bit counts. A mask
						// holding two bits matches states that carry either bit. The loop returns
						// at the first active match.
						if ((stateInstance.State.Type & m_whichStateType) != 0 && stateInstance.IsActive)
						{
							return true;
						}
					}

					return false;
				}
				else
				{
					return false;
				}
			}
			else
			{
				return false;
			}
		}
	}
}
