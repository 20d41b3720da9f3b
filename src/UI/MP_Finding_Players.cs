/*
 * A menu page that only supplies its hashed page id; all other behaviour comes from MenuPage.
 */
using Engine;
using Engine.UI;

namespace UI {
    public class MP_Finding_Players : MenuPage {
        public static readonly int c_pageId = HashUtils.HashString("MP_Finding_Players");
        public override int GetPageId() { return c_pageId; }
    }
}
