/*
 * Runs the main action array when the condition array's AreFulfilled returns true, and the else
 * array otherwise. The same context is passed by reference in both cases, so changes the chosen
 * actions make to it carry over to later actions.
 */
using UnityEngine;

namespace GameDesign
{
	[System.Serializable]
	public class GDActionConditional : GDAction
	{
		[Tooltip("The conditions that need to be met for the action to be executed")]
		[Engine.ExtendedArrayColour(0xFFF8CC)]
		[SerializeField] GDConditionArray m_conditions = new GDConditionArray();

		[Tooltip("The actions that get triggered if the condition is true")]
		[Engine.ExtendedArrayColour(0x9BDDDB)]
		[SerializeField] GDActionArray m_actions = new GDActionArray();

		[Tooltip("The actions that get triggered if the condition is not true")]
		[Engine.ExtendedArrayColour(0x9BDDDB)]
		[SerializeField] GDActionArray m_elseActions = new GDActionArray();

		public override void Execute(ref GDContext context)
		{
			if (m_conditions.AreFulfilled(ref context))
			{
				m_actions.Execute(ref context);
			}
			else
			{
				m_elseActions.Execute(ref context);
			}
		}

		/// <summary>
		/// Debug drawing covers only the conditions and the main actions; the else actions are not
		/// drawn.
		/// </summary>
		public override void DebugDraw(ref GDContext context)
		{
			base.DebugDraw(ref context);
			m_conditions.DebugDraw(ref context);
			m_actions.DebugDraw(ref context);
		}
	}
}
