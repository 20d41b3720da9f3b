using Engine;
using Engine.UI;

namespace UI
{
    /// <summary>
    /// Menu page listing the prizes of the season's divisions, one of the rankings pages.
    /// </summary>
    public class MP_Season_Prizes : MenuPage
    {
        public static readonly int c_pageId = HashUtils.HashString("MP_Season_Prizes");

        public override int GetPageId()
        {
            return c_pageId;
        }
    }
}
