/*
 * Gives the owner vehicle's AI a capture-the-flag role, then nudges its team toward having one
 * more defender than attackers. If defenders minus attackers is not exactly one after the change,
 * one teammate is switched: to offense when defenders lead by two or more, otherwise to defense.
 * The teammate nearest the reference flag is chosen, skipping those already in the target role or
 * carrying the objective. A StatusOfFlags request is then posted for that vehicle.
 */
using AI;
using System.Collections.Generic;
using UnityEngine;

namespace GameDesign
{
    [System.Serializable]
    public class GDActionSetCTFRole : GDAction
    {
        /// <summary>
        /// Squared, so it can be compared with sqrMagnitude without a square root: 150 units
        /// becomes 22500.
        /// </summary>
        const float c_nearObjectiveRadiusSqr = 150f * 150f;

        [SerializeField]
        AIManager.CTFRole m_roleToApply = AIManager.CTFRole.Neutral;

        public GDActionSetCTFRole() { }

        public override void Execute(ref GDContext context)
        {
            GDVehicleObject vehicle = context.OwnerVehicle;

            AIManager aiManager = AIManager.Instance();

            if (aiManager.GameMode != Gameplay.EGameMode.CaptureTheFlag ||
                vehicle.VehicleAI.CTFRole == m_roleToApply)
            {
                // Nothing happens outside capture the flag, or when the vehicle already holds the
                // role, so no rebalance runs in either case.
                return;
            }

            vehicle.VehicleAI.CTFRole = m_roleToApply;

            int defensiveRoles = 0;
            int offensiveRoles = 0;
            int neutralRoles = 0;

            aiManager.GetRolesCountForTeam(vehicle.Team.ID, out offensiveRoles, out defensiveRoles, out neutralRoles);

            // Example: 3 defenders and 2 attackers give a difference of 1, the target, so no
            // teammate changes.
            if ((defensiveRoles - offensiveRoles) == 1)
            {
                //we have the number of roles we want
                return;
            }

            List<GDVehicleObject> teamMembers = aiManager.GetTeamMembers(vehicle.Team.ID, true);

            FlagInformation closestFlagInformation = AIManager.Instance().GetFlagInformationForVehicle(vehicle, true);
            FlagInformation farthestFlagInformation = null;

            GDVehicleObject switchingVehicle = null;
            // Starts at the maximum so the first eligible teammate is always taken.
            float distanceSqr = float.MaxValue;
            AIManager.CTFRole roleToApply = AIManager.CTFRole.Neutral;
            // More than one extra defender pushes one teammate to offense toward the closest flag;
            // otherwise one teammate defends, measured from the other flag.
            if (defensiveRoles > offensiveRoles)
            {
                roleToApply = AIManager.CTFRole.Offensive;
                farthestFlagInformation = closestFlagInformation;
            }
            else
            {
                roleToApply = AIManager.CTFRole.Defensive;
                farthestFlagInformation = AIManager.Instance().GetFlagInformationForVehicle(vehicle, false);
            }

            for (int i = 0; i < teamMembers.Count; ++i)
            {
                if (teamMembers[i].VehicleAI.CTFRole == roleToApply ||
                    AIManager.Instance().IsVehicleCarryingObjective(teamMembers[i]))
                {
                    continue;
                }

                // This check only matters when switching someone to defense, because attackers are
                // already skipped when the target role is offensive. An attacker within 150 units
                // of the closest flag keeps attacking.
                if (teamMembers[i].VehicleAI.CTFRole == AIManager.CTFRole.Offensive)
                {
                    if ((closestFlagInformation.Flag.transform.position - teamMembers[i].transform.position).sqrMagnitude < c_nearObjectiveRadiusSqr)
                    {
                        continue;
                    }
                }

                float distanceFlagAndVehicleSqr = (farthestFlagInformation.Flag.transform.position - teamMembers[i].transform.position).sqrMagnitude;
                if (distanceFlagAndVehicleSqr < distanceSqr)
                {
                    switchingVehicle = teamMembers[i];
                    distanceSqr = distanceFlagAndVehicleSqr;
                }
            }

            if (switchingVehicle != null)
            {
                switchingVehicle.VehicleAI.CTFRole = roleToApply;
                //ask for an objective change
                AIManager.Instance().Blackboard.PostRequest(switchingVehicle, Blackboard.ERequestType.StatusOfFlags);
            }
        }
    }
}
