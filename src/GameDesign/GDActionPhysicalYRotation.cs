/*
 * Spins each selected object about the world up axis with a fixed amount and force mode. Each
 * target is made the context's CurrentObject during its call. The earlier CurrentObject is
 * restored afterwards, before the list is released.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GameDesign
{
	public class GDActionPhysicalYRotation : GDPhysicalAction
	{
		[SerializeField]
		private ForceMode m_forceMode;

		[Tooltip("The force the object will be rotated with")]
		[SerializeField]
		private float m_force = 10f;

		[SerializeField]
		[Tooltip("The object to rotate")]
		private GDObjectSelectorAny m_objectToRotate = GDObjectSelectorAny.CurrentTarget;

		public override void Execute(ref GDContext context)
		{
			List<GDObject> targetObjects = context.SelectObjects(m_objectToRotate);
			GDObject prevCurrentObject = context.CurrentObject;
			
			for(int i = 0; i < targetObjects.Count; ++i)
			{
				context.CurrentObject = targetObjects[i];
				// Vector3.up * m_force gives (0, m_force, 0), so the sign of m_force sets the spin
				// direction about Y.
				targetObjects[i].PhysicalRotation(Vector3.up * m_force, m_forceMode, ref context);
			}

			// Restore 'CurrentObject'
			context.CurrentObject = prevCurrentObject;
			context.ReleaseSelectedObjects(targetObjects);
		}
	}
}
