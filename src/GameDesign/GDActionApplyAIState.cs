/*
 * For each selected object whose vehicle is AI controlled, either switches its battle AI into the
 * fleeing locomotion state or asks the current locomotion state to return to the previous one.
 * Objects that are not AI controlled are skipped. Remote objects are also skipped when
 * m_applyToRemoteObjects is false.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GameDesign
{

    [System.Serializable]
	public class GDActionApplyAIState : GDAction
	{
		[Tooltip("The object to apply the state to.")]
		[SerializeField] GDObjectSelectorAny m_affectedObject;
		[Tooltip("Which ai state to apply")]
		[SerializeField] AIStates m_state;
		[Tooltip("Whether this action will be executed if the affected object is not locally controlled")]
		[SerializeField] bool m_applyToRemoteObjects = true;
		[Tooltip("Whether the state being set can be overwritten by other actions before being set to ReturnToPreviousState (Is not applicable on ReturnToPreviousState)")]
		[SerializeField] bool m_canStateBeOverwritten = true;

		public enum AIStates
		{
			Fleeing,
			ReturnToPreviousState
		}

		public override void Execute(ref GDContext context)
		{
			List<GDObject> selectedObjects = context.SelectObjects(m_affectedObject);
			for (int i = 0; i < selectedObjects.Count; ++i)
			{
				var affectedObject = selectedObjects[i];
				if (m_applyToRemoteObjects || affectedObject.IsLocallyControlled)
				{
					if (affectedObject.Context.Owner.Vehicle.VehicleAI.IsAIControlled)
					{
						
						VehicleAILogicBattle vehicleAIBattleLogic = affectedObject.Context.Owner.Vehicle.VehicleAI.AILogic as VehicleAILogicBattle;

						switch (m_state)
						{
							case AIStates.Fleeing:

							// Setup reads LocomotionState before ChangeLocomotionState is called,
							// so it receives the state that was active before fleeing began,
							// together with the overwrite flag.
							vehicleAIBattleLogic.LocStateFleeing.Setup(vehicleAIBattleLogic.LocomotionState, m_canStateBeOverwritten);
							vehicleAIBattleLogic.ChangeLocomotionState(vehicleAIBattleLogic.LocStateFleeing, false);
							break;
							case AIStates.ReturnToPreviousState:
							// Delegates to whichever locomotion state is current;
							// m_canStateBeOverwritten plays no part in this branch.
							vehicleAIBattleLogic.LocomotionState.ReturnToPreviousState();
							break;
						} 
					}
				
				}
			}
			context.ReleaseSelectedObjects(selectedObjects);
		}
	}
}
