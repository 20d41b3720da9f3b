/*
 * Default Finished state: on entry it tells the level flow this entrant finished and turns on
 * DisableAbilities with itself as the actor, and on leave it turns that off. Leaving it is not
 * owner-controlled, so any instance may request the change and nothing is sent to peers; the
 * mode-specific Finished states change only that.
 */
using UnityEngine;

namespace GameDesign
{
    public class PlayerFlowStateDefaultFinished : PlayerFlowState, IGDModificationActor
    {
        public PlayerFlowStateDefaultFinished(PlayerFlow playerFlow)
            : base(playerFlow)
        {
        }

        /// <summary>
        /// Name and TypeName identify this state when it acts as the IGDModificationActor for
        /// DisableAbilities.
        /// </summary>
        public virtual string Name
        {
            get { return "PlayerFlowStateDefaultFinished"; }
        }

        public string TypeName
        {
            get { return "PlayerFlowState"; }
        }

        public override bool IsTransitionControlledByOwner()
        {
            return false;
        }

        public override void OnEnter(NetworkUtils.Reader activationParameters)
        {
            base.OnEnter(activationParameters);

            Gameplay.LevelFlow.Instance().NotifyEntrantFinished(m_entrant);

            if (m_entrant.Vehicle != null)
            {
                m_entrant.Vehicle.Modifications.EnableModification(GDModification.DisableAbilities, this);
            }
        }

        public override void OnLeave()
        {
            if (m_entrant.Vehicle != null)
            {
                m_entrant.Vehicle.Modifications.DisableModification(GDModification.DisableAbilities, this);
            }
        }
    }
}
