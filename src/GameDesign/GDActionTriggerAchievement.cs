/*
 * Triggers an achievement monitor for the persona behind each selected object, passing an optional
 * bespoke achievement name as the parameter string. Objects without an owner, or owners without a
 * persona, are skipped.
 */
using System.Collections.Generic;
using Engine;
using Engine.Achievements;
using Player;
using UnityEngine;

namespace GameDesign
{
	public class GDActionTriggerAchievement : GDAction
	{
		[SerializeField]
		private AchievementMonitor m_monitorToTrigger;

		[SerializeField]
		private AssetReference m_bespokeAchievement;

		[SerializeField]
		private GDObjectSelectorAny m_onObject;

		public override void Execute(ref GDContext context)
		{
			List<GDObject> objects = context.SelectObjects(m_onObject);
			// Resolved once for all objects, and null when no bespoke reference is set.
			string bespokeAchievementId = (m_bespokeAchievement != null ? m_bespokeAchievement.ReferenceName : null);
			for (int i = 0; i < objects.Count; ++i)
			{
				GDObject obj = objects[i];
				var owner = obj.Context.Owner;
				if(null != owner)
				{
					Persona persona = owner.Persona;
					if(null != persona)
					{
						// Fires once per selected object, so two selected objects with the same
						// persona trigger it twice.
						AchievementSystem.Instance().Trigger(persona, m_monitorToTrigger, parameterString: bespokeAchievementId);
					}
				}
			}

			context.ReleaseSelectedObjects(objects);
		}
	}
}
