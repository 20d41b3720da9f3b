/*
 * For each selected object that is a GDContraptionObject, activates or deactivates every
 * OffMeshLink on it and its children, and sets their cost override. Selected objects of any other
 * type are ignored.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GameDesign
{

	[System.Serializable]
	public class GDActionChangeOffMeshLinksState : GDAction
	{
		[SerializeField]
		[Tooltip("The object to turn the NavMeshObstacles on or off for")]
		GDObjectSelectorAny m_affectedObject;
		[Tooltip("Should they be available")]
		[SerializeField] bool m_navMeshLinksOn;
		[SerializeField]
		[Tooltip("New Cost Override")]
		float m_newCostOverride = -1.0f;
		

		public override void Execute(ref GDContext context)
		{
			List<GDObject> selectedObjects = context.SelectObjects(m_affectedObject);
			for (int i = 0; i < selectedObjects.Count; ++i)
			{
				GDContraptionObject affectedObject = selectedObjects[i] as GDContraptionObject;
				if (affectedObject != null)
				{
					UnityEngine.OffMeshLink[] affectedOffMeshLinks = affectedObject.GetComponentsInChildren<UnityEngine.OffMeshLink>();
					for (int j = 0; j < affectedOffMeshLinks.Length; j++)
					{
						affectedOffMeshLinks[j].activated = m_navMeshLinksOn;
						affectedOffMeshLinks[j].costOverride = m_newCostOverride;
					}
				}

				
			}
			context.ReleaseSelectedObjects(selectedObjects);
		}




		void OnInspectorGUI()
		{


		}
	}
}
