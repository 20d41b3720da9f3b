/*
 * Places an area shape around a chosen point and collects objects of the configured types inside
 * it, optionally narrowing them with a filter. It then runs one action array once, with the whole
 * list in context.Targets, and a second array once per found object, with that object as
 * CurrentTarget. The shape's position and direction are written into the shared m_AOE field before
 * each query, so earlier values stay in place when no centre object resolves. Targets and
 * CurrentTarget are saved first and restored at the end, so callers see them unchanged.
 */
using UnityEngine;
using System.Collections.Generic;
using Engine;

namespace GameDesign
{
    /// <summary>
    /// Finds targets according to the criteria set.
    /// For each found target, executes an action where 'CurrentTarget'
    /// is the found target.
    /// </summary>
	[System.Serializable]
	public class GDActionFindTargets : GDAction
	{
        /// <summary>
        /// The position to centre the find AOE on
        /// </summary>
        private enum EPosition
        {
            OnObject,
            CurrentPosition
        }

        [SerializeField]
        [Tooltip("The position to centre the AoE on. 'OnObject' uses the centre of the object specified below, 'Current Position' uses the current position as set in the context.")]
        private EPosition m_position;

        [SerializeField]
        [Tooltip("The object to centre the lookup AOE on, if OnObjects position is selected.")]
        private GDObjectSelectorSingle m_centerOn;

        [Tooltip("The direction of the AOE. Required if the AOE isn't a sphere.")]
        [SerializeField]
        private GDDirection m_direction;

        [Tooltip("The object to use in the findability tests")]
        [SerializeField]
        private GDObjectSelectorSingle m_referenceObject;

        [SerializeField]
        [Tooltip("Optional filter to filter out relevant targets.")]
        private GDObjectFilter m_filter;

        [Tooltip("The area that delimits where to look for targets")]
        [SerializeField]
        private GDShape m_AOE;

        [SerializeField]
        [EnumFlags]
        private GDObjectType m_objectTypes = GDObjectType.Vehicle | GDObjectType.Deployable;

        [SerializeField]
        [Tooltip("Called one time once the targets have been found. 'Targets' is populated with the found targets.")]
        [ExtendedArrayColour(0x9BDDDB)]
        private GDActionArray m_globalAction = new GDActionArray();

        [SerializeField]
        [ExtendedArrayColour(0x9BDDDB)]
        [Tooltip("Called for each found target. Use 'Current Target' in subsequent actions to access the current target.")]
        private GDActionArray m_actionOnEachTarget = new GDActionArray();
    

		public override void Execute(ref GDContext context)
        {
            // Saved before anything changes, because both action arrays run with Targets and
            // CurrentTarget overwritten by this action.
            var previousTargetList = context.Targets;
            var previousCurrentTarget = context.CurrentTarget;


            // Centerpoint
            if (m_position == EPosition.OnObject)
            {
                GDObject onObject = context.SelectObject(m_centerOn);
                if (onObject != null)
                {
                    // This writes into the action's own shape field, so if onObject is null the
                    // position and direction from the previous run are kept.
                    m_AOE.Position = onObject.CachedPosition;
                    m_AOE.Direction = onObject.CachedForward;
                }
            }
            else
            {
                m_AOE.Position = context.CurrentPosition;
                // Only a rotation that differs from default(Quaternion) replaces the direction;
                // otherwise the shape keeps its earlier direction.
                if(context.CurrentRotation != default(Quaternion))
                    m_AOE.Direction = context.CurrentRotation * Vector3.forward;
            }
            // A custom direction overrides whichever direction was set above, in either position
            // mode, but only when GetDirection reports that it has one.
            if (m_direction != null)
            {
                bool hasCustomDirection;
                Vector3 directionValue = m_direction.GetDirection(ref context, out hasCustomDirection);
                if (hasCustomDirection)
                    m_AOE.Direction = directionValue;
            }

            // Do the findings
            List<GDObject> findings = GDModule.Instance().AcquireGDObjectList(10);

            // The reference object is passed to the finder for its findability tests, and it is
            // null if the selector resolves nothing.
            GDObject referenceObject = context.SelectObject(m_referenceObject);
            GDObjectFinder.FindObjectsInShape(findings, m_AOE, m_objectTypes, null, referenceObject);

            // Apply filter, if any
            if (m_filter != null)
                m_filter.ApplyFilter(findings, ref context);

            // The pooled list, already filtered, becomes Targets, so the global actions see every
            // remaining finding at once.
            context.Targets = findings;

            // First execute global action
            m_globalAction.Execute(ref context);

            // Second the actions on each target
            for(int i = 0; i < findings.Count; ++i)
            {
                // Each pass overwrites CurrentTarget, so the per-target actions run one object at
                // a time in list order.
                context.CurrentTarget = findings[i];
                m_actionOnEachTarget.Execute(ref context);
            }

            // Returns the pooled list acquired above, and Targets is set back to the saved list on
            // the next lines.
            GDModule.Instance().ReleaseGDObjectList(findings);

            // Restored last, so any value the nested actions left in these fields is discarded.
            context.CurrentTarget = previousCurrentTarget;
            context.Targets = previousTargetList;
		}



        /// <summary>
        /// Unlike Execute, this always centres on m_centerOn and ignores the CurrentPosition mode;
        /// it also writes into m_AOE before drawing it.
        /// </summary>
        public override void DebugDraw(ref GDContext context)
        {
            base.DebugDraw(ref context);
            GDObject onObject = context.SelectObject(m_centerOn);
            if (onObject != null)
            {
                m_AOE.Position = onObject.CachedPosition;
                m_AOE.Direction = onObject.CachedForward;

                if (m_direction != null)
                {
                    bool hasCustomDirection;
                    Vector3 directionValue = m_direction.GetDirection(ref context, out hasCustomDirection);
                    if (hasCustomDirection)
                        m_AOE.Direction = directionValue;
                }
            }
            m_AOE.Draw();
		}
	}
}
