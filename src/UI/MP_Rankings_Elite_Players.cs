/*
 * Shows the top of the elite leaderboard and lets the player open a listed player's profile. Open
 * hides both list layouts, shows a spinner and requests the elite entries. GotElite sorts them and
 * fills the shared content provider. It then picks layout A with m_scrollbarOne when the local
 * player is listed, or layout B with m_scrollbarTwo plus a one-row pill from GotEliteRank when
 * not. GameUpdate keeps the chosen scrollbar in step with the list and, once the list has stayed
 * still long enough, lets the visible entries fetch avatars. Status handlers subscribed in Open
 * and removed in Close raise error popups whose buttons lead to retry, sign-in or MP_Home.
 */
using Engine.UI;
using Engine;
using System.Collections.Generic;
using UnityEngine;
using Engine.UiCommon;
using UiCommon = Engine.UiCommon;

namespace UI
{
    public class MP_Rankings_Elite_Players : MenuPage
    {
        /// <summary>
        /// Layout shown when the local player appears in the returned entries; GotElite pairs it
        /// with m_scrollbarOne.
        /// </summary>
        [Engine.UI.ShowInUiEditor] public GameObject m_leaderboardAParent;
        [Engine.UI.ShowInUiEditor] public UiListDescription m_leaderboardPillsA;

        /// <summary>
        /// Layout shown when the local player is not in the returned entries; GotElite pairs it
        /// with m_scrollbarTwo and also fills m_playerNotInListPill.
        /// </summary>
        [Engine.UI.ShowInUiEditor] public GameObject m_leaderboardBParent;
        [Engine.UI.ShowInUiEditor] public UiListDescription m_leaderboardPillsB;

        /// <summary>
        /// One-row list that GotEliteRank fills with the local player's own rank and score when
        /// they are outside the returned entries.
        /// </summary>
        [Engine.UI.ShowInUiEditor] public UiListDescription m_playerNotInListPill;
        [Engine.UI.ShowInUiEditor] public GameObject m_spinner;
        [Engine.UI.ShowInUiEditor] public Scrollbar m_scrollbarOne;
        [Engine.UI.ShowInUiEditor] public Scrollbar m_scrollbarTwo;

        /// <summary>
        /// List instance of whichever pill list GotElite chose; it stays null until the first
        /// successful read, which keeps GameUpdate's scroll and avatar logic idle.
        /// </summary>
        private ScrollingList m_leaderboardList;
        private ScrollingList m_leadPlayerList;
        /// <summary>
        /// Holds one LeaderboardInfoEntryDescription per returned entry in sorted order; it is
        /// cleared and refilled on each successful read.
        /// </summary>
        private StandardListContentProvider m_leaderboardContentProvider = new StandardListContentProvider();
        private StandardListContentProvider m_playerContentProvider = new StandardListContentProvider();
        public static readonly int c_pageId = Engine.HashUtils.HashString("MP_Rankings_Elite_Players");
        /// <summary>
        /// Last list index GameUpdate saw. Starting at -1 makes the first update after a read count
        /// as a change, so the scrollbar is synced.
        /// </summary>
        private int m_storedIndex = -1;
        private Scrollbar m_chosenScrollbar;
        /// <summary>
        /// Pill list chosen by GotElite; its ListEntries length sets how many rows GameUpdate marks
        /// for avatars. Open resets it to null so no avatar work runs before a new read lands.
        /// </summary>
        private UiListDescription m_chosenList;
        private float m_avatarTimer = 0.0f;
        private bool m_avatarsHandled = false;
        /// <summary>
        /// Seconds the list index must stay unchanged before avatar loading is released.
        /// </summary>
        private float m_avatarTimerThreashold = 0.75f;

        public override int GetPageId()
        {
            return c_pageId;
        }

        public override void Open(UiPage originatorPage)
        {
            base.Open(originatorPage);
            // Restart the avatar delay for this visit.
            m_avatarsHandled = false;
            m_avatarTimer = 0.0f;
            m_chosenList = null;

            // Removed again in Close; += adds a further handler on every call, so each Open must
            // be matched by a Close.
            UiServer.Instance().ConnectionStatus.OnStatusChanged += OnConnectionStatusChanged;
            UiServer.Instance().SessionStatus.OnStatusChanged += OnSessionStatusChanged;

            // The loading action set stays until GotElite calls SetActions() with no argument once
            // the list is ready.
            SetActions("Loading");

            // Hide both layouts and all pills until the read decides which to show; checking
            // activeSelf first skips redundant SetActive calls.
            if (m_leaderboardAParent.activeSelf)
            {
                m_leaderboardAParent.SetActive(false);
            }
            if (m_leaderboardBParent.activeSelf)
            {
                m_leaderboardBParent.SetActive(false);
            }
            m_leaderboardPillsA._SetActive(false);
            m_leaderboardPillsB._SetActive(false);
            m_playerNotInListPill._SetActive(false);

            if (!m_spinner.activeSelf)
            {
                m_spinner.SetActive(true);
            }
            // The result comes back through GotElite.
            TriggerRead();
        }

        public override void Close(UiPage causativePage, bool force = false)
        {
            UiServer.Instance().ConnectionStatus.OnStatusChanged -= OnConnectionStatusChanged;
            UiServer.Instance().SessionStatus.OnStatusChanged -= OnSessionStatusChanged;
            base.Close(causativePage, force);
        }

        public override void GameUpdate(UiTimeDelta timeDelta)
        {
            base.GameUpdate(timeDelta);
            // Need to send out events to make avatars load up
            // Do it on a delay otherwise we get a huge number of requests which can 503 fail
            if (null != m_leaderboardList)
            {
                // Can't be lazy with the timer as we don't want to trigger events for avatars while they are being shuffled off screen
                if (m_storedIndex != m_leaderboardList.CurrentIndex) 
                {
                    m_storedIndex = m_leaderboardList.CurrentIndex;
                    // The scrollbar follows the list index. Resetting the timer and flag restarts
                    // the delay, so avatars are only requested after scrolling stops.
                    m_chosenScrollbar.CurrentIndex = m_leaderboardList.CurrentIndex;
                    m_avatarTimer = 0.0f;
                    m_avatarsHandled = false;
                }
                else if (m_storedIndex == m_leaderboardList.CurrentIndex && m_chosenList != null)
                {
                    // Accumulates Unity's frame time rather than the timeDelta parameter.
                    m_avatarTimer += UnityEngine.Time.deltaTime;
                    // With the 0.75 s threshold at 60 frames per second, this fires on about the
                    // 45th frame without a change in index.
                    if(m_avatarTimer >= m_avatarTimerThreashold && m_avatarsHandled == false)
                    {
                        // Marks as many rows as the pill list has entry slots, counting from the
                        // first visible item; rows where GetEntry yields no
                        // LeaderboardInfoEntryDescription are skipped.
                        int listsize = m_chosenList.ListEntries.Length;
                        for (int i = 0; i < listsize; ++i)
                        {
                            LeaderboardInfoEntryDescription entry = m_leaderboardContentProvider.GetEntry(i + m_leaderboardList.FirstVisibleItemIndex) as LeaderboardInfoEntryDescription;
                            if (null != entry)
                            {
                                entry.CanGetAvatar = true;
                                // The flag is only set when at least one row was marked, so a pass
                                // that finds none is repeated on the next frame.
                                m_avatarsHandled = true;
                            }
                        }
                    }
                }
            }
        }

        public void TriggerRead()
        {
            // Every handler checks m_state because results, popups and status events can arrive
            // after the page was turned off.
            if (m_state != EState.eState_Off)
            {
                OnlineServices.Leaderboard.GetElite(OnlineServices.Account.SessionToken, 0, 100, this.GotElite);
            }
        }

        /// <summary>
        /// Callback for the elite read. On success it rebuilds the content provider, chooses layout
        /// A or B by whether the local PlatformID is among the entries, and points the chosen list
        /// and scrollbar at the data. On failure it shows the read-error popup.
        /// </summary>
        public void GotElite(bool success, string error, OnlineServices.Contracts.LeaderboardEntries details)
        {
            if (success)
            {
                if (m_state != EState.eState_Off)
                {
                    // Entries are put in order here with LeaderboardEntryComparer before positions
                    // are numbered.
                    details.Entries.Sort(s_leaderboardEntryComparer);

                    Player.Persona persona = Player.PersonaManager.Instance().LocalLeadPersona;

                    bool localPlayerIsInList = false;

                    int entryCount = details.Entries.Count;
                    m_leaderboardContentProvider.Clear();
                    int positionOffset = 1; // rankings entries start from 1
                    int currentIndex = 0;
                    for (int i = 0; i < entryCount; ++i)
                    {
                        // If the local PlatformID matched more than one entry, the last match
                        // would set currentIndex.
                        if (details.Entries[i].PlatformID == persona.PlatformID.Value)
                        {
                            localPlayerIsInList = true;
                            currentIndex = i;
                        }
                        // Positions are 1-based: the entry at sorted index 0 shows as position 1
                        // and index 4 as position 5.
                        LeaderboardInfoEntryDescription description = new LeaderboardInfoEntryDescription(i, i + positionOffset, details.Entries[i]);
                        m_leaderboardContentProvider.Add(description);
                    }

                    // Layout A ends active exactly when the player is listed and B exactly when
                    // not; comparing activeSelf first avoids redundant SetActive calls.
                    if (m_leaderboardAParent.activeSelf != localPlayerIsInList)
                    {
                        m_leaderboardAParent.SetActive(localPlayerIsInList);
                    }
                    if (m_leaderboardBParent.activeSelf == localPlayerIsInList)
                    {
                        m_leaderboardBParent.SetActive(!localPlayerIsInList);
                    }

                    // Deactivate should they not be able to read from the list asset
                    m_leaderboardPillsA._SetActive(localPlayerIsInList);
                    m_leaderboardPillsB._SetActive(!localPlayerIsInList);

                    if (m_spinner.activeSelf)
                    {
                        m_spinner.SetActive(false);
                    }

                    if (localPlayerIsInList)
                    {
                        m_chosenList = m_leaderboardPillsA;
                        m_chosenScrollbar = m_scrollbarOne;
                    }
                    else
                    {
                        m_chosenList = m_leaderboardPillsB;
                        m_chosenScrollbar = m_scrollbarTwo;
                        // Layout B also needs the separate pill with the player's own standing,
                        // taken from the read's PlayerRank and PlayerScore.
                        GotEliteRank(details.PlayerRank, details.PlayerScore);
                    }
                    
                    // The content provider is attached before CurrentIndex is set, so the index
                    // refers to the new rows; when the player is unlisted, currentIndex stays 0,
                    // the top row.
                    m_leaderboardList = m_chosenList.GetListInstance() as ScrollingList;
                    m_leaderboardList.SetContentProvider(m_leaderboardContentProvider);
                    SetSelected(m_chosenList, false);
                    m_leaderboardList.CurrentIndex = currentIndex;
                    m_chosenScrollbar.NumEntries = m_leaderboardContentProvider.GetEntryCount();

                    // Replaces the loading action set from Open with the page's normal actions.
                    SetActions();
                }
            }
            else
            {
                if (m_state != EState.eState_Off)
                {
                    TriggerReadError(error);
                }
            }
        }

        /// <summary>
        /// Builds the one-row list for a player outside the returned entries. The entry is
        /// assembled locally: PlatformID, title loctag and division come from the lead persona, and
        /// points from playerScore cast to int. The shown rank is playerRank + 1, so a rank of 149
        /// displays as 150. Its avatar flag is set at once, since this row is not driven by the
        /// GameUpdate delay.
        /// </summary>
        public void GotEliteRank(long playerRank, long playerScore)
        {
            if (m_state != EState.eState_Off)
            {
                int positionOffset = 1; // rankings entries start from 1
                m_playerContentProvider.Clear();
                m_playerNotInListPill._SetActive(true);
                m_leadPlayerList = m_playerNotInListPill.GetListInstance() as ScrollingList;
                m_leadPlayerList.SetContentProvider(m_playerContentProvider);

                OnlineServices.Contracts.LeaderboardEntry localEntry = new OnlineServices.Contracts.LeaderboardEntry();
                Player.Persona leadPersona = Player.PersonaManager.Instance().LocalLeadPersona;
                localEntry.PlatformID = leadPersona.PlatformID.ToString();
                Player.DAOPlayerCustomisation customisation = leadPersona.GetDAO<Player.DAOPlayerCustomisation>();
                localEntry.Title = customisation.GetTitleLoctag();
                localEntry.Points = (int)playerScore;
                Player.DAOPlayerSeason seasonInfo = leadPersona.GetDAO<Player.DAOPlayerSeason>();
                localEntry.Division = seasonInfo.Division;
                LeaderboardInfoEntryDescription localDescription = new LeaderboardInfoEntryDescription(0, (int)playerRank + positionOffset, localEntry);
                localDescription.CanGetAvatar = true;
                m_playerContentProvider.Add(localDescription);
            }
        }

        /// <summary>
        /// Single shared comparer used by GotElite's sort; it holds no state.
        /// </summary>
        static private LeaderboardEntryComparer s_leaderboardEntryComparer = new LeaderboardEntryComparer();

        private class LeaderboardEntryComparer : IComparer<OnlineServices.Contracts.LeaderboardEntry>
        {
            public LeaderboardEntryComparer()
            {
            }

            /// <summary>
            /// The key puts division before points. For example, division 3 with 500 points gives
            /// 300000500, which sorts above division 2 with 90000000 points at 290000000.
            /// </summary>
            public int Compare(OnlineServices.Contracts.LeaderboardEntry lhs, OnlineServices.Contracts.LeaderboardEntry rhs)
            {
                int lhsComparable = lhs.Division * 100000000 + lhs.Points;
                int rhsComparable = rhs.Division * 100000000 + rhs.Points;
                // Comparing rhs to lhs reverses the natural order, giving highest first.
                return rhsComparable.CompareTo(lhsComparable); 
            }
        }

        /// <summary>
        /// Bound to UI input; opens the profile of the row at the list's current index. It relies
        /// on m_leaderboardList, which GotElite sets.
        /// </summary>
        [UiActionable]
        public void onPlayerSelected()
        {
            if (m_state != EState.eState_Off)
            {
                LeaderboardInfoEntryDescription description = m_leaderboardList.CurrentEntry as LeaderboardInfoEntryDescription;
                if (null != description)
                {
                    ProfileAccessor.getInstance().ViewProfile(description.PlatformID);
                }
            }
        }

        /// <summary>
        /// Shows the generic read-error popup. An InvalidSessionToken error makes Retry sign in
        /// again before reading, and any other error retries the read directly. Cancel leaves for
        /// MP_Home, and the popup closes on a transition into the game.
        /// </summary>
        private void TriggerReadError(string error)
        {
            if (m_state != EState.eState_Off)
            {
                PopupData errorPopup = PopupSystem.GetError(100, Engine.EErrorId.UnableToRetrieveLeaderboardsGeneric);
                if (error == "InvalidSessionToken")
                {
                    errorPopup.SetButton(0, "lng_retry", UiInput.EInputType.A, new UiCommon.SimpleCallback(OnErrorRetryWithSignIn));
                }
                else
                {
                    errorPopup.SetButton(0, "lng_retry", UiInput.EInputType.A, new UiCommon.SimpleCallback(OnErrorRetry));
                }
                errorPopup.SetButton(1, "lng_cancel", UiInput.EInputType.B, new UiCommon.SimpleCallback(OnErrorBack));
                errorPopup.AddFlags(PopupSystem.EFlags.CloseOnTransitionToGame);
                PopupSystem.Trigger(errorPopup);
            }
        }

        /// <summary>
        /// Shows the connection popup: Connect starts sign-in and Back leaves for MP_Home.
        /// </summary>
        private void TriggerConnectionError()
        {
            if (m_state != EState.eState_Off)
            {
                PopupData errorPopup = PopupSystem.GetError(100, EErrorId.UnableToAccessLeaderboards);
                errorPopup.SetButton(0, "lng_connect", UiInput.EInputType.A, new UiCommon.SimpleCallback(OnErrorConnect));
                errorPopup.SetButton(1, "lng_back", UiInput.EInputType.B, new UiCommon.SimpleCallback(OnErrorBack));
                errorPopup.AddFlags(PopupSystem.EFlags.CloseOnTransitionToGame);
                PopupSystem.Trigger(errorPopup);
            }
        }

        // DEFAULT ERROR CALLBACKS
        public void OnErrorConnect()
        {
            if (m_state != EState.eState_Off)
            {
                // The sign-in result goes to OnConnectComplete, which only acts on failure and
                // does not re-read.
                UiServer.Instance().TriggerSignIn(OnConnectComplete, true);
            }
        }

        public void OnErrorRetryWithSignIn()
        {
            if (m_state != EState.eState_Off)
            {
                // On success, OnConnectCompleteWithRetry repeats the read with the new session.
                UiServer.Instance().TriggerSignIn(OnConnectCompleteWithRetry, true);
            }
        }

        public void OnErrorRetry()
        {
            if (m_state != EState.eState_Off)
            {
                TriggerRead();
            }
        }

        public void OnErrorBack()
        {
            if (m_state != EState.eState_Off)
            {
                // Returns the menu to the MP_Home page.
                MenuSystem.Instance().Back(MP_Home.c_pageId);
            }
        }

        // SignIn
        public void OnConnectCompleteWithRetry(bool valid)
        {
            if (m_state != EState.eState_Off)
            {
                if (valid)
                {
                    TriggerRead();
                }
                else
                {
                    MenuSystem.Instance().Back(MP_Home.c_pageId);
                }
            }
        }

        public void OnConnectComplete(bool valid)
        {
            if (m_state != EState.eState_Off)
            {
                // A successful connect leaves the page as it is; only failure navigates away.
                if (!valid)
                {
                    MenuSystem.Instance().Back(MP_Home.c_pageId);
                }
            }
        }

        public void OnConnectionStatusChanged(OnlineStatus.StatusType newStatus)
        {
            if (m_state != EState.eState_Off)
            {
                // Any status other than Online counts as a loss. The popup checks stop a second
                // error from stacking while either leaderboard popup is already open or queued.
                if (newStatus != OnlineStatus.StatusType.Online)
                {
                    if (!PopupSystem.Instance().IsPopupOpenOrQueued(EErrorId.UnableToRetrieveLeaderboardsGeneric) && !PopupSystem.Instance().IsPopupOpenOrQueued(EErrorId.UnableToAccessLeaderboards))
                    {
                        TriggerConnectionError();
                    }
                }
            }
        }

        public void OnSessionStatusChanged(OnlineStatus.StatusType newStatus)
        {
            if (m_state != EState.eState_Off)
            {
                // Session changes are only reported while the connection is Online, so a drop of
                // the connection itself is left to OnConnectionStatusChanged.
                if (UiServer.Instance().ConnectionStatus.Status == OnlineStatus.StatusType.Online)
                {
                    if (newStatus != OnlineStatus.StatusType.Online)
                    {
                        if (!PopupSystem.Instance().IsPopupOpenOrQueued(EErrorId.UnableToRetrieveLeaderboardsGeneric) && !PopupSystem.Instance().IsPopupOpenOrQueued(EErrorId.UnableToAccessLeaderboards))
                        {
                            TriggerConnectionError();
                        }
                    }
                }
            }
        }
    }
}
