/*
 * Activates one state on each selected object, passing along the remote affect mode and the
 * applied/stopped callback actions, then releases the selection list. The fields are protected so
 * that derived actions, such as the proxied variant, can reuse them while changing only the
 * context used for activation.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GameDesign
{
	[System.Serializable]
	public class GDActionApplyState : GDAction
	{
		[Tooltip("The object to apply the state to.")]
		[SerializeField] protected GDObjectSelectorAny m_affectedObject;

		[StateNameOnly]
		[SerializeField]
		[Tooltip("Which state to apply")]
		protected GDState m_state;

		[SerializeField]
		[Tooltip("Action called if/when the state is actually applied. 'Self' is the object that calls this action, 'Current Target' is set to the object the state is applied to")]
		protected GDAction m_onStateApplied;

		[SerializeField]
		[Tooltip("Action called if/when the state is actually removed. 'Self' is the object that called this action, 'Current Target' is set to the object the state is applied to and 'Current Aggressor' is set to the object responsible for removing the state.")]
		protected GDAction m_onStateStops;
		
		[Tooltip("Whether this action will be executed if the affected object is not locally controlled")]
		[SerializeField] protected bool m_applyToRemoteObjects = true;

		[SerializeField]
		[Engine.EnumFlags]
		[Tooltip("Selects how the state is applied (or not) if the source/target are local/remote")]
		protected GDRemoteAffectMode m_affectMode = GDConstants.DefaultRemoteAffectMode;

		public override void Execute(ref GDContext context)
		{
			List<GDObject> selectedObjects = context.SelectObjects(m_affectedObject);
			for (int i = 0; i < selectedObjects.Count; ++i)
			{
				GDObject affectedObject = selectedObjects[i];
				// True lets every selected object through; false limits the state to objects
				// controlled on this machine. This check is separate from m_affectMode, which is
				// passed on to ActivateState.
				if (m_applyToRemoteObjects || affectedObject.IsLocallyControlled)
				{
					// The caller's context is passed by reference, so any change ActivateState
					// makes to it is seen by the actions that run after this one.
					affectedObject.ActivateState(m_state, m_affectMode, ref context, m_onStateApplied, m_onStateStops);
				}
			}
			context.ReleaseSelectedObjects(selectedObjects);
		}
	}
}
