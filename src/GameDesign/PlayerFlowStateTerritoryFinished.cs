/*
 * Finished state for the territory flow that keeps the default finished behaviour but marks its
 * transitions as owner-controlled.
 */
using UnityEngine;

namespace GameDesign
{
    public class PlayerFlowStateTerritoryFinished : PlayerFlowStateDefaultFinished
    {
        public PlayerFlowStateTerritoryFinished( PlayerFlow playerFlow ) : base( playerFlow )
        {
        }

        public override bool IsTransitionControlledByOwner()
        {
            return true;
        }
    }
}
