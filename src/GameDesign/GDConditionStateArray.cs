/*
 * Combines checks over an array of states on the selected object, using And or Or logic. The
 * result starts as true for And and false for Or. Each state in the array can only move the result
 * away from that start. An empty array, a missing object or a missing states component leave the
 * starting value, so in those cases And reports true.
 */
using UnityEngine;


using System;
using Engine;
using Gameplay;

namespace GameDesign
{
	[Condition("Self/State Check Against Array")]
	public class GDConditionStateArray : GDCondition
	{
		public enum LogicEnum
		{
			And,    // True if all states in the array are active
			Or		// True if one of the states is active.
		}

		[Tooltip("The object we want to test the state on")]
		[SerializeField]
		private GDObjectSelectorSingle m_referenceObject;
		
        [Tooltip("And; True if all states in the array are active - Or; True if one of the states is active.")]
		[SerializeField]
		private LogicEnum m_logicFunction = LogicEnum.Or;

		[Tooltip("Array of states to check.")]
		[ExtendedArrayColour(0xfff8cc)]
		[SerializeField]
		private GDStateArray m_statesToCheckAgainst = new GDStateArray(0);

		/// <summary>
		/// Only forwards to the base class.
		/// </summary>
		public override void OnEnable()
		{
			base.OnEnable();
		}

		public override bool IsFulfilledInternal(ref GDContext context)
		{
			bool fulfiled = false;

			// Starting And at true means an empty array or an invalid object returns true, not
			// false.
			if (m_logicFunction == LogicEnum.And)
			{
				fulfiled = true;
			}

			GDObject whichObject = context.SelectObject(m_referenceObject);

			if (null != whichObject && m_statesToCheckAgainst.Length > 0)
			{
				GDStatesComponent statesComp = whichObject.GetGameplayComponent<GDStatesComponent>();

				if (null != statesComp)
				{
					// Every entry is visited even once the result is settled. For Or over [A
					// inactive, B active], B sets the result to true. For And, any inactive entry
					// sets it to false for good.
					for (int i = 0; i < m_statesToCheckAgainst.Length; i++)
					{
						if (m_logicFunction == LogicEnum.Or)
						{
							if (statesComp.IsStateActive(m_statesToCheckAgainst[i]))
							{
								fulfiled = true;
							}
						}
						else if (m_logicFunction == LogicEnum.And)
						{
							// A state that is not active makes the condition false.
							if (false == statesComp.IsStateActive(m_statesToCheckAgainst[i]))
							{
								fulfiled = false;
							}
						}
					}
				}

			}
			return fulfiled;
		}

		/// <summary>
		/// Overridden with an empty body, so this condition draws nothing.
		/// </summary>
		public override void DebugDraw(ref GDContext context)
		{
		}
	}
}
