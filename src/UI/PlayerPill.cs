/*
 * Fills a player pill for one persona by binding the avatar and info widget to its platform ID,
 * then letting the lobby type from LevelLoadingContext choose a third element. Ranked lobbies show
 * the division badge, and Local lobbies show a tab tinted with the player's game-mode colour.
 * Every other type shows the level indicator, and in each case the other two elements are hidden.
 */
using Player;
using UnityEngine.UI;
using Engine.UI;
using Gameplay;

namespace UI
{
    public class PlayerPill : UiControl
    {
        [ShowInUiEditor] public PlayerInfoWidget m_widget = null;
        [ShowInUiEditor] public PlayerAvatar m_avatar = null;
        [ShowInUiEditor] public LevelIndicator m_level = null;
        [ShowInUiEditor] public PlayerDivision m_division = null;
        [ShowInUiEditor] public Image m_localTab = null;

        /// <summary>
        /// The persona must not be null, since its platform ID is read unconditionally.
        /// </summary>
        public void Set(Persona persona)
        {
            // do this first, as it toggles off/on again .. makes only one i18n retranslation when open
            m_avatar._SetActive(true);
            m_avatar.SetPlatformId(persona.PlatformID);

            m_widget._SetActive(true);
            m_widget.SetPlatformId(persona.PlatformID);

            var lobbyType = LevelLoadingContext.Instance().LobbyType;
            switch(lobbyType)
            {
                case ELobbyType.Ranked:
                {
                    m_level._SetActive(false);

                    // The tab is a plain Image, so its GameObject is toggled directly, and only
                    // when its state differs.
                    if(m_localTab.gameObject.activeSelf == true)
                    {
                        m_localTab.gameObject.SetActive(false);
                    }

                    m_division._SetActive(true);
                    m_division.SetPlatformId(persona.PlatformID);
                    break;
                }
                case ELobbyType.Local:
                {
                    m_level._SetActive(false);
                    m_division._SetActive(false);

                    if(m_localTab.gameObject.activeSelf == false)
                    {
                        m_localTab.gameObject.SetActive(true);
                    }

                    m_localTab.color = persona.GetColorFromGameModeProperties();

                    break;
                }
                default:
                {
                    m_division._SetActive(false);

                    if(m_localTab.gameObject.activeSelf == true)
                    {
                        m_localTab.gameObject.SetActive(false);
                    }

                    m_level._SetActive(true);
                    m_level.SetPlatformId(persona.PlatformID);
                    break;
                }
            }
        }
    }
}
