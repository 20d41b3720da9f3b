using Engine;
using Engine.UI;

namespace UI
{
    /// <summary>
    /// Menu page of the audio settings, reached from the pause menu.
    /// </summary>
    public class MP_Settings_Audio : MenuPage
    {
        public static readonly int c_pageId = HashUtils.HashString("MP_Settings_Audio");

        public override int GetPageId()
        {
            return c_pageId;
        }
    }
}
