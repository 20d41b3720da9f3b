/*
 * Reports how long the level flow has been in its Playing state, invalid in any other state.
 */
using Gameplay;
using UnityEngine;

namespace GameDesign
{
    public class GDValuePlayingTime : GDValue
    {
        public override float GetValueFloat(ref GDContext context, out bool isValid)
        {
            LevelFlow lf = LevelFlowSystem.Instance().LevelFlow;
            if (lf.CurrentState != ELevelFlowState.Playing)
            {
                isValid = false;
                return 0.0f;
            }

            isValid = true;
            return (float)lf.GetStateTime(ELevelFlowState.Playing);
        }

        public override int GetValueInt(ref GDContext context, out bool isValid)
        {
            // The int form truncates the seconds, e.g. 12.9 gives 12, and carries the same
            // validity.
            return (int)GetValueFloat(ref context, out isValid);
        }
    }
}
