/*
 * Finds a scene object by name and sets route weights on its spline decision component: routes
 * tagged in m_blockedRoutes get weight 0 and routes tagged in m_openedRoutes get 1. Opened routes
 * are applied second, so a tag listed in both ends at 1. A missing object or component does
 * nothing.
 */
using UnityEngine;

namespace GameDesign
{
    [System.Serializable]
	public class GDActionChangeSplineDecision : GDAction
	{
		[SerializeField]
		public string m_decisionName; //GameObject to find
		[SerializeField]
		public string[] m_blockedRoutes;
		[SerializeField]
		public string[] m_openedRoutes;

		public override void Execute(ref GDContext context)
		{

			GameObject decisionTransform = GameObject.Find(m_decisionName);
			if(decisionTransform != null)
			{
				Engine.SplineDecisionComponent splineDecision = decisionTransform.GetComponent<Engine.SplineDecisionComponent>();
				if(splineDecision != null)
				{
					foreach(string tag in m_blockedRoutes)
						splineDecision.AlterWeightsOnSplinesWithRouteTag(tag, 0.0f);

					foreach(string tag in m_openedRoutes)
						splineDecision.AlterWeightsOnSplinesWithRouteTag(tag, 1.0f);
				}
			}
		}
	}
}
