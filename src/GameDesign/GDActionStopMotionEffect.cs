/*
 * Stops a camera shake and a pad rumble on each selected object. Each effect is optional, and an
 * unset one is skipped. All shakes are stopped before any rumble.
 */
using System.Collections.Generic;
using Engine;
using Game;
using UnityEngine;

namespace GameDesign
{
	public class GDActionStopMotionEffect : GDAction
	{
		[SerializeField]
		[Tooltip("The object to play the FX on")]
		protected GDObjectSelectorAny m_onObject;

		[SerializeField]
		protected CameraShakeEffect m_cameraShake;

		[SerializeField]
		protected PadRumbleEffect m_padRumble;

		public override void Execute(ref GDContext context)
		{
			List<GDObject> targetObjects = context.SelectObjects(m_onObject);

			// An unset camera shake or pad rumble skips only its own loop; the objects are still
			// selected and released.
			if(m_cameraShake != null)
			{
				GDObject obj;
				for(int i = 0; i < targetObjects.Count; ++i)
				{
					obj = targetObjects[i];
					obj.StopCameraShake(m_cameraShake, ref context);
				}
			}

			if(m_padRumble != null)
			{
				GDObject obj;
				for(int i = 0; i < targetObjects.Count; ++i)
				{
					obj = targetObjects[i];
					obj.StopPadRumble(m_padRumble, ref context);
				}
			}

			context.ReleaseSelectedObjects(targetObjects);
		}
	}
}
