/*
 * Holds a single debug setting id for a row in the debug settings list and adds left and right
 * input for three of them. When the row gets a move event, left and right presses on the persona's
 * UI gamepad step the matchmaking override mode, override track or force-client mode in UiDebug,
 * and the press is marked consumed. Other ids get only the base handling, and new values appear
 * once DebugSettingsItemEntry refreshes.
 */
using Engine.UI;
using Gameplay.Progression;
using Player;
using Gameplay;
using Engine;

namespace UI
{
    public class DebugSettingsItemEntryDescription : ListEntryDescription
    {
        OP_DebugSettings.ESettings m_content;

        public DebugSettingsItemEntryDescription(int index, OP_DebugSettings.ESettings settingsId) : base(index)
        {
            m_content = settingsId;
        }

        public OP_DebugSettings.ESettings Content
        {
            get
            {
                return m_content;
            }
            set
            {
                m_content = value;
            }
        }

        public override bool IsValid()
        {
            // None is the only invalid id, and DebugSettingsItemEntry hides the row for it.
            return m_content != OP_DebugSettings.ESettings.None;
        }

        public override void ProcessMoveEvent(Persona persona)
        {
            // Base handling runs first, before the setting-specific left and right steps.
            base.ProcessMoveEvent(persona);

            if(m_content == OP_DebugSettings.ESettings.MatchmakingOverrideMode)
            {
                UiGamePad gamePad = persona.InputCollector.UiGamePad;

                // Left is checked before right, so a call where both report pressed only
                // decrements.
                if(gamePad._GetPressedLeft())
                {
                    UiDebug.Instance().DecrementMode();
                    gamePad.Consume = true;
                }
                else if(gamePad._GetPressedRight())
                {
                    UiDebug.Instance().IncrementMode();
                    gamePad.Consume = true;
                }
            }
            else if(m_content == OP_DebugSettings.ESettings.MatchmakingOverrideTrack)
            {
                UiGamePad gamePad = persona.InputCollector.UiGamePad;

                if(gamePad._GetPressedLeft())
                {
                    UiDebug.Instance().DecrementTrack();
                    gamePad.Consume = true;
                }
                else if(gamePad._GetPressedRight())
                {
                    UiDebug.Instance().IncrementTrack();
                    gamePad.Consume = true;
                }
            }
            else if(m_content == OP_DebugSettings.ESettings.MatchmakingForceClient)
            {
                UiGamePad gamePad = persona.InputCollector.UiGamePad;

                if(gamePad._GetPressedLeft())
                {
                    UiDebug.Instance().DecrementForceClient();
                    gamePad.Consume = true;
                }
                else if(gamePad._GetPressedRight())
                {
                    UiDebug.Instance().IncrementForceClient();
                    gamePad.Consume = true;
                }
            }
        }
    }
}
