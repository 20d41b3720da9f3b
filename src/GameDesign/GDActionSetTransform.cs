/*
 * Moves each selected object to a new position, rotation and scale. The base transform comes
 * either from a chosen spawn object's cached transform or from the context's current position and
 * rotation. Optionally, the position is raised along the base's up axis using the target's bounds.
 * ApplyTransforms then runs, and the result is passed to ResetToTransform. The selected list is
 * released after all targets are handled.
 */
using System.Collections.Generic;
using Engine;
using UnityEngine;

namespace GameDesign
{
	public class GDActionSetTransform : GDPhysicalAction
	{
		private enum EDefaultPosition
		{
			OnObjects = 0,
			CurrentPosition,
		}

		[Tooltip("The object set the speed of")]
		[SerializeField]
		private GDObjectSelectorAny m_objectToMove;

		[Tooltip("The default position to move the object to. 'On Objects' uses the 'On Object' field below to select the positions. 'Current Position' represents the CurrentPosition value passed by down the hierarchy.")]
		[SerializeField]
		private EDefaultPosition m_defaultPosition = EDefaultPosition.OnObjects;

		[Tooltip("The target the object will be moved to, if 'Default Position' is set to 'On Object'.")]
		[SerializeField]
		private GDObjectSelectorSingle m_onObject;

		[Tooltip("The optional transform to apply to the object relative to the default position.")]
		[SerializeField]
		private GDTransform m_transform;

		[Tooltip("Whether to offset the respawn location with the object bounds")]
		[SerializeField]
		private bool m_useBounds = true;

		public override void Execute(ref GDContext context)
		{
			List<GDObject> targetObjects = context.SelectObjects(m_objectToMove);

			for (int i = 0; i < targetObjects.Count; ++i)
			{
				if (m_defaultPosition == EDefaultPosition.OnObjects)
				{
					// The spawn object is chosen again for each target. A target with no
					// spawn object is skipped.
					GDObject spawnPoint = context.SelectObject(m_onObject);
					if (spawnPoint == null)
					{
						continue;
					}

					// Copies the spawn object's cached position, rotation and scale as the
					// starting transform.
					GenericTransform spawn = new GenericTransform(spawnPoint.CachedPosition, spawnPoint.CachedRotation, spawnPoint.CachedScale);

					// Apply offset based on bounds
					if (m_useBounds)
					{
						Bounds bounds = targetObjects[i].Bounds;
						// Moves the position along the spawn's up axis by extents.y − center.y.
						// For example, extents.y 1 and center.y 0.2 move it up by 0.8.
						spawn.Position += spawn.Up * (bounds.extents.y - bounds.center.y);
					}

					ApplyTransforms(ref spawn, ref context);
					
					targetObjects[i].ResetToTransform(spawn, ref context);
				}
				else
				{
					// Uses the context's position and rotation, with unit scale, since this branch
					// has no spawn object to take a scale from.
					GenericTransform spawn = new GenericTransform(context.CurrentPosition, context.CurrentRotation, Vector3.one);

					// Apply offset based on bounds
					if (m_useBounds)
					{
						Bounds bounds = targetObjects[i].Bounds;
						spawn.Position += spawn.Up * (bounds.extents.y - bounds.center.y);
					}

					ApplyTransforms(ref spawn, ref context);

					targetObjects[i].ResetToTransform(spawn, ref context);
				}
			}

			context.ReleaseSelectedObjects(targetObjects);
		}

		/// <summary>
		/// When a GDTransform is set and resolves, its result replaces the whole transform passed
		/// in. That includes the default position and any bounds offset. When it does not resolve,
		/// the transform passes through unchanged.
		/// </summary>
		private void ApplyTransforms(ref GenericTransform transform, ref GDContext context)
		{
			if (m_transform != null)
			{
				bool found;
				GenericTransform transformApplied = m_transform.GetTransform(ref context, out found);
				if (found)
				{
					transform = transformApplied;
				}
			}
		}
	}
}
