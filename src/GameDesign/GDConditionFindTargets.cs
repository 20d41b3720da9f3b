/*
 * Finds objects in an area and evaluates two condition arrays against them, combining the results
 * with And or Or. The shape is positioned from the centre object and optional direction, filled
 * through GDObjectFinder into a pooled list, and then filtered. During evaluation context.Targets
 * points at that list, and context.CurrentTarget is set to each element in turn while the
 * per-target array runs. Both fields are restored to their earlier values before returning, so
 * callers see their context unchanged. DebugDraw positions and draws the shape, then forwards to
 * the filter and both condition arrays.
 */
using System.Collections.Generic;

using Engine;
using UnityEngine;

namespace GameDesign
{
	public class GDConditionFindTargets : GDCondition
	{
	    [SerializeField]
	    [Tooltip("The object to centre the lookup AOE on.")]
		private GDObjectSelectorSingle m_centerOn;
        [Tooltip("The direction of the AOE. Required if the AOE isn't a sphere.")]
        [SerializeField]
        private GDDirection m_direction;
		[SerializeField]
		[Tooltip("The object to use in the findability tests")]
		private GDObjectSelectorSingle m_referenceObject;
        [Tooltip("Optional filter to filter out relevant targets.")]
        [SerializeField]
        private GDObjectFilter m_filter;
	    [Tooltip("The area that delimits where to look for targets")]
		[SerializeField]
		private GDShape m_AOE = new GDShape();

	   [EnumFlags]
	   [SerializeField]
	   private GDObjectType m_objectTypes = GDObjectType.Vehicle | GDObjectType.Deployable;

		/// <summary>
		/// Chooses how the global result and the per-target results combine.
		/// </summary>
		public enum Operator
		{
			And,
			Or
		}
		[ExtendedArrayColour(0xFFFACC)]
		[SerializeField]
		private GDConditionArray m_globalCondition = new GDConditionArray(0);
		[SerializeField]
		private Operator m_operator = Operator.Or;
		[ExtendedArrayColour(0xFFFACC)]
		[SerializeField]
		private GDConditionArray m_conditionForEachTarget = new GDConditionArray(0);

		public GDConditionFindTargets()
		{
        
		}

	    public override bool IsFulfilledInternal(ref GDContext context)
		{
			// Nested conditions read Targets and CurrentTarget, so the caller's values are saved
			// here and put back at the end.
			List<GDObject> previousTargets = context.Targets;
			GDObject previousCurrentTarget = context.CurrentTarget;

			GDObject centerOnObject = context.SelectObject(m_centerOn);
			if (centerOnObject != null)
			{
				m_AOE.Position = centerOnObject.CachedPosition;
				m_AOE.Direction = centerOnObject.CachedForward;
			}
			else
			{
			}
			if (m_direction != null)
			{
				bool valid = false;
				Vector3 direction = m_direction.GetDirection(ref context, out valid);
				if (valid)
				{
					m_AOE.Direction = direction;
				}
			}
			GDModule module = GDModule.Instance();
			var targets = module.AcquireGDObjectList(10);
			
			GDObject referenceObject = context.SelectObject(m_referenceObject);
			
			GDObjectFinder.FindObjectsInShape(targets, m_AOE, m_objectTypes, filter: null, referenceObject: referenceObject);
			
			if (m_filter != null)
			{
				m_filter.ApplyFilter(targets, ref context);
			}
			// The global array sees the whole filtered list through context.Targets.
			context.Targets = targets;


			bool result = false;
			// Or: a passing global array decides at once. Otherwise the first target that passes
			// the per-target array gives true. With no targets and a failing global array the
			// result is false.
			if (m_operator == Operator.Or)
		    {
				// check the global condition first since if it's "Or"-ed, then we can just return
				if (m_globalCondition.AreFulfilled(ref context) == true)
				{
					result = true;
				}
				else
				{
					for (int i = 0; i < targets.Count; ++i)
					{
						context.CurrentTarget = targets[i];
						if (m_conditionForEachTarget.AreFulfilled(ref context) == true)
						{

							result = true;
							break;
						}
					}
				}
			}
		    else
		    {
				// And: the global array must pass, and so must every target. With zero targets the
				// loop does not run, so a passing global array alone gives true.
				result = true;
				if (m_globalCondition.AreFulfilled(ref context) == false)
				{
					result = false;
				}
				else
				{
					for (int i = 0; i < targets.Count; ++i)
					{
						context.CurrentTarget = targets[i];
						if (m_conditionForEachTarget.AreFulfilled(ref context) == false)
						{
							result = false;
							break;
						}
					}
				}
            }


			// Released only after every condition has run, because the conditions read this list
			// through context.Targets.
			module.ReleaseGDObjectList(targets);

			context.CurrentTarget = previousCurrentTarget;
			context.Targets = previousTargets;
			
			return result;
		}

        /// <summary>
        /// The shape is repositioned the same way as in IsFulfilledInternal, so the drawing matches
        /// the last query area.
        /// </summary>
        public override void DebugDraw(ref GDContext context)
        {
            base.DebugDraw(ref context);
            GDObject centerOnObject = context.SelectObject(m_centerOn);
            if (centerOnObject != null)
			{
				m_AOE.Position = centerOnObject.CachedPosition;
				m_AOE.Direction = centerOnObject.CachedForward;
			}
			if (m_direction != null)
			{
				bool valid = false;
				Vector3 direction = m_direction.GetDirection(ref context, out valid);
				if (valid)
				{
					m_AOE.Direction = direction;
				}
			}

			m_AOE.Draw();

			if (m_filter != null)
			{
				m_filter.DebugDraw(ref context);
			}

			if (m_globalCondition != null)
			{
				m_globalCondition.DebugDraw(ref context);
			}
			if (m_conditionForEachTarget != null)
			{
				m_conditionForEachTarget.DebugDraw(ref context);
			}
        }
    }
}
