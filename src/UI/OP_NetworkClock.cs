/*
 * Adds a console command that shows or hides a network time indicator on this overlay page,
 * opening the page first if it is off. Initialise registers the handler under
 * "toggle_network_time" and Shutdown removes it before the base shutdown runs.
 */
namespace UI
{
    using Engine;
    using Engine.UI;
    using System;
    using UnityEngine;

    public class OP_NetworkClock : OverlayPage
    {
        private static readonly string c_pageName = "OP_NetworkClock";
        public static readonly int c_pageId = HashUtils.HashString(c_pageName);
        [ShowInUiEditor]
        public UiNetworkTime m_networkTimeIndicator;

        private string ConsoleCommand_ToggleNetworkTime(string[] args)
        {
            // Example: with the page off, it is opened here and wasOpen becomes false, so active
            // below is false and the indicator is switched on, returning "Enabled network time".
            // With the page already on and the indicator showing, the indicator is hidden instead.
            bool wasOpen = true;
            if (base.State == UiPage.EState.eState_Off)
            {
                OverlaySystem.Instance().Open(c_pageId, this);
                wasOpen = false;
            }
            string str = string.Empty;
            if (this.m_networkTimeIndicator != null)
            {
                bool active = wasOpen && this.m_networkTimeIndicator.gameObject.activeSelf;
                this.m_networkTimeIndicator._SetActive(!active);
                if (active)
                {
                    str = "Disabled network time";
                }
                else
                {
                    str = "Enabled network time";
                }
            }
            else
            {
                str = "Unable to display network time, no control available on page " + c_pageName;
            }
            return str;
        }

        public override int GetPageId()
        {
            return c_pageId;
        }

        public override void Initialise()
        {
            base.Initialise();
            Engine.Console.RegisterConsoleCommandHandler("toggle_network_time", new Func<string[], string>(this.ConsoleCommand_ToggleNetworkTime));
        }

        public override void Shutdown()
        {
            Engine.Console.UnregisterConsoleCommandHandler("toggle_network_time", new Func<string[], string>(this.ConsoleCommand_ToggleNetworkTime));
            base.Shutdown();
        }
    }
}
