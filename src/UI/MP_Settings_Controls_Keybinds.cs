using Engine;
using Engine.UI;

namespace UI
{
    /// <summary>
    /// Menu page of the keyboard bindings, reached from the pause menu by a keyboard player.
    /// </summary>
    public class MP_Settings_Controls_Keybinds : MenuPage
    {
        public static readonly int c_pageId = HashUtils.HashString("MP_Settings_Controls_Keybinds");

        public override int GetPageId()
        {
            return c_pageId;
        }
    }
}
