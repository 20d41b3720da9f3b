/*
 * Raises one custom event on each selected object, making that object the CurrentTarget while it
 * is notified. Once all objects are done, the previous CurrentTarget is restored and the selection
 * list is released.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GameDesign
{
	[System.Serializable]
	public class GDActionCustomEvent : GDAction
	{
		public enum ECustomEvent
		{
			BountyCollected,
			EnteredDropZone,
			ExitedDropZone,
			GameModeSpecificEvent,
			PickUpPowerup,
			UnequipPowerup,
			FireCatapult,
		}

		[Tooltip("The type of event to trigger")]
		[SerializeField] ECustomEvent m_eventType;
		[Tooltip("The object to trigger the event on")]
		[SerializeField] GDObjectSelectorAny m_affectedObject;

		public override void Execute(ref GDContext context)
		{
			GDObject previousTarget = context.CurrentTarget;

			List<GDObject> selectedObjects = context.SelectObjects(m_affectedObject);
			for (int i = 0; i < selectedObjects.Count; ++i)
			{
				GDObject affectedObject = selectedObjects[i];
				context.CurrentTarget = affectedObject;
				affectedObject.NotifyCustomEventTriggered(m_eventType, ref context);
			}
			context.CurrentTarget = previousTarget;
			context.ReleaseSelectedObjects(selectedObjects);
		}
	}
}
