/*
 * Shows one sign-in slot, either empty or held by a signed-in player. OnOpen stores the slot
 * index, colours the tab from the local colour list and resets the animator. Set then binds the
 * info widget, avatar and level to the persona's platform ID, all forced to the game lobby, and
 * swaps the empty placeholders for them. Slot 0 toggles between press and start prompts, while the
 * other slots toggle between press and ready.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Engine;
using Engine.UI;

namespace UI
{
    public class PlayerSignInPill : UiControl
    {
        /// <summary>
        /// Animator bool parameter names set in OnOpen and Set.
        /// </summary>
        private const String c_animInitialisedProperty = "Initialised";
        private const String c_animOnProperty = "On";

        [ShowInUiEditor] public Image m_tab = null;
        [ShowInUiEditor] public PlayerAvatar m_avatar = null;
        [ShowInUiEditor] public GameObject m_avatarEmpty = null;
        [ShowInUiEditor] public LevelIndicator m_level = null;
        [ShowInUiEditor] public GameObject m_levelEmpty = null;
        [ShowInUiEditor] public PlayerInfoWidget m_info = null;
        [ShowInUiEditor] public GameObject m_selected = null;
        [ShowInUiEditor] public GameObject m_statePress = null;
        [ShowInUiEditor] public GameObject m_stateReady = null;
        [ShowInUiEditor] public GameObject m_stateStart = null;
        [ShowInUiEditor] public Animator m_animator = null;

        private int m_index = 0;

        public void OnOpen(int lobbyId)
        {
            m_index = lobbyId;
            UiProperties uiProperties = GameUiModule.Instance().UIProperties;
            Engine.UI.ColorArray colourArray = uiProperties.LocalColors;
            // Clamp keeps the index inside the colour list; with four colours, slot 5 uses colour
            // 3 and a negative id uses colour 0.
            int colourIndex = GenericUtils.Clamp(m_index, 0, colourArray.Length - 1);
            m_tab.color = colourArray[colourIndex];

            if (m_animator != null)
            {
                m_animator.SetBool(c_animInitialisedProperty, true);
                m_animator.SetBool(c_animOnProperty, false);
            }
        }

        public void OnClose() { }

        public void Set(Player.Persona persona)
        {
            _Update();

            var isSignedIn = false;
            if (persona != null)
            {
                // SetLobby(true, false) makes each child look the persona up in the game-session
                // lobby rather than the front-end lobby, whatever the game state.
                m_info.SetLobby(true, false);
                m_info.SetPlatformId(persona.PlatformID);

                m_avatar.SetLobby(true, false);
                m_avatar.SetPlatformId(persona.PlatformID);

                m_level.SetLobby(true, false);
                m_level.SetPlatformId(persona.PlatformID);

                isSignedIn = true;
            }

            // isAvailable is true for an empty slot and is always the opposite of isSignedIn.
            var isAvailable = !isSignedIn;
            if (m_avatarEmpty.activeSelf != isAvailable)
            {
                m_avatarEmpty.SetActive(isAvailable);
            }
            if (m_levelEmpty.activeSelf != isAvailable)
            {
                m_levelEmpty.SetActive(isAvailable);
            }

            // The selected marker shows only for a signed-in slot; this check is true exactly when
            // its current state is wrong.
            if(m_selected.activeSelf == isAvailable)
            {
                m_selected.SetActive(!isAvailable);
            }

            m_avatar._SetActive(!isAvailable);
            m_level._SetActive(!isAvailable);
            m_info._SetActive(!isAvailable);

            if (m_animator != null)
            {
                // always reset these
                m_animator.SetBool(c_animOnProperty, !isAvailable);
            }

            // Example: on slot 0, an empty slot shows press and a signed-in slot shows start. On
            // other slots, an empty slot shows press and a signed-in slot shows ready.
            if (m_index == 0)
            {
                // "ready", reset this
                if (m_stateReady.activeSelf == true)
                {
                    m_stateReady.SetActive(false);
                }

                // "press start"
                if (m_stateStart.activeSelf != !isAvailable)
                {
                    m_stateStart.SetActive(!isAvailable);
                }

                if (m_statePress.activeSelf != isAvailable)
                {
                    m_statePress.SetActive(isAvailable);
                }
            }
            else
            {
                // "start", reset this
                if (m_stateStart.activeSelf == true)
                {
                    m_stateStart.SetActive(false);
                }

                // "press"
                if (m_statePress.activeSelf != !isSignedIn)
                {
                    m_statePress.SetActive(!isSignedIn);
                }

                // "ready"
                if (m_stateReady.activeSelf != isSignedIn)
                {
                    m_stateReady.SetActive(isSignedIn);
                }
            }
        }
    }
}
