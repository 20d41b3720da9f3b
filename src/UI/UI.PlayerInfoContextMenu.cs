/*
 * Context menu of actions on one frontend lobby member. The caller first passes a player and a
 * list of options through SetMenuData, then calls Initialise with the page that opened the menu.
 * Initialise maps the options in order onto the button array, labels each button from
 * m_buttonLoctags by enum value, and shows the player's name. GameUpdate closes that page once the
 * player has left the frontend lobby, GetButtonOption turns a pressed button back into its option,
 * and Shutdown clears the player and hides the buttons.
 */
using UnityEngine;

using Engine;
using Engine.Audio;
using Engine.UI;

namespace UI
{
    public class PlayerInfoContextMenu : UiControl
    {
        /// <summary>
        /// Labels are looked up by EOptions value, so the enum order decides which label each
        /// option gets.
        /// </summary>
        [System.Serializable]
        public class PlayerContextButtonNames : EnumeratedStrings<EOptions>
        {

        }

        public enum EOptions
        {
            LeaveGroup,
            ChangeProfile,
            ViewProfile,
            Kick,
            MakeLeader
        }

        /// <summary>
        /// Three buttons by default. Options beyond the button count are not shown.
        /// </summary>
        [SerializeField]
        public UiButtonArray m_buttons = new UiButtonArray(3);

        [SerializeField]
        public PlayerContextButtonNames m_buttonLoctags = new PlayerContextButtonNames();

        [SerializeField]
        public UiText m_playerNameText;

        private UiPage m_triggerPage = null;
        private Player.PlatformID m_platformId = null;
        private EOptions[] m_options = null;

        public void Initialise(UiPage ownerPage)
        {
            m_triggerPage = ownerPage;

            // buttonIndex moves on only when a button is filled, and the second loop hides every
            // button left over. With null options, every button is hidden.
            int buttonIndex = 0;
            for (int optionIndex = 0, numOptions = (m_options != null) ? m_options.Length : 0; optionIndex < numOptions; ++optionIndex)
            {
                if (buttonIndex < m_buttons.Length)
                {
                    EOptions option = m_options[optionIndex];
                    UiButton button = m_buttons[buttonIndex++];
                    InitialiseButton(button, option);
                }
            }
            for (; buttonIndex < m_buttons.Length; ++buttonIndex)
            {
                m_buttons[buttonIndex]._SetActive(false);
            }

            // The name comes from the frontend lobby only. A player who is not in it, or no player
            // at all, shows the fallback text.
            Player.Persona persona = null;
            if (m_platformId != null)
            {
                Player.FrontendLobbyGroup feLobby = Player.PersonaManager.Instance().FrontendLobby;
                if (feLobby != null)
                {
                    persona = feLobby.GetLobbyMemberInFE(m_platformId);
                }
            }

            if (m_playerNameText != null)
            {
                if (persona != null)
                {
                    m_playerNameText.text = persona.GetName();
                }
                else
                {
                    m_playerNameText.text = "UNKNOWN";
                }
            }
        }

        public void Shutdown()
        {
            m_platformId = null;

            for (int buttonIndex = 0, numButtons = m_buttons.Length; buttonIndex < numButtons; ++buttonIndex)
            {
                DisableButton(m_buttons[buttonIndex]);
            }
        }

        public void GameUpdate()
        {
            // Checked only while the opening page is fully on.
            if (m_triggerPage.State == UiPage.EState.eState_On)
            {
                Player.Persona persona = null;
                if (m_platformId != null)
                {
                    Player.FrontendLobbyGroup feLobby = Player.PersonaManager.Instance().FrontendLobby;
                    if (feLobby != null)
                    {
                        persona = feLobby.GetLobbyMemberInFE(m_platformId);
                    }
                }

                if (persona == null)
                {
                    // No longer a valid lobby entrant
                    m_triggerPage.Close(m_triggerPage, false);
                }
            }
        }

        public void SetMenuData(Player.PlatformID platformId, EOptions[] options)
        {
            // Must be called before Initialise, which reads both fields.
            m_platformId = platformId;
            m_options = options;
        }

        public UiSelectable GetFirstSelected()
        {
            return m_buttons[0];
        }

        /// <summary>
        /// Finds the button's index, then walks the options adding one per option until the count
        /// passes that index, which yields the option at the same index as the button. With options
        /// [ViewProfile, Kick], button 1 gives Kick and button 2 gives false. On failure optionType
        /// is left as ViewProfile, so callers must check the return value.
        /// </summary>
        public bool GetButtonOption(UiSelectable button, out EOptions optionType)
        {
            bool foundOption = false;
            optionType = EOptions.ViewProfile;

            int buttonIndex = 0, numButtons = m_buttons.Length;
            for (; buttonIndex < numButtons; ++buttonIndex)
            {
                if (m_buttons[buttonIndex] == button)
                    break;
            }

            if (buttonIndex < numButtons)
            {
                int validButtonIndex = 0;
                for (int optionIndex = 0, numOptions = (m_options != null) ? m_options.Length : 0; optionIndex < numOptions; ++optionIndex)
                {
                    ++validButtonIndex;
                    if (validButtonIndex > buttonIndex)
                    {
                        optionType = m_options[optionIndex];
                        foundOption = true;
                        break;
                    }
                }
            }

            return foundOption;
        }

        private void InitialiseButton(UiButton button, EOptions optionType)
        {
            // The enum value doubles as the label index.
            int optionIndex = (int)optionType;
            bool interactable = true;

            // LeaveGroup is enabled only with more than one lobby member, and MakeLeader only
            // while matchmaking is not busy. Every other option is always interactable.
            if (optionType == EOptions.LeaveGroup)
            {
                Player.FrontendLobbyGroup feLobby = Player.PersonaManager.Instance().FrontendLobby;
                interactable = feLobby.MemberCount > 1;
            }
            else if (optionType == EOptions.MakeLeader)
            {
                interactable = !UiMatchmaking.Instance().IsBusy();
            }

            button._SetActive(true);
            button.interactable = interactable;
            button.SetTitleText(m_buttonLoctags[optionIndex]);
        }

        private void DisableButton(UiButton button)
        {
            button._SetActive(false);
        }
    }
}
