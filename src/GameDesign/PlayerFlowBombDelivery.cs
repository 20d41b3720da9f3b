/*
 * Arena flow for bomb delivery, pairing the default Init and StartingBlocks states with its own
 * Playing and Finished states. The three queries read the Playing state's drop-zone tracking and
 * return false or Vector3.zero in any other state, so callers need no state check of their own.
 */
using UnityEngine;

namespace GameDesign
{
    public class PlayerFlowBombDelivery : PlayerFlowArena
    {
        public PlayerFlowBombDelivery(GDPlayerFlowComponent component)
            : base(component)
        {
        }

        protected override void RegisterPlayerFlowStates()
        {
            RegisterState(EPlayerFlowState.Init, new PlayerFlowStateDefaultInit(this));
            RegisterState(EPlayerFlowState.StartingBlocks, new PlayerFlowStateDefaultStartingBlocks(this));
            RegisterState(EPlayerFlowState.Playing, new PlayerFlowStateBombDeliveryPlaying(this));
            RegisterState(EPlayerFlowState.Finished, new PlayerFlowStateBombDeliveryFinished(this));
        }

        public bool IsInDropZone()
        {
            if (CurrentState == EPlayerFlowState.Playing)
            {
                // The cast also covers a different object registered for Playing; on a mismatch
                // the query falls through to the default.
                PlayerFlowStateBombDeliveryPlaying playing = GetState(CurrentState) as PlayerFlowStateBombDeliveryPlaying;

                if (playing != null)
                {
                    return playing.InScoreZone;
                }
            }

            return false;
        }

        public bool IsInFriendlyZone()
        {
            if (CurrentState == EPlayerFlowState.Playing)
            {
                PlayerFlowStateBombDeliveryPlaying playing = GetState(CurrentState) as PlayerFlowStateBombDeliveryPlaying;

                if (playing != null)
                {
                    return playing.InFriendlyZone;
                }
            }

            return false;
        }

        /// <summary>
        /// Vector3.zero comes back both outside Playing and when no zone is tracked, so a zero
        /// result alone does not show whether a zone is tracked; IsInDropZone tells them apart.
        /// </summary>
        public Vector3 GetDropZonePosition()
        {
            if (CurrentState == EPlayerFlowState.Playing)
            {
                PlayerFlowStateBombDeliveryPlaying playing = GetState(CurrentState) as PlayerFlowStateBombDeliveryPlaying;

                if (playing != null)
                {
                    return playing.DropZonePosition;
                }
            }

            return Vector3.zero;
        }
    }
}
