using UnityEngine;
using AI;

namespace GameDesign
{
    /// <summary>
    /// Class responsible for the protection of a flag. Weapons can be used here
    /// </summary>
    public class AILocomotionStateProtectFlag : AILocomotionStateNavigating
    {
        // Default amount of time the ai will wander around the flag
        private const float c_defaultWanderRange = 100.0f;

        /// <summary>
        /// Set by Setup. PickWaypointFromDefensiveWaypoints reads it without a null check, so Setup
        /// must run before any waypoint is picked.
        /// </summary>
        AI.FlagInformation m_flagToProtect = null;

        public AILocomotionStateProtectFlag(VehicleAILogicBattle ai) : base(ai)
        {
        }

        public void Setup(AI.FlagInformation flagToProtect, float sitAtDestinationTime = 0.0f)
        {
            // NavigationSetup runs first because it clears the path and hits that picking a
            // waypoint then fills in.
            NavigationSetup(sitAtDestinationTime);
            m_flagToProtect = flagToProtect;

            PickWaypointFromDefensiveWaypoints();
        }

        // Destination has been reached for this state
        public override void OnNavigationComplete()
        {
            // Arriving never leaves this state; a new guard point is picked instead of going idle.
            PickWaypointFromDefensiveWaypoints();
        }

        // Picks a waypoint from the defensive waypoints for the flag, otherwise fall back to wandering randomly around it
        public void PickWaypointFromDefensiveWaypoints()
        {
            // A null or empty waypoint list, or no waypoint chosen, falls back to a random point
            // within 100 units of the flag root.
            if (m_flagToProtect.DefensiveWaypoints != null && m_flagToProtect.DefensiveWaypoints.Length > 0)
            {
                Engine.AIWaypointComponent chosenWaypoint = AI.Potentials.GetWaypointPotential(m_ai.Vehicle, m_flagToProtect.DefensiveWaypoints);
                if (chosenWaypoint != null)
                {
                    SetTarget(null, chosenWaypoint.PointOnNavMesh.position);
                    // Cleared to null on both fallbacks, so it only names a waypoint that was
                    // actually chosen.
                    m_ai.LastUsedWaypoint = chosenWaypoint;
                    // Forced so the new guard point is routed to at once rather than after the
                    // interval.
                    CalculatePathToLocation(TargetLocation, true);
                }
                else
                {
                    GotoPointInRadius(m_flagToProtect.RootObject.transform, c_defaultWanderRange);
                    m_ai.LastUsedWaypoint = null;
                }
            }
            else
            {
                GotoPointInRadius(m_flagToProtect.RootObject.transform, c_defaultWanderRange);
                m_ai.LastUsedWaypoint = null;
            }
        }
    }
}
