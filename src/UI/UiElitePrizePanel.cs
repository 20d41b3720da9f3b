/*
 * Shows one elite prize row: a band saying the prize covers everyone or the top N ranks, and the
 * prize name. The name appears either with the title icon and text or with the loot box icon and
 * text. Set fills the band and the chosen text and hides the other pair.
 */
using UnityEngine;

using Engine;
using Engine.UI;

namespace UI
{
    /// <summary>
    /// Closed serializable subclass, so Unity can serialize a fixed array of these panels.
    /// </summary>
    [System.Serializable]
    public class UiElitePrizePanelFixedArray : Engine.FixedArray<UiElitePrizePanel>
    {
        public UiElitePrizePanelFixedArray(int size)
            : base(size) { }
    }

    public class UiElitePrizePanel : UiControl
    {
        [ShowInUiEditor]
        public UiText m_textBand;

        [ShowInUiEditor]
        public UiImage m_prizeLootBoxIcon;
        [ShowInUiEditor]
        public UiText m_prizeLootBoxText;
        [ShowInUiEditor]
        public UiImage m_prizeTitleIcon;
        [ShowInUiEditor]
        public UiText m_prizeTitleText;

        private System.Text.StringBuilder m_stringBuilder = new System.Text.StringBuilder(32);

        public void Set(int minRank, bool isTitle, string title)
        {
            bool b = true;

            // A minRank of -1 means every player. Any other value is printed after the translated
            // "top" tag, so 10 gives that text, a space and "10".
            if (minRank == -1)
            {
                m_textBand.SetTranslation(
                    Localisation.GetTranslation("lng_prize_all"), true);
            }
            else
            {
                m_stringBuilder.Length = 0;
                m_stringBuilder.AppendFormat("{0} {1}",
                    Localisation.GetTranslation("lng_prize_top"),
                    (minRank).ToString());

                m_textBand.SetTranslation(m_stringBuilder.ToString(), true);
            }

            if (isTitle)
            {
                m_prizeTitleText.text = title;
            }
            else
            {
                m_prizeLootBoxText.text = title;
            }

            // Only the matching pair is shown; the hidden pair's text keeps whatever an earlier
            // Set wrote.
            m_prizeLootBoxIcon._SetActive(!isTitle);
            m_prizeLootBoxText._SetActive(!isTitle);
            m_prizeTitleIcon._SetActive(isTitle == b);
            m_prizeTitleText._SetActive(isTitle == b);
        }

        public void Unset()
        {
        }
    }
}
