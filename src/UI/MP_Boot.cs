/*
 * A boot menu page. On Open it fades the UI off, hides the cursor and disables the early splash
 * screen. It writes the boot config's server environment name into the server label, adding an
 * extra tag for the CDN environment, and shows a fixed version string. On Close it opens the
 * spinner overlay unless that overlay is already open.
 */
using System.Text;
using Engine.UI;

namespace UI {
    public class MP_Boot : MenuPage {

        /// <summary>
        /// The page id is a hash of the page name; GetPageId returns it for lookups.
        /// </summary>
        public static readonly int c_pageId = Engine.HashUtils.HashString("MP_Boot");
        public override int GetPageId() { return c_pageId; }

        // UI
        [ShowInUiEditor] public UiText m_gameVersionNumber;
        [ShowInUiEditor] public UiText m_serverName;

        private StringBuilder m_sb = new StringBuilder(64);

        //=============================================================================
        // OVERRIDEN
        //=============================================================================

        public override void Open(UiPage originatorPage)
        {
            EngineUiModule.Instance().TriggerUIFadeOff();
            UnityEngine.Cursor.visible = false;
            // The server label is hidden here even though its text is filled below.
            m_serverName._SetActive(false);

            m_sb.Length = 0;
            OnlineServices.ServerType st = BootConfig.Instance.ServerEnvionment;
            m_sb.Append(st.ToString());
            if (st == OnlineServices.ServerType.CDN)
            {
                m_sb.Append(" ");
                m_sb.Append("steam_submission3".ToString());
            }

            m_serverName.text = m_sb.ToString();

            string version = "135923.5";
            m_gameVersionNumber.text = version.ToString();

            Engine.GameManager.DisableEarlySplashScreen();

            base.Open(originatorPage);
        }

        public override void Close(UiPage causativePage, bool force = false)
        {
            OverlaySystem overlaySys = OverlaySystem.Instance();
            // The check keeps the spinner from being opened a second time if it is already
            // showing.
            if (!overlaySys.IsPageOpen(OP_Spinner.c_pageId))
            {
                overlaySys.Open(OP_Spinner.c_pageId, this);
            }
            
            base.Close(causativePage, force);
        }
    }
}
