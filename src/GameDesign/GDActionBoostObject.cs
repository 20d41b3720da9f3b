/*
 * Boosts each selected object with a boost pad taken from the context's linked objects at the
 * configured index.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GameDesign
{
	public class GDActionBoostObject : GDAction
	{
		[SerializeField] int m_boostPadLinkedObjectIndex;
		[Tooltip("The object to boost")]
		[SerializeField] GDObjectSelectorAny m_objectToBoost = GDObjectSelectorAny.CurrentObject;

		public override void Execute(ref GDContext context)
		{
			GDBoostPad boostPad = null;

			if (context.LinkedObjects != null && context.LinkedObjects.Count > m_boostPadLinkedObjectIndex)
			{
				boostPad = context.LinkedObjects[m_boostPadLinkedObjectIndex] as GDBoostPad;
			}

			// Returns before selecting anything when the linked list is missing, too short, or
			// holds something other than a GDBoostPad at that index, so no selection list needs
			// releasing.
			if (boostPad == null)
			{
				return;
			}

			List<GDObject> selectedObjets = context.SelectObjects(m_objectToBoost);
			for (int i = 0; i < selectedObjets.Count; ++i)
			{
				GDObject objectBeingBoosted = selectedObjets[i];
				boostPad.BoostObject(objectBeingBoosted);
			}
			context.ReleaseSelectedObjects(selectedObjets);
		}
	}
}
