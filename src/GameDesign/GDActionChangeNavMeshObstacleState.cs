/*
 * Turns every NavMeshObstacle on each selected object, and on its children, on or off. Carving
 * follows the same flag, so an enabled obstacle always carves and a disabled one never does.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GameDesign
{

    [System.Serializable]
	public class GDActionChangeNavMeshObstacleState : GDAction
	{
		[SerializeField]
		[Tooltip("The object to turn the NavMeshObstacles on or off for")]
		GDObjectSelectorAny m_affectedObject;
		[Tooltip("Should it carve")]
		[SerializeField] bool m_navMeshObstacleOn;

		public override void Execute(ref GDContext context)
		{
			List<GDObject> selectedObjects = context.SelectObjects(m_affectedObject);
			for (int i = 0; i < selectedObjects.Count; ++i)
			{
				GDObject affectedObject = selectedObjects[i];
				// Without includeInactive, Unity's GetComponentsInChildren skips obstacles on
				// inactive GameObjects, so those keep their old settings.
				UnityEngine.NavMeshObstacle[] affectedObstacles = affectedObject.GetComponentsInChildren<UnityEngine.NavMeshObstacle>();
				for (int j = 0; j < affectedObstacles.Length; j++)
				{
					affectedObstacles[j].enabled = m_navMeshObstacleOn;
					affectedObstacles[j].carving = m_navMeshObstacleOn;
				}

			}
			context.ReleaseSelectedObjects(selectedObjects);
		}
	}
}
