using System.Collections.Generic;
using UnityEngine;

namespace GameDesign
{

	/// <summary>
	/// Sets the speed of each selected object with the chosen mode.
	/// </summary>
	public class GDActionSetSpeed : GDPhysicalAction
	{
		[Tooltip("The speed the object will be set to")]
		[SerializeField]
		private float m_speed;

		[SerializeField]
		private GDChangeSpeedMode m_mode;

		[Tooltip("The object set the speed of")]
		[SerializeField]
		private GDObjectSelectorAny m_objectToPush = GDObjectSelectorAny.CurrentTarget;

		public override void Execute(ref GDContext context)
		{
			List<GDObject> targetObjects = context.SelectObjects(m_objectToPush);
			
			for (int i = 0; i < targetObjects.Count; ++i)
			{
				// Saved and restored on each pass, so the caller's aggressor is back in place
				// after every call.
				GDObject prevCurrentAggressor = context.CurrentAggressor;

				// CurrentAggressor changed to context.self only because othwise the impulse is only applied if
				// it is the player hitting the object.
				context.CurrentAggressor = context.Self;

				targetObjects[i].SetSpeed(m_speed, m_mode, false, ref context);

				// Restore 'CurrentAggressor'
				context.CurrentAggressor = prevCurrentAggressor;
			}

			context.ReleaseSelectedObjects(targetObjects);
		}

	}

}
