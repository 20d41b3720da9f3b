/*
 * Colours the background of a player pill from a persona and a ready flag. With a persona, the
 * footer is always shown. The colour fill and stripes appear only for a ready, local, non-NPC
 * player, and are hidden for remote players or NPCs. A null persona changes nothing.
 */
using Player;
using Engine.UI;

namespace UI
{
    public class PlayerPillBackground : UiControl
    {
        [ShowInUiEditor] public UiImage m_imageColour = null;
        [ShowInUiEditor] public UiImage m_imageStripes = null;
        [ShowInUiEditor] public UiImage m_imageFooter = null;

        public void Set(Persona persona, bool ready)
        {
            if(persona != null)
            {
                m_imageFooter._SetActive(true);
                if (persona.IsLocal == true && persona.IsNPC == false)
                {
                    if (ready == true)
                    {
                        m_imageColour.color = persona.GetColorFromGameModeProperties();
                        m_imageColour._SetActive(true);
                    }
                    else
                    {
                        m_imageColour._SetActive(false);
                    }

                    m_imageStripes._SetActive(ready);
                }
                else
                {
                    m_imageColour._SetActive(false);
                    m_imageStripes._SetActive(false);
                }

                
            }
        }
    }// end of PlayerPillBackground
}// end of namespace
