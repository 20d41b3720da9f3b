/*
 * Shows a leaderboard limited to the local player's friends and the player, and lets the player
 * open a listed profile. Open hides both layouts, shows a spinner and asks ProfileAccessor for the
 * lead persona's user information. GameUpdate polls until that data is ready, builds the friend
 * platform IDs plus the player's own, and only then requests the friends leaderboard, once per
 * visit. GotFriends sorts by points, fills the shared content provider and picks layout A with
 * m_scrollbarOne when the player is listed, or layout B, m_scrollbarTwo and a one-row own-rank
 * pill otherwise. Status handlers subscribed in Open and removed in Close raise the error popups.
 */
using Engine.UI;
using Engine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Engine.UiCommon;
using UiCommon = Engine.UiCommon;

namespace UI
{
    public class MP_Rankings_Friends : MenuPage
    {
        /// <summary>
        /// Layout shown when the local player is among the returned entries; GotFriends pairs it
        /// with m_scrollbarOne.
        /// </summary>
        [Engine.UI.ShowInUiEditor] public GameObject m_leaderboardAParent;
        [Engine.UI.ShowInUiEditor] public UiListDescription m_leaderboardPillsA;

        /// <summary>
        /// Layout shown when the local player is not returned; GotFriends pairs it with
        /// m_scrollbarTwo and fills m_playerNotInListPill.
        /// </summary>
        [Engine.UI.ShowInUiEditor] public GameObject m_leaderboardBParent;
        [Engine.UI.ShowInUiEditor] public UiListDescription m_leaderboardPillsB;

        /// <summary>
        /// One-row list that GotEliteRank fills with the player's own rank and score when they are
        /// not among the returned entries.
        /// </summary>
        [Engine.UI.ShowInUiEditor] public UiListDescription m_playerNotInListPill;
        [Engine.UI.ShowInUiEditor] public GameObject m_spinner;
        [Engine.UI.ShowInUiEditor] public Scrollbar m_scrollbarOne;
        [Engine.UI.ShowInUiEditor] public Scrollbar m_scrollbarTwo;

        /// <summary>
        /// List instance of the pill list GotFriends chose; while it is null, GameUpdate's scroll
        /// and avatar logic is skipped.
        /// </summary>
        private ScrollingList m_leaderboardList;
        private ScrollingList m_leadPlayerList;
        /// <summary>
        /// One LeaderboardInfoEntryDescription per returned entry, in sorted order; it is cleared
        /// and refilled on each successful read.
        /// </summary>
        private StandardListContentProvider m_leaderboardContentProvider = new StandardListContentProvider();
        private StandardListContentProvider m_playerContentProvider = new StandardListContentProvider();
        /// <summary>
        /// Lead persona captured in Open. Its PlatformID seeds the profile request, is appended to
        /// the ID list and marks the player's own row in GotFriends.
        /// </summary>
        private Player.Persona m_leadPersona = null;
        public static readonly int c_pageId = Engine.HashUtils.HashString("MP_Rankings_Friends");
        /// <summary>
        /// Last list index GameUpdate saw; -1 makes the first update after a read count as a
        /// change.
        /// </summary>
        private int m_storedIndex = -1;
        private Scrollbar m_chosenScrollbar;
        /// <summary>
        /// False until GameUpdate has built the ID list and sent the read. It stops the read from
        /// being sent more than once per visit and gates the avatar logic.
        /// </summary>
        private bool m_informationProcessed = false;
        /// <summary>
        /// IDs sent to the friends read; GameUpdate replaces it with ProfileAccessor's list and
        /// appends the player's own ID.
        /// </summary>
        private List<string> m_friendPlatformIds = new List<string>();
        private ProfileAccessor m_profileAccessor;
        /// <summary>
        /// Pill list chosen by GotFriends; its ListEntries length sets how many rows get avatar
        /// loading. Open resets it to null.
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

            SetActions("Loading");

            // Removed again in Close; += adds a further handler on every call, so each Open must
            // be matched by a Close.
            UiServer.Instance().ConnectionStatus.OnStatusChanged += OnConnectionStatusChanged;
            UiServer.Instance().SessionStatus.OnStatusChanged += OnSessionStatusChanged;

            // Hide all pills and layouts until GotFriends decides which to show.
            m_leaderboardPillsA._SetActive(false);
            m_leaderboardPillsB._SetActive(false);
            m_playerNotInListPill._SetActive(false);

            if (m_leaderboardAParent.activeSelf)
            {
                m_leaderboardAParent.SetActive(false);
            }
            if (m_leaderboardBParent.activeSelf)
            {
                m_leaderboardBParent.SetActive(false);
            }

            if (!m_spinner.activeSelf)
            {
                m_spinner.SetActive(true);
            }
            
            // The read cannot start yet: GameUpdate waits for IsProfileDataReady after this
            // request.
            m_profileAccessor = ProfileAccessor.getInstance();
            m_leadPersona = Player.PersonaManager.Instance().LocalLeadPersona;
            m_profileAccessor.RequestUserInformation(m_leadPersona.PlatformID);
            // Reset after the request so GameUpdate polls afresh on every visit.
            m_informationProcessed = false;
            m_friendPlatformIds.Clear();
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
            // Runs once per visit, on the first update where profile data is ready.
            if (m_informationProcessed == false && m_profileAccessor.IsProfileDataReady)
            {
                // The player's own ID is appended so their row is ranked among friends; it is
                // added directly to the list ProfileAccessor returned.
                m_friendPlatformIds = m_profileAccessor.GetFriendsPlatformIDStrings();
                if(m_leadPersona != null)
                {
                    m_friendPlatformIds.Add(m_leadPersona.PlatformID.Value);
                }
    
                TriggerRead();
                // The result arrives in GotFriends; from here on the avatar logic below may run.
                m_informationProcessed = true;
            }
            
            if(m_informationProcessed == true && null != m_leaderboardList)
            {
                // Can't be lazy with the timer as we don't want to trigger events for avatars while they are being shuffled off screen
                if (m_storedIndex != m_leaderboardList.CurrentIndex) 
                {
                    m_storedIndex = m_leaderboardList.CurrentIndex;
                    // The scrollbar follows the list index. Resetting the timer and flag restarts
                    // the delay, so avatars wait until scrolling stops.
                    m_chosenScrollbar.CurrentIndex = m_leaderboardList.CurrentIndex;
                    m_avatarTimer = 0.0f;
                    m_avatarsHandled = false;
                }
                else if (m_storedIndex == m_leaderboardList.CurrentIndex && m_chosenList != null)
                {
                    // Accumulates Unity's frame time rather than the timeDelta parameter; at 60
                    // frames per second, 0.75 s is about 45 frames.
                    m_avatarTimer += UnityEngine.Time.deltaTime;
                    if(m_avatarTimer >= m_avatarTimerThreashold && m_avatarsHandled == false)
                    {
                        // Marks as many rows as the pill list has slots, counting from the first
                        // visible item, and skips rows where GetEntry yields no
                        // LeaderboardInfoEntryDescription.
                        int listsize = m_chosenList.ListEntries.Length;
                        for (int i = 0; i < listsize; ++i)
                        {
                            LeaderboardInfoEntryDescription entry = m_leaderboardContentProvider.GetEntry(i + m_leaderboardList.FirstVisibleItemIndex) as LeaderboardInfoEntryDescription;
                            if (null != entry)
                            {
                                entry.CanGetAvatar = true;
                                // Only set when at least one row was marked, so a pass that finds
                                // none is repeated next frame.
                                m_avatarsHandled = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called from GameUpdate and from the retry paths OnErrorRetry and
        /// OnConnectCompleteWithRetry.
        /// </summary>
        private void TriggerRead()
        {
            if (m_state != EState.eState_Off)
            {
                OnlineServices.Leaderboard.GetFriends(OnlineServices.Account.SessionToken, m_friendPlatformIds, this.GotFriends);
            }
        }

        /// <summary>
        /// Callback for the friends read. On success it sorts and numbers the entries, chooses
        /// layout A or B by whether the lead persona's PlatformID is among them, and binds the
        /// chosen list and scrollbar. On failure it shows the read-error popup. Both branches
        /// ignore results that arrive after the page was turned off.
        /// </summary>
        public void GotFriends(bool success, string error, OnlineServices.Contracts.LeaderboardEntries details)
        {
            if (success)
            {
                if (m_state != EState.eState_Off)
                {
                    int entryCount = details.Entries.Count;
                    m_leaderboardContentProvider.Clear();
                    int positionOffset = 1; // rankings entries start from 1
                    int currentIndex = 0;
                    bool localPlayerIsInList = false;

                    // Friends are ordered by points alone, highest first; for example, 900 points
                    // sorts above 750 whatever their divisions.
                    details.Entries.Sort((OnlineServices.Contracts.LeaderboardEntry one, OnlineServices.Contracts.LeaderboardEntry two) => 
                        {
                            int lhs = one.Points;
                            int rhs = two.Points;
                            return rhs.CompareTo(lhs);
                        } );

                    for (int i = 0; i < entryCount; ++i)
                    {
                        // The match uses the persona captured in Open; if an ID appeared twice,
                        // currentIndex would hold the last occurrence.
                        if (details.Entries[i].PlatformID == m_leadPersona.PlatformID.Value)
                        {
                            localPlayerIsInList = true;
                            currentIndex = i;
                        }
                        // Positions are 1-based (sorted index 2 shows as 3), and each row is
                        // flagged as a friend-board row.
                        LeaderboardInfoEntryDescription description = new LeaderboardInfoEntryDescription(i, i + positionOffset, details.Entries[i]);
                        description.FriendLeaderboard = true;
                        m_leaderboardContentProvider.Add(description);
                    }

                    // Layout A ends active exactly when the player is listed and B exactly when
                    // not; the activeSelf checks avoid redundant SetActive calls.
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

                    m_chosenList = null;
                    if (localPlayerIsInList)
                    {
                        m_chosenList = m_leaderboardPillsA;
                        m_chosenScrollbar = m_scrollbarOne;
                    }
                    else
                    {
                        m_chosenList = m_leaderboardPillsB;
                        m_chosenScrollbar = m_scrollbarTwo;
                        // The unlisted player's own row comes from the read's PlayerRank and
                        // PlayerScore.
                        GotEliteRank(details.PlayerRank, details.PlayerScore);
                    }

                    // The provider is attached first so the index refers to the new rows.
                    m_leaderboardList = m_chosenList.GetListInstance() as ScrollingList;
                    m_leaderboardList.SetContentProvider(m_leaderboardContentProvider);
                    m_leaderboardList.CurrentIndex = currentIndex;
                    SetSelected(m_chosenList, false);
                    // CurrentIndex is assigned again after SetSelected, so the list ends on
                    // currentIndex: the player's row, or 0 when unlisted.
                    m_leaderboardList.CurrentIndex = currentIndex;
                    // The scrollbar's range matches the number of rows just added.
                    m_chosenScrollbar.NumEntries = m_leaderboardContentProvider.GetEntryCount();

                    // Replaces the loading action set from Open.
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
        /// Builds the one-row list for a player not among the returned entries. PlatformID, title
        /// loctag and division come from the lead persona, and points from playerScore cast to int.
        /// The shown rank is playerRank + 1, so a rank of 0 displays as 1. Its avatar flag is set
        /// at once, outside the GameUpdate delay.
        /// </summary>
        public void GotEliteRank(long playerRank, long playerScore)
        {
            if (m_state != EState.eState_Off)
            {
                int positionOffset = 1; // rankings entries start from 1
                m_playerNotInListPill._SetActive(true);
                m_leadPlayerList = (ScrollingList)m_playerNotInListPill.GetListInstance();
                m_playerContentProvider.Clear();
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
        /// Bound to UI input; opens the profile of the row at the current index. It relies on
        /// m_leaderboardList, which GotFriends sets.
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
        /// Shows the generic read-error popup. InvalidSessionToken makes Retry sign in before
        /// reading, and any other error retries directly. Cancel leaves for MP_Home, and the popup
        /// closes on a transition into the game.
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
                // The sign-in result goes to OnConnectComplete, which only acts on failure.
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
                if (newStatus != OnlineStatus.StatusType.Online)
                {
                    // Any non-Online status counts as a loss; the checks stop a second popup from
                    // stacking while either leaderboard popup is open or queued.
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
                // Session changes are only reported while the connection is Online, leaving
                // connection drops to OnConnectionStatusChanged.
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
