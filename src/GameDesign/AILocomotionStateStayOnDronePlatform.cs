/*
 * Keeps a vehicle parked on a platform described by a box collider, even while the platform moves.
 * Setup stores the collider, arranges a return to the previous state and blocks overwriting. Enter
 * then picks a point inside the shrunken collider bounds and saves it in the collider's local
 * space. Each Update turns that point back into world space, so the destination follows the
 * platform. Setup must come before Enter, because UpdateDestination reads m_collider.
 */
using System.Collections.Generic;
using UnityEngine;
namespace GameDesign
{
    public class AILocomotionStateStayOnDronePlatform : AILocomotionStateNavigating
    {
        private BoxCollider m_collider;
        /// <summary>
        /// Stored in local space so the destination moves and rotates with the collider's
        /// transform.
        /// </summary>
        private Vector3 m_localTargetLocation;

        //-------------------------------------------------------------------------
        public AILocomotionStateStayOnDronePlatform(VehicleAILogicBattle ai) : base(ai)
        {
        }

        //-------------------------------------------------------------------------
        public void Setup(BoxCollider platformCollider, AIState previousLocomtionState)
        {
            m_collider = platformCollider;
            PreviousAIState = previousLocomtionState;
            RevertToPreviousAIState = true;
            CanStateBeOverwritten = false;
            m_localTargetLocation = Vector3.zero;
            // A tighter arrival radius: 40% of the default.
            WaypointRadius = DefaultWaypointRadius / 2.5f;
        }

        //-------------------------------------------------------------------------
        public override void Enter()
        {
            base.Enter();
            UpdateDestination();
        }

        //-------------------------------------------------------------------------
        public override void Exit()
        {
            base.Exit();
            CurrentOffMeshLink = null;
        }

        //-------------------------------------------------------------------------
        public override void Update()
        {
            SetTarget(null, m_collider.transform.TransformPoint(m_localTargetLocation));
            CurrentOffMeshLink = null;
            base.Update();
        }

        //-------------------------------------------------------------------------
        public override void OnNavigationComplete()
        {
            // Arriving only stops the vehicle, so the state stays active until something else
            // replaces it.
            m_ai.StopVehicle(true);
        }

        //-------------------------------------------------------------------------
        public void UpdateDestination()
        {
            Bounds b = m_collider.bounds;
            // A negative Expand shrinks the box about its centre by three quarters of its size; a
            // world-space size of 8 becomes 2.
            b.Expand(-(b.size * 0.75f));
            GotoPointInBounds(m_collider.transform, b, false);
            // Converts the target location set by GotoPointInBounds into collider-local space for
            // Update to reuse.
            m_localTargetLocation = m_collider.transform.InverseTransformPoint(TargetLocation);
        }

        //-------------------------------------------------------------------------
        public override void GetDebugStateInfo(ref List<string> debugStrings)
        {
            base.GetDebugStateInfo(ref debugStrings);
        }
    }
}
