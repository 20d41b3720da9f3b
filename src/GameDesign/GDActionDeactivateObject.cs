/*
 * Counterpart of the activate action: sets each selected object's status to Inactive, skipping
 * objects that are not locally controlled when m_applyToRemoteObjects is false, then releases the
 * selection list.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GameDesign
{
	public class GDActionDeactivateObject : GDAction
	{
		[Tooltip("The object to deactivate")]
		[SerializeField] GDObjectSelectorAny m_objectToDeactivate;
		[Tooltip("Whether this action will be executed if the affected object is not locally controlled")]
		[SerializeField] bool m_applyToRemoteObjects = true;

		public override void Execute(ref GDContext context)
		{
			List<GDObject> selectedObjects = context.SelectObjects(m_objectToDeactivate);

			for (int i = 0; i < selectedObjects.Count; ++i)
			{
				GDObject affectedObject = selectedObjects[i];
				if (m_applyToRemoteObjects || affectedObject.IsLocallyControlled)
				{
					affectedObject.SetStatus(GDObjectStatus.Inactive, ref context);
				}
			}
			context.ReleaseSelectedObjects(selectedObjects);
		}
	}
}
