/*
 * Branches a list of physical actions on a condition list. If every condition the array checks is
 * fulfilled, the main actions run; otherwise the else actions run. Both lists receive the same
 * context by reference, so changes made by one action are seen by the next.
 */
using Engine;
using UnityEngine;

namespace GameDesign
{
	[System.Serializable]
	public class GDActionPhysicalConditional : GDPhysicalAction
	{
		[Tooltip("The conditions that need to be met for the action to be executed")]
		[ExtendedArrayColour(0xFFF8CC)]
		[SerializeField]
		private GDConditionArray m_conditions = new GDConditionArray();
		
		[Tooltip("The actions that get triggered if the condition is true")]
		[ExtendedArrayColour(0x9BDDDB)]
		[SerializeField]
		private GDPhysicalActionArray m_actions = new GDPhysicalActionArray();

		[Tooltip("The actions that get triggered if the condition is not true")]
		[ExtendedArrayColour(0x9BDDDB)]
		[SerializeField]
		private GDPhysicalActionArray m_elseActions = new GDPhysicalActionArray();

		public override void Execute(ref GDContext context)
		{
			// Exactly one of the two action lists runs per call, never both.
			if(m_conditions.AreFulfilled(ref context))
			{
				m_actions.Execute(ref context);
			}
			else
			{
				m_elseActions.Execute(ref context);
			}

		}

		/// <summary>
		/// Debug drawing covers the conditions and the main action list.
		/// </summary>
		public override void DebugDraw(ref GDContext context)
		{
			base.DebugDraw(ref context);
			m_conditions.DebugDraw(ref context);
			m_actions.DebugDraw(ref context);
		}
	}
}
