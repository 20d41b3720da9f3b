/*
 * Shows a zero-based rank as a one-based position number with a localised ordinal suffix, under a
 * root object that Set shows and Unset hides. The root's active state is changed only when it
 * differs.
 */
using Engine;
using Engine.UI;

using Gameplay;
using Player;

namespace UI
{
    public class UiRankShield : UiControl
    {
        [ShowInUiEditor]
        public UnityEngine.GameObject m_root;

        [ShowInUiEditor]
        public UiText m_textSuffix;

        [ShowInUiEditor]
        public UiText m_textValue;

        /// <summary>
        /// Localisation tags indexed by zero-based rank, with twelve entries covering ranks 0 to
        /// 11.
        /// </summary>
        public static readonly string[] s_rankSuffixTags = 
        {
            "lng_hud_pos1_suffix",
            "lng_hud_pos2_suffix",
            "lng_hud_pos3_suffix", 
            "lng_hud_pos4_suffix",
            "lng_hud_pos5_suffix",
            "lng_hud_pos6_suffix",
            "lng_hud_pos7_suffix",
            "lng_hud_pos8_suffix", 
            "lng_hud_pos9_suffix",
            "lng_hud_pos10_suffix",
            "lng_hud_pos11_suffix",
            "lng_hud_pos12_suffix"
        };

        //-------------------------------------------
        // Public
        //-------------------------------------------

        public void Set ( int rank )
        {
            if (m_root != null && !m_root.activeSelf)
            {
                m_root.SetActive(true);
            }

            if (m_textSuffix != null)
            {
                string suffix = string.Empty;

                // Ranks outside the table get an empty suffix but still show a number, so rank 12
                // shows "13" with no suffix.
                if(rank >= 0 && rank < s_rankSuffixTags.Length)
                {
                    suffix = Localisation.GetTranslation(s_rankSuffixTags[rank]);
                }

                m_textSuffix.SetTranslation(suffix, true);
            }

            if (m_textValue != null)
            {
                // Rank 2 uses tag index 2 and shows "3".
                int position = rank + 1;

                m_textValue.SetTranslation(position.ToString(), true);
            }
        }

        public void Unset ()
        {
            if (m_root != null && m_root.activeSelf)
            {
                m_root.SetActive(false);
            }
        }
    }
}
