/*
 * Pushes each selected object away from one source point with an explosion-style force. The source
 * point is worked out once, before the loop, so all targets share it. It comes either from a
 * chosen object's cached centre or from the context's current position. During each push, the
 * context's CurrentObject is set to the target, so anything reading it sees that object. It is
 * restored after the loop, and then the selected list is handed back to the context.
 */
using System.Collections.Generic;
using Engine;
using UnityEngine;

namespace GameDesign
{

	public class GDActionExplosionPush : GDPhysicalAction
	{
		private enum ESourcePosition
		{
			Object = 0,
			CurrentPosition,
		}

		[SerializeField]
		[Tooltip("The source of the force, used to calculate the force direction.")]
		private ESourcePosition m_sourcePosition;

		[Tooltip("The object to use as the source of the force, if 'Source Position' is selected.")]
		[SerializeField]
		private GDObjectSelectorSingle m_sourceObject;

		[SerializeField]
		private float m_upwardsModifier = 0f;

		[SerializeField]
		private GDObjectSelectorAny m_objectToPush = GDObjectSelectorAny.CurrentTarget;

		[Tooltip("The force the object will be pushed with")]
		[SerializeField]
		private float m_force = 10f;

		[SerializeField]
		private float m_explosionRadius = 10f;

		public override void Execute(ref GDContext context)
		{
			List<GDObject> targetObjects = context.SelectObjects(m_objectToPush);
			GDObject prevCurrentObject = context.CurrentObject;

			// Stays at the world origin if the source object cannot be found, so targets are then
			// pushed away from (0,0,0).
			Vector3 sourcePosition = Vector3.zero;

			// Find the source position
			if(m_sourcePosition == ESourcePosition.Object)
			{
				GDObject sourceObject = context.SelectObject(m_sourceObject);
				if(sourceObject != null)
				{
					sourcePosition = sourceObject.CachedCentre;
				}
				else
				{
					Engine.DebugLog.LogWarningChannel("Design", "Could not find source position. Using 0");
				}
			}
			else
			{
				// Read before the loop changes CurrentObject, so every target uses the same source
				// point.
				sourcePosition = context.CurrentPosition;
			}

			for (int i = 0; i < targetObjects.Count; ++i)
			{
				GDObject targetObj = targetObjects[i];
				if(targetObj == null)
					continue;

				GDObjectCategory categ = targetObj.GetObjectCategory();

				// Change the 'current' object while calculate the explosion force
				context.CurrentObject = targetObj;

				// Physical objects get ForceMode.Impulse, which Unity scales by mass. Every other
				// category gets ForceMode.VelocityChange, which Unity applies without regard to
				// mass.
				if (categ == GDObjectCategory.PhysicalObject)
					targetObj.AddExplosionForce(m_force, sourcePosition, m_explosionRadius, m_upwardsModifier, ForceMode.Impulse, ref context);
				else
					targetObj.AddExplosionForce(m_force, sourcePosition, m_explosionRadius, m_upwardsModifier, ForceMode.VelocityChange, ref context);
			}

			// Restore 'CurrentObject'
			context.CurrentObject = prevCurrentObject;

			context.ReleaseSelectedObjects(targetObjects);
		}
	}

}
