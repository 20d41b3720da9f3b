/*
 * Sets the status of each selected object to Active, and hands the selection list back to the
 * context afterwards. When m_applyToRemoteObjects is false, only locally controlled objects
 * change; when it is true, all of them do.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GameDesign
{
	public class GDActionActivateObject : GDAction
	{
	   [Tooltip("The objects to activate")]
		[SerializeField] GDObjectSelectorAny m_objectToActivate;
		[Tooltip("Whether this action will be executed if the affected object is not locally controlled")]
		[SerializeField] bool m_applyToRemoteObjects = true;

		public override void Execute(ref GDContext context)
		{
			List<GDObject> selectedObjects = context.SelectObjects(m_objectToActivate);

			for (int i = 0; i < selectedObjects.Count; ++i)
			{
			   GDObject affectedObject = selectedObjects[i];
			   if (m_applyToRemoteObjects || affectedObject.IsLocallyControlled)
			   {
					affectedObject.SetStatus(GDObjectStatus.Active, ref context);
			   }
			}

			context.ReleaseSelectedObjects(selectedObjects);
		}
	}
}
