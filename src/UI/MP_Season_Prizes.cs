using Engine;
using Engine.UI;

namespace UI
{
    /// <summary>
    /// Menu page listing the prizes of the season's divisions, one of the rankings pages. On
    /// opening, each division panel shows its own division's prize and each elite panel the elite
    /// prize band of the same index.
    /// </summary>
    public class MP_Season_Prizes : MenuPage
    {
        /// <summary>
        /// An elite prize band, as the page's scene holds it: the top rank it reaches (-1 for every
        /// elite player), and its prize, a title or the loot box text.
        /// </summary>
        [System.Serializable]
        public class ElitePrize
        {
            public int m_minRank;
            public bool m_isTitle;
            public string m_title;
        }

        public static readonly int c_pageId = HashUtils.HashString("MP_Season_Prizes");

        [ShowInUiEditor] public UiSeasonPrizePanelFixedArray m_seasonPrizePanels = new UiSeasonPrizePanelFixedArray(0);
        [ShowInUiEditor] public UiElitePrizePanelFixedArray m_elitePrizePanels = new UiElitePrizePanelFixedArray(0);
        [ShowInUiEditor] public ElitePrize[] m_elitePrizes = new ElitePrize[0];

        public override int GetPageId()
        {
            return c_pageId;
        }

        public override void Open(UiPage originatorPage)
        {
            base.Open(originatorPage);

            for (int i = 0; i < m_seasonPrizePanels.Length; ++i)
            {
                m_seasonPrizePanels[i].Set();
            }
            for (int i = 0; i < m_elitePrizePanels.Length; ++i)
            {
                m_elitePrizePanels[i].Set(m_elitePrizes[i].m_minRank, m_elitePrizes[i].m_isTitle, m_elitePrizes[i].m_title);
            }
        }
    }
}
