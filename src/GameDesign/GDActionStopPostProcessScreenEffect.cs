/*
 * Stops one post-process screen effect on each selected object. When no effect is set, the objects
 * are still selected and released, but nothing is stopped.
 */
using System.Collections.Generic;
using Engine;
using Game;
using UnityEngine;

namespace GameDesign
{
	public class GDActionStopPostProcessScreenEffect : GDAction
	{
		[SerializeField]
		[Tooltip("The object to play the FX on")]
		protected GDObjectSelectorAny m_onObject;

		[SerializeField]
		protected PostProcessScreenEffect m_postProcessScreenEffect;

		public override void Execute(ref GDContext context)
		{
			List<GDObject> targetObjects = context.SelectObjects(m_onObject);

			if(m_postProcessScreenEffect != null)
			{
				GDObject obj;
				for(int i = 0; i < targetObjects.Count; ++i)
				{
					obj = targetObjects[i];
					obj.StopPostProcessScreenEffect(m_postProcessScreenEffect, ref context);
				}
			}

			context.ReleaseSelectedObjects(targetObjects);
		}
	}
}
