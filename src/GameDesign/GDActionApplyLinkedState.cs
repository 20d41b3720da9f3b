/*
 * Activates a linked state on Self, not on the selected object. The selected object is made
 * CurrentTarget for the activation, and the old target is restored afterwards. When the selector
 * finds no object, nothing happens.
 */
using UnityEngine;

namespace GameDesign
{
	[System.Serializable]
	public class GDActionApplyLinkedState : GDAction
	{
		[StateNameOnly]
		[Tooltip("Which state to apply")]
		[SerializeField] protected GDStateLinkedMaster m_state;

		[Tooltip("The object to apply the state to.")]
		[SerializeField]protected GDObjectSelectorSingle m_linkedTarget = GDObjectSelectorSingle.CurrentTarget;

		public override void Execute(ref GDContext context)
		{
			GDObject selectedObject = context.SelectObject(m_linkedTarget);

			if (selectedObject != null)
			{
				GDObject previousTarget = context.CurrentTarget;
				context.CurrentTarget = selectedObject;
				
				context.Self.ActivateState(m_state, GDRemoteAffectMode.LocalAffectsLocal, ref context);

				context.CurrentTarget = previousTarget;
			}
		}
	}
}
