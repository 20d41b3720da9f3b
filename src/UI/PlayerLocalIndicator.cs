/*
 * Labels a local player's slot by tinting the fill with the player's game-mode colour and writing
 * "P" followed by the one-based lobby index, reusing one StringBuilder. A null persona changes
 * nothing.
 */
using System.Text;
using Player;
using UnityEngine.UI;
using Engine;
using Engine.UI;

namespace UI
{
    public class PlayerLocalIndicator : UiControl
    {
        [ShowInUiEditor] public UiImage m_fill = null;
        [ShowInUiEditor] public UiImage m_border = null;
        [ShowInUiEditor] public UiText m_text = null;

        private StringBuilder m_stringBuilder = new StringBuilder(8);
        public void Set(Persona persona)
        {
            if (persona != null)
            {
                var daoLobby = persona.GetDAO<DAOLobby>();
                m_fill.color = persona.GetColorFromGameModeProperties();
                // Clearing Length reuses the builder; lobby index 0 gives "P1".
                m_stringBuilder.Length = 0;
                m_stringBuilder.AppendFormatNoAlloc("P{0}", daoLobby.LobbyIndex + 1);
                m_text.SetTranslation(m_stringBuilder.ToString(), true);
            }
        }
    }
}
