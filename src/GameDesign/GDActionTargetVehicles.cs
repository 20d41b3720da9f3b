/*
 * Finds vehicles inside an area shape and runs actions on them. First the shape is placed and
 * aimed from an object, or from the context's position and rotation. An optional direction asset
 * can then override the aim. Vehicles inside the shape are collected into a list borrowed from
 * GDModule and optionally filtered. The global actions run once with context.Targets set to that
 * list. The per-target actions then run once for each found target, with CurrentTarget set to it.
 * Finally the list is returned and Targets and CurrentTarget are restored.
 */
using System.Collections.Generic;
using Engine;
using UnityEngine;

namespace GameDesign
{
	[System.Serializable]
	public class GDActionTargetVehicles : GDAction
	{
		private enum EPosition
		{
			OnObject,
			CurrentPosition,
		}
	
		[SerializeField]
		[Tooltip("The position to centre the AoE on. 'OnObject' uses the centre of the object specified below, 'Current Position' uses the current position as set in the context.")]
		private EPosition m_position;
	
		[SerializeField]
		[Tooltip("The object to centre the lookup AOE on, if OnObjects position is selected.")]
		private GDObjectSelectorSingle m_centerOn;

		[SerializeField]
		[Tooltip("The direction of the AOE. Required if the AOE isn't a sphere.")]
		private GDDirection m_direction = null;		

		[Tooltip("The object to use in the findability tests")]
		[SerializeField]
		private GDObjectSelectorSingle m_referenceObject;

		[SerializeField]
		[Tooltip("Optional filter to filter out relevant targets.")]
		private GDObjectFilter m_filter;

		[Tooltip("The area that delimits where to look for targets")]
		[SerializeField]
		private GDShape m_AOE = default(GDShape);

		[SerializeField]
		[Tooltip("Called one time once the targets have been found. 'Targets' is populated with the found targets.")]
		[ExtendedArrayColour(0x9BDDDB)]
		private GDActionArray m_globalAction = new GDActionArray();

		[SerializeField]
		[Tooltip("Called for each found target. Use 'Current Target' in subsequent actions to access the current target.")]
		[ExtendedArrayColour(0x9BDDDB)]
		private GDActionArray m_actionOnEachTarget = new GDActionArray();

		public override void Execute(ref GDContext context)
		{
			// Saved so nested actions can change Targets and CurrentTarget freely; both are put
			// back at the end.
			List<GDObject> prevTargets = context.Targets;
			GDObject prevCurrentTarget = context.CurrentTarget;

			if(m_position == EPosition.OnObject)
			{
				GDObject centerOnObject = context.SelectObject(m_centerOn);
				if(centerOnObject != null)
				{
					m_AOE.Position = centerOnObject.CachedPosition;
					m_AOE.Direction = centerOnObject.CachedForward;
				}
				else
				{
					// On failure, the shape keeps the position and direction it already holds from
					// earlier calls or its serialised value.
					Engine.DebugLog.LogWarningChannel("Design", "GD Action : " + name + " Could not Find 'Center On' Object with, reverting to default");
				}
			}
			else
			{
				m_AOE.Position = context.CurrentPosition;
				// Update aoe direction
				if(context.CurrentRotation != default(Quaternion))
				{
					m_AOE.Direction = context.CurrentRotation * Vector3.forward;
				}
			}
			// Runs after both placement branches, so a found direction replaces the object's
			// forward or the rotation-based direction.
			if(m_direction != null)
			{
				bool found;
				Vector3 aoeDir = m_direction.GetDirection(ref context, out found);
				if(found)
					m_AOE.Direction = aoeDir;
			}
		
			GDModule module = GDModule.Instance();
			// Borrowed from the module with a starting size of 10, and returned to it once both
			// action lists have run.
			List<GDObject> currTargets = module.AcquireGDObjectList(10);
			GDObject referenceObject = context.SelectObject(m_referenceObject);

			GDObjectFinder.FindVehiclesInShape(currTargets, m_AOE, null, referenceObject);

			if(m_filter != null)
			{
				m_filter.ApplyFilter(currTargets, ref context);
			}
		
			// Run global action
			context.Targets = currTargets;
			m_globalAction.Execute(ref context);

			for(int i = 0; i < currTargets.Count; ++i)
			{
				context.CurrentTarget = currTargets[i];
				m_actionOnEachTarget.Execute(ref context);
			}
			// Returned before context.Targets is restored, so no action can run against the list
			// after this point.
			module.ReleaseGDObjectList(currTargets);
			context.CurrentTarget = prevCurrentTarget;
			context.Targets = prevTargets;
		}
	
		public override void DebugDraw(ref GDContext context)
		{
			base.DebugDraw(ref context);
			// Debug drawing places the shape on the 'Center On' object only, whatever position
			// mode is set.
			GDObject centerOnObject = context.SelectObject(m_centerOn);
			if(centerOnObject != null)
			{
				m_AOE.Position = centerOnObject.CachedPosition;
				m_AOE.Direction = centerOnObject.CachedForward;
			}

			m_AOE.Draw();
		}
	
	}
}
