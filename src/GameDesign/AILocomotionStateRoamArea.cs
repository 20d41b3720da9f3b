/*
 * Keeps a battle AI vehicle roaming inside an area tied to a transform, either a box or a circle.
 * The Setup overload that is called picks the shape: the bounds overload stores a halved box, and
 * the radius overload clears the box and stores a radius of at least 7. Each time a destination is
 * reached, OnNavigationComplete picks a new point of the same shape, so the vehicle keeps moving.
 * Setup must run before OnNavigationComplete or GetDebugStateInfo, because with both fields null,
 * reading m_areaRadius.Value throws.
 */
using System.Collections.Generic;
using UnityEngine;
namespace GameDesign
{
    //-------------------------------------------------------------------------
    public class AILocomotionStateRoamArea : AILocomotionStateNavigating
    {
        private const int c_maxAttempts = 5;
        /// <summary>
        /// The radius overload raises anything below this value to it; a requested radius of 3
        /// becomes 7.
        /// </summary>
        private const float c_minimumRadius = 7f;
        /// <summary>
        /// A non-null value selects box mode everywhere in this class, and null selects radius
        /// mode.
        /// </summary>
        private Bounds? m_areaBounds;
        private float? m_areaRadius;
        private Transform m_areaTransform;

        //-------------------------------------------------------------------------
        public AILocomotionStateRoamArea(VehicleAILogicBattle ai) : base(ai)
        {
        }

        //-------------------------------------------------------------------------
        public Bounds? AreaBounds
        {
            get { return m_areaBounds; }
        }

        //-------------------------------------------------------------------------
        public float? AreaRadius
        {
            get { return m_areaRadius; }
        }

        //-------------------------------------------------------------------------
        public void Setup(
            Transform areaTransform,
            Bounds bounds,
            float sitAtDestinationTime = 0f)
        {
            m_areaRadius = 0f;
            NavigationSetup(sitAtDestinationTime);
            m_areaTransform = areaTransform;

            // Unity derives extents from size, so a box of size 20x4x20 becomes 10x2x10 with
            // extents 5x1x5.
            bounds.size *= 0.5f;
            m_areaBounds = new Bounds(bounds.center, bounds.size);
            // Starts roaming at once by picking the first destination from the halved box.
            GotoPointInBounds(m_areaTransform, m_areaBounds.Value, false);
        }

        //-------------------------------------------------------------------------
        public void Setup(
            Transform areaTransform,
            float radius,
            float sitAtDestinationTime = 0f)
        {
            NavigationSetup(sitAtDestinationTime);
            m_areaTransform = areaTransform;

            // Clearing the box is what switches OnNavigationComplete and the debug output to
            // radius mode.
            m_areaBounds = null;
            if (radius < c_minimumRadius)
            {
                m_areaRadius = c_minimumRadius;
            }
            else
            {
                m_areaRadius = radius;
            }
            GotoPointInRadius(m_areaTransform, m_areaRadius.Value);
        }

        //-------------------------------------------------------------------------
        public override void OnNavigationComplete()
        {
            // Arriving at a destination picks another point of the same shape, so roaming never
            // ends from inside this state.
            if (m_areaBounds != null)
            {
                GotoPointInBounds(m_areaTransform, m_areaBounds.Value, false);
            }
            else
            {
                GotoPointInRadius(m_areaTransform, m_areaRadius.Value);
            }
        }

        //-------------------------------------------------------------------------
        public override void GetDebugStateInfo(ref List<string> debugStrings)
        {
            base.GetDebugStateInfo(ref debugStrings);
            if (m_areaBounds != null)
            {
                // The extents printed below are half of the size stored by Setup.
                debugStrings.Add("Roaming Area Loc: X=" + m_areaBounds.Value.center.x + " Y=" + m_areaBounds.Value.center.y + " Z=" + m_areaBounds.Value.center.z);
                debugStrings.Add("Roaming Area Ext: X=" + m_areaBounds.Value.extents.x + " Y=" + m_areaBounds.Value.extents.y + " Z=" + m_areaBounds.Value.extents.z);
            }
            else
            {
                debugStrings.Add("Roaming Area Radius: " + m_areaRadius.Value);
            }
        }
    }
}
