/*
 * Shows the matchmaking pill overlay and refreshes it every frame while the page is not off.
 * GameUpdate reads the frontend lobby's group state and UiMatchmaking's state, and from them
 * decides which title, body, estimate and elapsed-time strings to show, which colours to use, and
 * whether the pill or the panel backgrounds are visible. It also derives whether matchmaking is
 * active and whether a game was found. Those two flags drive the transition animator's "Active"
 * and "Found" bools, and the progress bar shows the cancel timer. Open resets the flags, hashes
 * the animator parameter names and creates the three cancel sound events that the public
 * properties expose; Close drops them again. Two static helpers report whether matchmaking is
 * running and whether the player is in a group with other members.
 */
using UnityEngine;
using Engine;
using Engine.UI;
using System.Text;
using Engine.Audio;

namespace UI
{
    /// <summary>
    /// Matchmaking pill.
    /// </summary>
    public class OP_Matchmaking : OverlayPage
    {
        // Anim properties.
        private const string c_animPropertyActive = "Active";
        /// <summary>
        /// Both hashes stay 0 until Open computes them from these names, so GameUpdate depends on
        /// Open having run first.
        /// </summary>
        private const string c_animPropertySuccess = "Found";
        private int m_animHashActive = 0;
        private int m_animHashSuccess = 0;

        /// <summary>
        /// These hold the values last pushed to the transition animator. GameUpdate compares them
        /// with the freshly derived active and found values each frame.
        /// </summary>
        private bool m_active = false;
        private bool m_success = false;

        // Triggers the short pulse animation in the matchmaking pill
        private bool m_successTriggered = false;
        /// <summary>
        /// Accumulates frame delta while m_successTriggered is set, and is reset to 0 whenever a
        /// new found transition starts.
        /// </summary>
        private float m_successTimer = 0;
        private const float c_minimumSuccessTime = 2.0f;

        /// <summary>
        /// The placeholder is replaced with a whole number in the translated estimate and
        /// elapsed-time texts.
        /// </summary>
        private static readonly string s_wildcard = "[time]";

        public static readonly int c_pageId = HashUtils.HashString("OP_Matchmaking");

        [ShowInUiEditor]
        public GameObject m_matchmakingPill;
        [ShowInUiEditor]
        public GameObject m_foundPill;
        [ShowInUiEditor]
        public UiText m_estimatedText;
        [ShowInUiEditor]
        public UiText m_timeText;
        [ShowInUiEditor]
        public UiText m_titleText;
        [ShowInUiEditor]
        public UiText m_bodyText;

        /// <summary>
        /// Animator to show/hide the pill.
        /// </summary>
        [ShowInUiEditor]
        public Animator m_transitionAnimator;
        /// <summary>
        /// Animator to visualise progress.
        /// </summary>
        [ShowInUiEditor]
        public Animator m_progAnimator;

        [ShowInUiEditor]
        public UiImage m_pillBackground;
        [ShowInUiEditor]
        public UiImage m_pillBackgroundSmall;
        [ShowInUiEditor]
        public UiImage m_pillBackgroundEx;
        [ShowInUiEditor]
        public UiImage m_pillBackgroundExSmall;
        [ShowInUiEditor]
        public UiImage m_searchingBackground;
        [ShowInUiEditor]
        public UiImage m_frame;
        [ShowInUiEditor]
        public UiImage m_frameSmall;
        [ShowInUiEditor]
        public UiImage m_panelTray;

        // Colours
        [ShowInUiEditor]
        public Color m_searchingColour = default(Color);
        [ShowInUiEditor]
        public Color m_clientColour = default(Color);
        [ShowInUiEditor]
        public Color m_forceHostColour = default(Color);
        [ShowInUiEditor]
        public Color m_forceClientColour = default(Color);
        [ShowInUiEditor]
        public Color m_pillColour = default(Color);
        [ShowInUiEditor]
        public Color m_smallGroupColour = default(Color);
        [ShowInUiEditor]
        public Color m_largeGroupColour = default(Color);

        // Audio
        [ShowInUiEditor]
        public SoundEventDescription m_cancelMatchMakingStartedAudio;
        [ShowInUiEditor]
        public SoundEventDescription m_cancelMatchMakingStoppedAudio;
        [ShowInUiEditor]
        public SoundEventDescription m_cancelMatchMakingTriggeredAudio;

        /// <summary>
        /// These properties return null before Open, after Close, and whenever the matching audio
        /// description is missing or invalid, so callers have to check for null.
        /// </summary>
        public SoundEvent CancelMatchMakingStartedSoundEvent
        {
            get { return m_cancelMatchMakingStartedSoundEvent; }
        }
        public SoundEvent CancelMatchMakingStoppedSoundEvent
        {
            get { return m_cancelMatchMakingStoppedSoundEvent; }
        }
        public SoundEvent CancelMatchMakingTriggeredSoundEvent
        {
            get { return m_cancelMatchMakingTriggeredSoundEvent; }
        }

        // Converted pill
        private GameDesign.GDAnimationBehaviourProgressBar m_progAnim = null;

        /// <summary>
        /// Reused for every string built in GameUpdate, with Length set back to 0 before each one.
        /// </summary>
        private System.Text.StringBuilder m_stringBuilder = new System.Text.StringBuilder(64);

        private SoundEvent m_cancelMatchMakingStartedSoundEvent = null;
        private SoundEvent m_cancelMatchMakingStoppedSoundEvent = null;
        private SoundEvent m_cancelMatchMakingTriggeredSoundEvent = null;

        /// <summary>
        /// Return unique page ID.
        /// </summary>
        public override int GetPageId()
        {
            return c_pageId;
        }

        public override void Open(UiPage originatorPage)
        {
            base.Open(originatorPage);

            // Reset pill.
            m_active = false;
            m_success = false;
            m_successTriggered = false;
            m_successTimer = 0.0f;
            // This can still be null if the animator is not ready yet. GameUpdate retries the
            // lookup once the animator reports it is initialised.
            m_progAnim = m_progAnimator.GetBehaviour<GameDesign.GDAnimationBehaviourProgressBar>();

            m_animHashActive = HashUtils.HashString(c_animPropertyActive);
            m_animHashSuccess = HashUtils.HashString(c_animPropertySuccess);

            m_transitionAnimator.SetBool(m_animHashActive, m_active);
            m_transitionAnimator.SetBool(m_animHashSuccess, m_success);
            // Evaluating the animator with zero time applies the reset bools immediately, rather
            // than on the animator's next tick.
            m_transitionAnimator.Update(0.0f);

            m_cancelMatchMakingStartedSoundEvent = null;
            // Each event is cleared first, so an invalid description leaves the property null
            // instead of holding an event from a previous open.
            if (m_cancelMatchMakingStartedAudio != null && m_cancelMatchMakingStartedAudio.IsValid())
            {
                m_cancelMatchMakingStartedSoundEvent = UiAudio.CreateUISoundEvent(m_cancelMatchMakingStartedAudio);
            }
            m_cancelMatchMakingStoppedSoundEvent = null;
            if (m_cancelMatchMakingStoppedAudio != null && m_cancelMatchMakingStoppedAudio.IsValid())
            {
                m_cancelMatchMakingStoppedSoundEvent = UiAudio.CreateUISoundEvent(m_cancelMatchMakingStoppedAudio);
            }
            m_cancelMatchMakingTriggeredSoundEvent = null;
            if (m_cancelMatchMakingTriggeredAudio != null && m_cancelMatchMakingTriggeredAudio.IsValid())
            {
                m_cancelMatchMakingTriggeredSoundEvent = UiAudio.CreateUISoundEvent(m_cancelMatchMakingTriggeredAudio);
            }
        }


        public override void Close(UiPage causativePage, bool force = false)
        {
            base.Close(causativePage, force);

            m_cancelMatchMakingStartedSoundEvent = null;
            m_cancelMatchMakingStoppedSoundEvent = null;
            m_cancelMatchMakingTriggeredSoundEvent = null;
        }


        // GameObject Update().
        public override void GameUpdate(UiTimeDelta timeDelta)
        {
            base.GameUpdate(timeDelta);

            // The refresh runs in every page state except eState_Off.
            if (m_state != EState.eState_Off)
            {
                // Update pill visualisation.
                bool active = false;
                // These defaults stand when there is no persona manager or no active lobby: all
                // four texts end up hidden, the search colour is m_searchingColour, and active and
                // found stay false.
                bool found = false;
                bool isClient = false;
                Color _searchColour = m_searchingColour;
                Color _pillBackgroundColour = m_pillColour;
                string titleString = null;
                string bodyString = null;
                string estimatedString = null;
                string timeString = null;

                Player.PersonaManager personaManager = Player.PersonaManager.Instance();
                UiMatchmaking uiMatchMaking = UiMatchmaking.Instance();

                if (personaManager != null)
                {
                    Player.FrontendLobbyGroup lobbyGroup = personaManager.FrontendLobby;
                    if (lobbyGroup != null && lobbyGroup.IsActive)
                    {
                        // Leaders and players not in a group follow UiMatchmaking's own state,
                        // while group members follow the lobby's Status.
                        if (lobbyGroup.GroupState == Multiplayer.GroupState.Leader || Player.PersonaManager.Instance().FrontendLobby.GroupState == Multiplayer.GroupState.NotInGroup)
                        {
                            // Are we private matching
                            bool isPrivate = uiMatchMaking.Visibility == UiMatchmaking.MatchMakingVisibility.ePrivate;
                            // A private match shows only the body text. A public one shows the
                            // title together with the estimate and elapsed-time lines built below.
                            if (isPrivate)
                            {
                                bodyString = Engine.Localisation.GetTranslation("lng_network_busy_creating_match");
                            }
                            else
                            {
                                titleString = Engine.Localisation.GetTranslation("lng_matchmaking_title");
                            }

                            // Matchmaking counts as active whenever UiMatchmaking is in any state
                            // other than eIdle, and found is considered only in that case.
                            if (uiMatchMaking.GetCurrentMMState() != UiMatchmaking.EMatchmakingStates.eIdle)
                            {
                                active = true;
                                if (uiMatchMaking.IsFound())
                                {
                                    found = true;
                                }
                            }

                            if (!isPrivate)
                            {
                                // Example: if the translated estimate text were "Est: [time]" and
                                // GetEstimate returned 12.7, the int cast truncates the value,
                                // giving "Est: 12". The translated short-seconds suffix is then
                                // appended to that.
                                m_stringBuilder.Length = 0;
                                m_stringBuilder.Append(Engine.Localisation.GetTranslation(m_estimatedText.rawText));
                                m_stringBuilder.Replace(s_wildcard, ((int)uiMatchMaking.GetEstimate()).ToString());
                                m_stringBuilder.Append(Engine.Localisation.GetTranslation("lng_second_short"));
                                estimatedString = m_stringBuilder.ToString();

                                m_stringBuilder.Length = 0;
                                m_stringBuilder.Append(Engine.Localisation.GetTranslation(m_timeText.rawText));
                                m_stringBuilder.Replace(s_wildcard, ((int)uiMatchMaking.GetTimer()).ToString());
                                m_stringBuilder.Append(Engine.Localisation.GetTranslation("lng_second_short"));
                                timeString = m_stringBuilder.ToString();
                            }
                        }
                        else if (lobbyGroup.GroupState == Multiplayer.GroupState.Member)
                        {
                            // We are a client of a group
                            active = true;
                            // A member is always shown as active, and isClient switches the layout
                            // to the panel and the search colour to the client colour.
                            isClient = true;

                            switch (lobbyGroup.Status)
                            {
                                // Idle shares its branch with default, so any status without its
                                // own case shows the idle group text.
                                case Player.FrontendLobbyGroup.LobbyStatus.Idle:
                                default:
                                    titleString = null;
                                    bodyString = Engine.Localisation.GetTranslation("lng_group_status_idle");
                                    break;
                                // While searching, the member view takes its numbers from the
                                // lobby's EstimatedTime and TotalTime instead of from
                                // UiMatchmaking, using the same placeholder substitution.
                                case Player.FrontendLobbyGroup.LobbyStatus.SearchingForGame:
                                    titleString = Engine.Localisation.GetTranslation("lng_matchmaking_title");
                                    bodyString = null;

                                    m_stringBuilder.Length = 0;
                                    m_stringBuilder.Append(Engine.Localisation.GetTranslation(m_estimatedText.rawText));
                                    m_stringBuilder.Replace(s_wildcard, ((int)lobbyGroup.EstimatedTime).ToString());
                                    m_stringBuilder.Append(Engine.Localisation.GetTranslation("lng_second_short"));
                                    estimatedString = m_stringBuilder.ToString();

                                    m_stringBuilder.Length = 0;
                                    m_stringBuilder.Append(Engine.Localisation.GetTranslation(m_timeText.rawText));
                                    m_stringBuilder.Replace(s_wildcard, ((int)lobbyGroup.TotalTime).ToString());
                                    m_stringBuilder.Append(Engine.Localisation.GetTranslation("lng_second_short"));
                                    timeString = m_stringBuilder.ToString();
                                    break;
                                case Player.FrontendLobbyGroup.LobbyStatus.CreatingPrivateGame:
                                    titleString = null;
                                    bodyString = Engine.Localisation.GetTranslation("lng_network_busy_creating_match");
                                    break;
                                case Player.FrontendLobbyGroup.LobbyStatus.GameFound:
                                    titleString = null;
                                    bodyString = Engine.Localisation.GetTranslation("lng_group_status_game_found");
                                    break;
                                case Player.FrontendLobbyGroup.LobbyStatus.NoGameFound:
                                    titleString = null;
                                    bodyString = Engine.Localisation.GetTranslation("lng_group_status_no_game_found");
                                    break;
                                case Player.FrontendLobbyGroup.LobbyStatus.Loading:
                                    titleString = null;
                                    bodyString = Engine.Localisation.GetTranslation("lng_group_status_loading");
                                    break;
                                case Player.FrontendLobbyGroup.LobbyStatus.PlayingGame:
                                    titleString = null;
                                    bodyString = Engine.Localisation.GetTranslation("lng_group_status_in_game");
                                    break;
                            }

                            _searchColour = m_clientColour;
                        }
                    }
                }
                // Each text is visible only when its string is non-null. SetTranslation is called
                // even when the string is null.
                if (m_titleText != null)
                {
                    m_titleText._SetActive(titleString != null);
                    m_titleText.SetTranslation(titleString);
                }
                if (m_bodyText != null)
                {
                    m_bodyText._SetActive(bodyString != null);
                    m_bodyText.SetTranslation(bodyString);
                }
                if (m_estimatedText != null)
                {
                    m_estimatedText._SetActive(estimatedString != null);
                    m_estimatedText.SetTranslation(estimatedString);
                }
                if (m_timeText != null)
                {
                    m_timeText._SetActive(timeString != null);
                    m_timeText.SetTranslation(timeString);
                }

                // Searching colours for group/solo
                m_searchingBackground.color = _searchColour;

                // Pill background colours for each type
                m_pillBackground.color = _pillBackgroundColour;

                // pill/banner types
                bool isPanel = isClient || uiMatchMaking.Visibility == UiMatchmaking.MatchMakingVisibility.ePrivate;

                // Activate/Deactivate backgrounds and frame
                m_frame._SetActive(!isPanel);// pill and/or panel
                // isPanel is true for group members and for private matches. When it is false, the
                // large frame, both large pill backgrounds and the tray are shown, and the small
                // set below is hidden. When it is true the visibility is reversed, so exactly one
                // set is visible.
                m_pillBackgroundEx._SetActive(!isPanel);// pill
                m_pillBackground._SetActive(!isPanel);// pill
                m_panelTray._SetActive(!isPanel);// panel

                // small pills for Split Screen
                m_frameSmall._SetActive(isPanel);// pill and/or panel
                // The small set follows isPanel directly, the opposite of the large set above.
                m_pillBackgroundExSmall._SetActive(isPanel);// pill
                m_pillBackgroundSmall._SetActive(isPanel);// pill

                if (m_active != active)
                {
                    // Change its state.
                    m_active = active;
                }
                if (m_success != found)
                {
                    // The success window starts only on a change of found from false to true, and
                    // only when no window is already running.
                    if (!m_success && found && !m_successTriggered)
                    {
                        m_successTriggered = true;
                        m_successTimer = 0.0f;
                    }

                    m_success = found;
                }

                // Check if we have exceeded our "found pill" show time (2 seconds)
                if (m_successTriggered)
                {
                    // The window ends once the accumulated delta reaches c_minimumSuccessTime. For
                    // example, with 0.5 per frame it ends on the fourth frame. It also ends as
                    // soon as matchmaking is no longer active.
                    m_successTimer += timeDelta.m_deltaTime;

                    if (m_successTimer >= c_minimumSuccessTime)
                    {
                        m_successTriggered = false;
                    }

                    if (!m_active)
                    {
                        m_successTriggered = false;
                    }
                }

                // The bools are written only when they differ from the animator's current value.
                if (m_transitionAnimator.GetBool(m_animHashActive) != m_active)
                {
                    m_transitionAnimator.SetBool(m_animHashActive, m_active);
                }
                if (m_transitionAnimator.GetBool(m_animHashSuccess) != m_success)
                {
                    m_transitionAnimator.SetBool(m_animHashSuccess, m_success);
                }

                if (m_active)
                {
                    // Progress animation.
                    if (m_progAnim == null && m_progAnimator.isInitialized)
                    {
                        // Retries the lookup that may have failed in Open, now that the animator
                        // is initialised.
                        m_progAnim = m_progAnimator.GetBehaviour<GameDesign.GDAnimationBehaviourProgressBar>();
                    }
                    if (m_progAnim != null)
                    {
                        // Progress is the cancel timer plus this frame's delta, divided by the
                        // cancel threshold. For example, a timer of 1.5, a delta of 0.5 and a
                        // threshold of 4 give 0.5.
                        float cancelTimer = uiMatchMaking.GetCancelTimer() + timeDelta.m_deltaTime;
                        float cancelTimerThreshold = uiMatchMaking.GetCancelThreshold();
                        float t = cancelTimer / cancelTimerThreshold;

                        m_progAnim.Progress = t;
                    }
                }
            }
        }

        /// <summary>
        /// A group member always counts as matchmaking, whatever the lobby status. Leaders and
        /// players not in a group count only while UiMatchmaking is not in eIdle, and any other
        /// group state returns false.
        /// </summary>
        public static bool IsMatchmakingActive()
        {
            bool matchmaking = false;

            if (Player.PersonaManager.Instance().FrontendLobby.GroupState == Multiplayer.GroupState.Member)
            {
                matchmaking = true;
            }
            else if (Player.PersonaManager.Instance().FrontendLobby.GroupState == Multiplayer.GroupState.Leader || Player.PersonaManager.Instance().FrontendLobby.GroupState == Multiplayer.GroupState.NotInGroup)
            {
                if (UiMatchmaking.Instance().GetCurrentMMState() != UiMatchmaking.EMatchmakingStates.eIdle)
                {
                    matchmaking = true;
                }
            }

            return matchmaking;
        }

        /// <summary>
        /// A member counts as grouped, and so does a leader with more than one member. A leader who
        /// is alone, or a player not in a group, returns false.
        /// </summary>
        public static bool IsInActiveGroup()
        {
            bool grouped = false;

            // If any of these are active we know we are groupd
            if (Player.PersonaManager.Instance().FrontendLobby.GroupState == Multiplayer.GroupState.Member)
            {
                grouped = true;
            }
            else if (Player.PersonaManager.Instance().FrontendLobby.GroupState == Multiplayer.GroupState.Leader
                    && Player.PersonaManager.Instance().FrontendLobby.MemberCount > 1)
            {
                grouped = true;
            }

            return grouped;
        }
    }
}
