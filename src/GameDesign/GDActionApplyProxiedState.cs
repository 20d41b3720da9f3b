/*
 * Applies a state as the base class does, but activation runs with the context of a separately
 * selected affector object instead of the caller's context. The object list, remote filter and
 * callbacks are inherited unchanged.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GameDesign
{
	[System.Serializable]
	public class GDActionApplyProxiedState : GDActionApplyState
	{
	   [Tooltip("The object that applies the state")]
		[SerializeField] GDObjectSelectorSingle m_affectorObject;

		public override void Execute(ref GDContext context)
		{
			GDObject selectedAffectorObject = context.SelectObject(m_affectorObject);
			// With no affector, no objects are selected, so there is no list to release.
			if (selectedAffectorObject != null)
			{
				List<GDObject> selectedObjects = context.SelectObjects(m_affectedObject);

				GDContext selectedAffectorContext = selectedAffectorObject.Context;
				for (int i = 0; i < selectedObjects.Count; ++i)
				{
					GDObject affectedObject = selectedObjects[i];
					if (m_applyToRemoteObjects || affectedObject.IsLocallyControlled)
					{
						affectedObject.ActivateState(m_state, m_affectMode, ref selectedAffectorContext, m_onStateApplied, m_onStateStops);
					}
				}

				context.ReleaseSelectedObjects(selectedObjects);
			}
		}
	}
}
