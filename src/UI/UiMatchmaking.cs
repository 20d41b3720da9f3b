/*
 * Runs matchmaking as a state machine that Update advances once per frame. BeginMatchMaking, or
 * JoinGameAsSlave for a member told to join by its frontend leader, resets the shared fields and
 * picks the first state. A matchmaking search goes through creating a game group and sending a
 * request to the online matchmaking service. The found match is then either hosted (wait for
 * members, start a local server, fill free slots with AI) or joined as a client, until
 * ProceedToLoading launches the playlist. Every state change goes through SetInternalState, which
 * stamps the time that the timeouts in CheckStateTimeOut measure. Errors and cancels end in
 * EndMatchMaking, whose group-shutdown callback sets the state back to idle.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using Gameplay;
using Player;
using Multiplayer;
using Engine;
using Engine.UI;
using OnlineServices;

namespace UI
{
    /// <summary>
    /// The public interface for triggering matchmaking. The main class for matchmaking.
    /// </summary>
    public class UiMatchmaking
    {
        /// <summary>
        /// Static buffer that only SendMatchMakingRequest uses, to build the playlist variant
        /// string. Setting Length to 0 before each use means nothing carries over from the previous
        /// request.
        /// </summary>
        private static StringBuilder s_stringBuilder = new StringBuilder(128);
        //----------------
        // Data
        //----------------
        
        // Private members
        Gameplay.EPlaylistType m_playlistType;
        /// <summary>
        /// Overwritten by BeginMatchMaking. EndMatchMaking reuses it, together with m_playlistType
        /// and m_matchMakingVisibility, when a restart is pending.
        /// </summary>
        Gameplay.ELobbyType m_lobbyType = Gameplay.ELobbyType.Quick;

        // Singleton.
        private static UiMatchmaking m_instance = null;


        /// <summary>
        /// Set only by BeginMatchMaking. ePrivate turns off hold-to-cancel, forces the last-attempt
        /// flag, replaces the rule attribute tags and zeroes the reported matchmaking time cost.
        /// </summary>
        private MatchMakingVisibility m_matchMakingVisibility;
        /// <summary>
        /// Handle of the single outstanding service request. While it is non-null,
        /// SendMatchMakingRequest refuses to send another and raises a find-fail error. The result
        /// callback clears it, and so does EndMatchMaking after cancelling it.
        /// </summary>
        RequestWrapper m_pendingMatchMakingRequest = null;

        /// <summary>
        /// Seconds since ResetMatchMaking or StartMatchmakingTimer last zeroed it. It grows only in
        /// the eRunning and eClientJoinedWaitForApproval states.
        /// </summary>
        float m_timer;
        /// <summary>
        /// Seconds since BeginMatchMaking or BeginMatchMakingSlave, added to on every Update in
        /// every state. OnGameNotAvailable compares it with m_nextMatchMakingTimeOut, status
        /// messages carry it, and ProceedToLoading truncates it to whole seconds as the time cost.
        /// </summary>
        float m_totalTimer = 0;
        /// <summary>
        /// Rounded average wait from CalculateMatchmakingDurationEstimate. It is exposed through
        /// GetEstimate and sent with the SearchingForGame status.
        /// </summary>
        float m_estimate;
        /// <summary>
        /// How long the cancel button has been held. It rises while the button is held and falls
        /// while it is released, and it is clamped to the range 0 to m_cancelThreshold.
        /// </summary>
        float m_cancelTimer;
        /// <summary>
        /// Hold time needed to cancel. ResetMatchMaking sets it to one second.
        /// </summary>
        float m_cancelThreshold;

        /// <summary>
        /// Written only by SetInternalState, which also moves the old value into m_lastState.
        /// </summary>
        EMatchmakingStates m_currentState;
        /// <summary>
        /// GameTime.LocalTime at the latest state change, the base for GetTimeInCurrentState. A
        /// successful matchmaking result also restamps it.
        /// </summary>
        float m_internalStateTimeStamp = 0;

        /// <summary>
        /// The state before the latest SetInternalState call, exposed through GetLastMMState.
        /// </summary>
        EMatchmakingStates m_lastState;
        /// <summary>
        /// The state in which the latest matchmaking error was raised, copied by
        /// TriggerMatchmakingError. BeginMatchMaking resets it to eIdle.
        /// </summary>
        EMatchmakingStates m_errorState;
        
        /// <summary>
        /// LobbyID of this client's own game group, captured just before the request is sent.
        /// OnGameAvailable compares it with the lobby that the result says to join; if they are
        /// equal, this group hosts.
        /// </summary>
        ulong m_localGameGroupId = 0;
        /// <summary>
        /// When true, the request is sent as exclusive and CanStartSinglePlayerGame returns true.
        /// BeginMatchMaking sets it for private searches or a timeout under one second.
        /// OnGameNotAvailable sets it once m_totalTimer passes m_nextMatchMakingTimeOut.
        /// </summary>
        bool m_lastAttemptMatchMaking = false;
        /// <summary>
        /// Number of retries since BeginMatchMaking, bitwise OR-ed into the rule attribute tags of
        /// public and unset requests.
        /// </summary>
        int  m_matchMakingCycleCount = 0;
        /// <summary>
        /// A point on the m_totalTimer scale. BeginMatchMaking zeroes it and adds one configured
        /// timeout, so with a configured value of 30, a failed result after 30 seconds marks the
        /// next request as the last attempt.
        /// </summary>
        float m_nextMatchMakingTimeOut = 0;
        /// <summary>
        /// Set by OnPmlCancelMatchmaking when no search is busy. Until BeginMatchMaking or
        /// BeginMatchMakingSlave clears it, TriggerMatchmakingError shows the suspension popup in
        /// place of its own error.
        /// </summary>
        bool m_wasSuspendedDuringSearch = false;
        
        /// <summary>
        /// Member count that HaveSpawnedAllExpectedPlayers must reach exactly. OnGameAvailable sets
        /// it from the level's maximum player count, and JoinGameAsSlave sets it from the count it
        /// is given.
        /// </summary>
        int m_totalNumExpectedPlayers = 0;

        bool m_gameFound = false;
        /// <summary>
        /// Set by RestartMatchMaking. EndMatchMaking starts a new search with the stored settings
        /// when it sees this, then clears it.
        /// </summary>
        bool m_restarting = false;
        /// <summary>
        /// When true, join and connection errors offer only an OK button instead of retry and
        /// cancel.
        /// </summary>
        bool m_joiningGameAsSlave = false;
        /// <summary>
        /// Arms JoinGameAsSlave. It is ignored unless BeginMatchMakingSlave has set this first.
        /// </summary>
        bool m_hasSlaveRecievedBegin = false;

        /// <summary>
        /// Seconds, compared with GetTimeInCurrentState. The host uses this limit for members
        /// joining the platform session, for connections being established and for members joining
        /// the network session; after it, the host goes on without the members that are missing.
        /// </summary>
        readonly float MaxTimeForHostToWaitForClientsToJoinGameLobby = 20.0f;
        /// <summary>
        /// Seconds the group leader waits in eWaitForAllClients before loading anyway and purging
        /// the members that have not spawned.
        /// </summary>
        readonly float MaxTimeForHostToWaitForClientsToSpawnPlayers = 20.0f;
        /// <summary>
        /// Seconds after which CheckStateTimeOut raises the error that belongs to the current
        /// phase.
        /// </summary>
        readonly float MaxTimeGeneralTimeOut = 60.0f;
        /// <summary>
        /// Rule attribute tag that replaces the usual tags when the search is private.
        /// </summary>
        readonly int MatchMakingForceImmediateSolo = 1343246352;
        /// <summary>
        /// Base rule attribute tag for public and unset searches, combined with the retry count.
        /// </summary>
        readonly int MatchMakingBackwardCompatibility = 263127040;

        //----------------
        // Data Access
        //----------------
        
        public int JoinRetryCount { get { return 0; } }

        // Local Player Data
        List<Player.PlatformID> m_membersToPurge = new List<Player.PlatformID>(12);

        // Access
        //-------
        public UiMatchmaking()
        {
            // The most recently constructed instance becomes the one that Instance returns;
            // constructing another replaces it.
            m_instance = this;
        }

        public static UiMatchmaking Instance()
        {
            return m_instance;
        }

        public bool IsRunning()
        {
            return (m_currentState == EMatchmakingStates.eRunning);
        }

        /// <summary>
        /// True in every state except idle and success, including eReportError and the wait for the
        /// game group to shut down after an end.
        /// </summary>
        public  bool IsBusy()
        {
            return m_currentState != EMatchmakingStates.eIdle && m_currentState != EMatchmakingStates.eSuccess;
        }

        public  bool IsFound()
        {
            return m_gameFound;
        }

        public float GetEstimate()
        {
            return m_estimate;
        }

        public float GetTimer()
        {
            return m_totalTimer;
        }

        public float GetCancelThreshold()
        {
            return m_cancelThreshold;
        }
        
        public float GetCancelTimer()
        {
            return m_cancelTimer;
        }

        public EMatchmakingStates GetCurrentMMState()
        {
            return m_currentState;
        }

        public EMatchmakingStates GetLastMMState()
        {
            return m_lastState;
        }

        public EMatchmakingStates GetErrorMMState()
        {
            return m_errorState;
        }

        /// <summary>
        /// Reads the lobby type from LevelLoadingContext, not from m_lobbyType. BeginMatchMaking
        /// copies m_lobbyType there before calling RefreshMatchmakingTimeOutTime, so the two agree
        /// at that point.
        /// </summary>
        private bool IsRanked()
        {
            return LevelLoadingContext.Instance().LobbyType == ELobbyType.Ranked;
        }

        public bool HasSlaveRecievedBegin
        {
            // Has a public setter as well, so code outside this class can disarm or arm
            // JoinGameAsSlave.
            get { return m_hasSlaveRecievedBegin; } 
            set { m_hasSlaveRecievedBegin = value; }
        }

        
        public MatchMakingVisibility Visibility
        {
            get { return m_matchMakingVisibility; }
        }

        /// <summary>
        /// Chooses the configured soft timeout for ranked lobbies and the hard timeout otherwise,
        /// then adds it to the running timeout.
        /// </summary>
        void RefreshMatchmakingTimeOutTime()
        {
            int baseTime = 0;
            if (IsRanked())
            {
                ServerConfiguration.GetValue(ServerConfiguration.KnowValues.Config_MatchmakingTimeout_Soft, out baseTime);
            }
            else
            {
                ServerConfiguration.GetValue(ServerConfiguration.KnowValues.Config_MatchmakingTimeout_Hard, out baseTime);
            }
            // The value is added, not assigned. BeginMatchMaking zeroes the field first and calls
            // this once, so the result equals one configured timeout.
            m_nextMatchMakingTimeOut += baseTime;
        }
        
        
        /// <summary>
        /// The integer division runs before FloorToInt, so the result is five times (average / 5,
        /// rounded down) plus five. An average of 12 gives 17 / 5 = 3, so 15; an average of 15
        /// gives 20 / 5 = 4, so 20.
        /// </summary>
        static int CalculateMatchmakingDurationEstimate(ELobbyType lobbyType)
        {
            int averageMatchmakingTime = lobbyType == ELobbyType.Ranked ? Matchmaking.AverageMatchmakingTimeRanked : Matchmaking.AverageMatchmakingTimeNonRanked;
            return Mathf.FloorToInt(((averageMatchmakingTime + 5) / 5) * 5);
        }

        //-------
        // Methods
        //-------

        /// <summary>
        /// Initialises matchmaking.
        /// </summary>
        public void Initialise()
        {
            // Going back to idle also broadcasts the Idle status to the frontend group.
            Reset();
        }

        /// <summary>
        /// Closes down matchmaking.
        /// </summary>
        public void Shutdown()
        {
           
        }

        /// <summary>
        /// Resets matchmaking back to its default state.
        /// </summary>
        public void Reset()
        {
            // Goes through SetInternalState so that the Idle status broadcast also happens.
            SetInternalState(EMatchmakingStates.eIdle);
        }

        /// <summary>
        /// Make the local persona ready for matchmaking.
        /// </summary>
        public bool BeginMatchMaking(ELobbyType lobbyType, EPlaylistType playlistType, MatchMakingVisibility visibiity = MatchMakingVisibility.ePublic)
        {
            // Store settings
            m_lobbyType = lobbyType;
            // The stored settings are reused by EndMatchMaking when a restart is pending.
            m_playlistType = playlistType;
            m_matchMakingVisibility = visibiity;

            // do not destroy the memberships here before the lobby is ready!
            GameLobbyGroup groupLobby = PersonaManager.Instance().GameLobby;

            // Tears down any previous game lobby and network session. The null callback means no
            // state change fires when that shutdown completes.
            groupLobby.ShutdownLobby(null);
            MMNetworkManager.StopMMNetworkGameSession(true);
            // LevelLoadingContext must hold the new lobby type and playlist before the timeout,
            // estimate and request code read them.
            LevelLoadingContext.Instance().LobbyType = m_lobbyType;
            LevelLoadingContext.Instance().SetPlaylist(m_lobbyType, m_playlistType);
            
            
            
            //----
            m_errorState = EMatchmakingStates.eIdle;
            // Clears every per-search flag so that nothing from a previous search affects this
            // one.
            m_lastAttemptMatchMaking = false;
            m_nextMatchMakingTimeOut = 0.0f;
            m_wasSuspendedDuringSearch = false;
            m_joiningGameAsSlave = false;

            m_totalNumExpectedPlayers = 0;
            m_gameFound = false;
            m_restarting = false;
            m_matchMakingCycleCount = 0;
            // Must run after m_nextMatchMakingTimeOut is zeroed and the lobby type is stored,
            // because it adds to the field and reads IsRanked.
            RefreshMatchmakingTimeOutTime();

            // A configured timeout under one second makes the very first request the last attempt:
            // it is exclusive and allows a single-player start.
            if (m_nextMatchMakingTimeOut < 1.0f)
            {
                m_lastAttemptMatchMaking = true;
            }

            // A private search is always treated as the last attempt.
            if (visibiity == MatchMakingVisibility.ePrivate)
            {
                m_lastAttemptMatchMaking = true;
            }

            // Without a playlist or while offline the method returns false and the state stays
            // unchanged, even though the old lobby was already shut down above.
            if (LevelLoadingContext.Instance().CurrentPlaylist == null)
            {
                return (false);
            }

            if (!NetworkStateController.Instance().IsOnline())
            {
                return (false);
            }

            // Opens the game lobby. ResetMatchMaking opens it again only if it is still closed.
            groupLobby.OpenLobby();

            ResetMatchMaking();

            // go to match making! --------------------
            if (Engine.GameStateManager.Instance().InFrontend &&
                Engine.UI.MenuSystem.Instance().GetPageIsActiveOrInHistory(MP_Play.c_pageId))
            {
                // In the frontend, with the play page active or in the history, the menu goes back
                // to the home page.
                Engine.UI.MenuSystem.Instance().Back(MP_Home.c_pageId, false);
            }
            // ----------------------------------------

            m_totalTimer = 0.0f;
            // The state machine starts here. m_totalTimer was zeroed just before, so the timeout
            // comparison counts from this call.
            SetInternalState(EMatchmakingStates.eWaitingForValidFrontendGroup);

            return true;
        }

        /// <summary>
        /// Prepares a non-leader member to follow its leader. It leaves the state unchanged and
        /// only arms JoinGameAsSlave and clears the timers and flags.
        /// </summary>
        public void BeginMatchMakingSlave()
        {
            m_totalTimer = 0.0f;
            m_wasSuspendedDuringSearch = false;
            m_gameFound = false;
            m_hasSlaveRecievedBegin = true;
        }
        
        //-------
        
        public void JoinGameAsSlave(ulong gameToJoin, int totalNumPlayers)
        {
            // Ignores the join unless BeginMatchMakingSlave armed it first.
            if(m_hasSlaveRecievedBegin != true)
            {
                return;
            }
            
            // Outside the frontend, the join is dropped and the arming is cleared, so a later join
            // is ignored until BeginMatchMakingSlave runs again.
            if (Engine.GameStateManager.Instance().InFrontend == false)
            {
                m_hasSlaveRecievedBegin = false;
                return;
            }

            GameLobbyGroup groupLobby = PersonaManager.Instance().GameLobby;

            // The state is set before activation because OnGameGroupJoined ignores calls that
            // arrive in any other state.
            SetInternalState(EMatchmakingStates.eJoiningGameGroupAsSlave);
            groupLobby.ShutdownLobby(null);        
            
            // Joins the given lobby id; OnGameGroupJoined then moves on to the approval wait or
            // raises a join error.
            groupLobby.ActivateLobby( new IMultiplayerGroupEvents.OnCompletionDelegate(OnGameGroupJoined), gameToJoin, false );
            
            // Marks the slave path so that later join and connection errors offer no retry.
            m_joiningGameAsSlave = true;
            m_totalNumExpectedPlayers = totalNumPlayers;

            m_gameFound = true;
        }
        
        //-------

        /// <summary>
        /// Called every frame by the algorithm system.
        /// This function updates the internal logic.
        /// </summary>
        public void Update()
        {
            // Fetched once per frame and shared by the state cases below.
            GameLobbyGroup groupLobby = PersonaManager.Instance().GameLobby;

            // Grows in every state, idle included; BeginMatchMaking and BeginMatchMakingSlave zero
            // it.
            m_totalTimer = m_totalTimer + Time.deltaTime;

            // Runs before the switch. A cancel completed here puts the machine in the state that
            // waits for group shutdown, which has no case below, so nothing else runs this frame.
            CheckForCancelPressed();

            // switch current state
            switch (m_currentState)
            {
                // Waits until the UI server is neither busy nor busy with a group before touching
                // the game group.
                case EMatchmakingStates.eWaitingForValidFrontendGroup:
                    {
                        if (!UiServer.Instance().IsBusy() && !UiServer.Instance().IsGroupBusy())
                        {
                             SetInternalState(EMatchmakingStates.eCreateGameGroup);
                        }
                        break;
                    }
                // If no game group exists, one is created (lobby id 0) and OnGameGroupCreated
                // advances the state. Otherwise the existing group is shut down first; its
                // callback returns to eWaitingForValidFrontendGroup, and this case runs again with
                // no group.
                case EMatchmakingStates.eCreateGameGroup:
                    {
                        // destroy existing group
                        if (groupLobby.GroupState == GroupState.NotInGroup)
                        {
                            SetInternalState(EMatchmakingStates.eWaitingForGameGroupCreation);
                            groupLobby.ActivateLobby( new IMultiplayerGroupEvents.OnCompletionDelegate(OnGameGroupCreated), 0, false );
                        }
                        else
                        {
                            SetInternalState(EMatchmakingStates.eWaitingForGameGroupDestructionPreMatchMaking);
                            groupLobby.ShutdownLobby( new IMultiplayerGroupEvents.OnCompletionDelegate(OnGameGroupDestroyedPreMatchMaking) );
                        }
                        break;
                    }
                // Only the timeout is checked here; OnGameGroupCreated moves the state on.
                case EMatchmakingStates.eWaitingForGameGroupCreation:
                    {
                        CheckStateTimeOut();
                        break;
                    }
                // A one-frame state: it tells the frontend group that matchmaking has begun, sends
                // the request, starts the timer and broadcasts the status before moving to
                // eRunning.
                case EMatchmakingStates.eBeginMatchmakingRequest:
                    {
                        PersonaManager.Instance().FrontendLobby.SendBeginMatchMaking();
                        
                        // Captured before the request so that OnGameAvailable can tell whether the
                        // match is hosted by this group.
                        m_localGameGroupId = groupLobby.LobbyID;
                        
                        SendMatchMakingRequest();

                        StartMatchmakingTimer();

                        if (Visibility == MatchMakingVisibility.ePrivate)
                        {
                            FrontendLobbyGroup.SendStatus(FrontendLobbyGroup.LobbyStatus.CreatingPrivateGame);
                        }
                        else
                        {
                            FrontendLobbyGroup.SendStatus(FrontendLobbyGroup.LobbyStatus.SearchingForGame, m_totalTimer, m_estimate);
                        }

                        SetInternalState(EMatchmakingStates.eRunning);
                        break;
                    }
                // Polls for the result that OnMatchmakingResultReceived stores. A game that is not
                // available leads to eRetry; the next frame goes back to
                // eWaitingForValidFrontendGroup, where the old game group is shut down, a new one
                // is made and another request is sent with the raised cycle count.
                case EMatchmakingStates.eRunning:
                    {
                        m_timer += Time.deltaTime;
                        
                        if (NetworkStateController.Instance().IsMatchMakingResultReceived())
                        {
                            // IsGameAvailable is told whether a single-player start is allowed,
                            // which is the case only on the last attempt.
                            if (NetworkStateController.Instance().IsGameAvailable(this.CanStartSinglePlayerGame()))
                            {
                                OnGameAvailable();
                            }
                            else
                            {
                                bool retryMatchmaking = false;
                                OnGameNotAvailable(out retryMatchmaking);
                                if(retryMatchmaking)
                                {
                                    SetInternalState(EMatchmakingStates.eRetry);
                                    m_matchMakingCycleCount += 1;
                                }
                            }
                        }

                        break;
                    }
                // Reached only by the host, from OnGameAvailable.
                case EMatchmakingStates.eHostWaitForMembersToJoinPlatformSession:
                    {
                        HostWaitForMembersToJoinPlatformSession();
                        break;
                    }
                // Reached by a frontend leader that does not host, after its own game group is
                // shut down. It joins the host's lobby from the result, or goes straight to the
                // approval wait if it is already in that lobby.
                case EMatchmakingStates.eTriggerJoiningGameGroupAsFEGroupLeader:
                    {
                        ulong activeGameGroupId = NetworkStateController.Instance().FindGameLobbyToJoin();
                        if(groupLobby.LobbyID != activeGameGroupId)
                        {
                            SetInternalState(EMatchmakingStates.eWaitingForJoinGameGroupAsFEGroupLeader);
                            groupLobby.ActivateLobby(new IMultiplayerGroupEvents.OnCompletionDelegate(OnGameGroupJoined),
                               activeGameGroupId, false);
                        }
                        else
                        {
                            SetInternalState(EMatchmakingStates.eClientJoinedWaitForApproval); 
                        }
                            
                        break;
                    }
                // Both join paths only wait here; OnGameGroupJoined moves them on or raises a join
                // error.
                case EMatchmakingStates.eJoiningGameGroupAsSlave:
                case EMatchmakingStates.eWaitingForJoinGameGroupAsFEGroupLeader:
                    {
                        CheckStateTimeOut();
                        break;
                    }
                // Waits for the game group leader to approve the local lead. Non-hosts then start
                // their peer connections; the host starts its own in CreateHost.
                case EMatchmakingStates.eClientJoinedWaitForApproval:
                    {
                        m_timer += GameTime.DeltaTime;
                       
                        bool isLocalPersonaLeadApprovedInTheGroupLobby = groupLobby.IsLocalLeadApprovedByGroupLead();
                                                
                        if (isLocalPersonaLeadApprovedInTheGroupLobby)
                        {
                            if (NetworkStateController.Instance().AmITheHost() != true)
                            {
                                 groupLobby.EstablishConnections(false);
                            }
                            
                            SetInternalState(EMatchmakingStates.eWaitingToEstablishConnections);
                            
                        }                      
                        
                        CheckStateTimeOut();
                        break;
                    }
                // The host calls CreateHost once every connected member is established, or after
                // the wait limit. For example, with three members and one of them disconnected,
                // two are connected, and CreateHost runs when the local member and one remote
                // member are established. The host branch never calls CheckStateTimeOut.
                case EMatchmakingStates.eWaitingToEstablishConnections:
                    {
                        if (NetworkStateController.Instance().AmITheHost())
                        {
                            int numClientsConnected = GetNumberOfConnectedHumansInPlatformSession();
                            int numberOfEstablishedMembers = GetNumberOfEstablishedMembers();
                            float timeInCurrentState = GetTimeInCurrentState();
                            if ((numberOfEstablishedMembers > 0 && numberOfEstablishedMembers == numClientsConnected) ||
                                timeInCurrentState > MaxTimeForHostToWaitForClientsToJoinGameLobby)
                            {
                                CreateHost();
                            }
                        }
                        else
                        {
                            // A non-host needs the game group leader: if it is missing or
                            // disconnected, that is a connection error; once its connection is
                            // established, the client is set up.
                            GroupMember groupLeader = groupLobby.GroupLeader;

                            if (groupLeader == null || groupLeader.IsDisconnected())
                            {
                                TriggerConnectionError();
                            }
                            else
                            {
                                bool isMemberEstablished = IsMemberEstablished(groupLeader);
                                if (isMemberEstablished)
                                {
                                    SetInternalState(EMatchmakingStates.eSetUpClient);
                                }
                            }
                            
                            CheckStateTimeOut();
                        }
                        break;
                    }
                // SetUpClient is called every frame until the network client is connected; the
                // general timeout ends a setup that takes too long.
                case EMatchmakingStates.eSetUpClient:
                    {
                        SetUpClient();
                        CheckStateTimeOut();
                        break;
                    }
                case EMatchmakingStates.eHostWaitForMembersToJoinUnitySession:
                    {
                        HostWaitForMembersToJoinUnitySession();
                        break;
                    }
                // Waits until the local lead persona has a network proxy before sending its
                // individual data and waiting for the other members.
                case EMatchmakingStates.eClientWaitForLocalNetworkProxy:
                    {
                        if (GetLocalLeadHasNetworkProxy())
                        {
                            groupLobby.SendIndividual();
                            SetInternalState(EMatchmakingStates.eWaitForAllClients);
                        }
                        CheckStateTimeOut();
                        break;
                    }
                case EMatchmakingStates.eWaitForAllClients:
                    {
                        // The group leader marks its own spawn flag once the member count reaches
                        // the expected total, and loads when every human member has that flag.
                        if (groupLobby.GroupState == GroupState.Leader)
                        {
                            if (HaveSpawnedAllExpectedPlayers())
                            {
                                SetLocalLeadHasSpawnedAllPlayers(true);
                            }

                            if (HaveAllClientsSpawnedAllExpectedPlayers())
                            {
                                SetInternalState(EMatchmakingStates.eProceedToLoading);
                            }
                            else if (GetTimeInCurrentState() > MaxTimeForHostToWaitForClientsToSpawnPlayers)
                            {
                                SetInternalState(EMatchmakingStates.eProceedToLoading);
                                
                                // The purge list is shared with
                                // FindMembersThatDidNotJoinUnitySessionInTime and is rebuilt from
                                // empty here.
                                m_membersToPurge.Clear();
                                int numMembers = groupLobby.MemberCount;
                                for (int index = 0; index < numMembers; ++index)
                                {
                                    Player.Persona currentMember = groupLobby.GetMemberByArrayIndex(index);
                                    if (currentMember.IsNPC)
                                    {
                                        continue;
                                    }

                                    if (currentMember.GetDAO<DAOSyncPoint>().SpawnedAllPlayers == false)
                                    {
                                        if (currentMember.IsLocal)
                                        {
                                            TriggerConnectionError();
                                            break;
                                        }

                                        m_membersToPurge.Add(currentMember.PlatformID);
                                    }
                                }

                                DealWithMembersToPurge();
                            }
                        }
                        else
                        {
                            
                            // A non-leader marks its time sync once GameTime has received enough
                            // reliable entries, marks its spawn flag once the member count is
                            // reached, and waits for the host's load request once both are set.
                            if (GameTime.HaveReceivedEnoughReliableEntries)
                            {
                                SetLocalLeadHasTimeSync(true);
                            }
                            
                            if (HaveSpawnedAllExpectedPlayers())
                            {
                                SetLocalLeadHasSpawnedAllPlayers(true);
                            }

                            if(GetLocalLeadHasSpawnedAllPlayers() && GetLocalLeadHasTimeSync())
                            {
                                SetInternalState(EMatchmakingStates.eProceedToLoading);
                            }
                            
                            CheckStateTimeOut();
                        }
                        break;
                    }
                // Called every frame. A host finishes at once; a networked client does nothing
                // here until ClientHandleProceedToLoadingRequest moves it to success, so the
                // general timeout ends a wait that is too long.
                case EMatchmakingStates.eProceedToLoading:
                    {
                        ProceedToLoading();
                        CheckStateTimeOut();
                        break;
                    }
                // Both eCancelling and eEnd end matchmaking and shut down the game group.
                case EMatchmakingStates.eCancelling:
                    {
                        EndMatchMaking(null, true);
                        break;
                    }
                // One frame of eRetry, then the search starts again from the frontend group check
                // without resetting the timers or the flags.
                case EMatchmakingStates.eRetry:
                    {
                        SetInternalState(EMatchmakingStates.eWaitingForValidFrontendGroup);
                        break;
                    }
                case EMatchmakingStates.eEnd:
                    {
                        EndMatchMaking(null, true);
                        break;
                    }
            }
        }

        //-------

        public bool GetAllowSinglePlayer()
        {
            // Always true, so CanStartSinglePlayerGame depends only on the last-attempt flag.
            return true;
        }

        // disabled for now, can be turned back on, if we have console codes
        public bool GetFreeQuitEnabled()
        {
            return (false);
        }

        /// <summary>
        /// Passed to IsGameAvailable; true only once the last attempt has been reached.
        /// </summary>
        private bool CanStartSinglePlayerGame()
        {
            bool offlinePlayAllowed = GetAllowSinglePlayer();
            // if out of match-making time, go ahead and launch offline...
            if (offlinePlayAllowed && m_lastAttemptMatchMaking)
            {
                return (true);
            }

            return (false);
        }

        /// <summary>
        /// Match making found but game is not ready yet
        /// </summary>
        private void OnGameAvailable()
        {
            // Marks the match as found before the host or joiner path is chosen.
            m_gameFound = true;

            // The host is the group whose own game lobby is the one named in the result. For
            // example, if the result names lobby 42 and m_localGameGroupId is 42, this group
            // hosts; otherwise it shuts its lobby down and joins lobby 42.
            bool isHost = (NetworkStateController.Instance().FindGameLobbyToJoin() == m_localGameGroupId) ? true : false;

            if(isHost)
            {
                SetInternalState( EMatchmakingStates.eHostWaitForMembersToJoinPlatformSession );
            }
            else
            {
                GameLobbyGroup groupLobby = PersonaManager.Instance().GameLobby;
                
                // The state is set before shutdown, and the shutdown callback moves on to
                // eTriggerJoiningGameGroupAsFEGroupLeader.
                SetInternalState( EMatchmakingStates.eWaitingForGameGroupDestructionBeforeJoining );
                groupLobby.ShutdownLobby( new IMultiplayerGroupEvents.OnCompletionDelegate(OnGameGroupDestroyedPreJoining) );
            }

            ulong matchMadeGameGroupId = NetworkStateController.Instance().FindGameLobbyToJoin();

            // The level's maximum player count becomes the member total that the spawn checks must
            // reach.
            m_totalNumExpectedPlayers = GetTotalNumberOfExpectedPlayers();
            
            FrontendLobbyGroup frontEndGroupLobby = PersonaManager.Instance().FrontendLobby;
            // Only the frontend group leader sends the game lobby id and the expected total to the
            // frontend group and sets the GameFound status.
            if(frontEndGroupLobby.GroupState == GroupState.Leader)
            {
                frontEndGroupLobby.SendJoinGame( matchMadeGameGroupId, m_totalNumExpectedPlayers);
                frontEndGroupLobby.SetStatus(FrontendLobbyGroup.LobbyStatus.GameFound);
            }
        }

        /// <summary>
        /// Match making found but game is not ready yet or an error has occurred
        /// </summary>
        private void OnGameNotAvailable(out bool needToRetry)
        {
            // A result with no game always asks for a retry. Only the last-attempt flag changes:
            // with a timeout of 30, a result at 31 seconds of m_totalTimer makes the next request
            // exclusive and allows a single-player start.
            needToRetry = true;

            if (m_totalTimer > m_nextMatchMakingTimeOut)
            {
                m_lastAttemptMatchMaking = true;
            }
        }

        /// <summary>
        /// Match making found but game is not ready yet or an error has occurred, force cancel!
        /// </summary>
        private void OnGameNotAvailableCancel()
        {
            TriggerMatchmakingCancel();
        }

        #region Array of Personas Finding
        //--
        private int GetNumberOfEstablishedMembers()
        {
            // Counts the local member, plus every remote member whose platform connection reports
            // itself as established. CreateHost compares this count with the number of connected
            // members.
            GameLobbyGroup groupLobby = PersonaManager.Instance().GameLobby;

            List<GroupMember> members = groupLobby.InternalMembers;
            int numMembers = members.Count;
            int numberOfEstablishedMembers = 0;

            for (int i = 0; i < numMembers; ++i)
            {
                Steam.SteamNetworkConnection networkConnection = members[i].NetworkConnection() as Steam.SteamNetworkConnection;
                if (networkConnection.IsLocal)
                {
                    //We are local 
                    numberOfEstablishedMembers++;
                }
                else
                {
                    if (networkConnection.IsEstablished)
                    {
                        numberOfEstablishedMembers++;
                    }
                }
            }

            return numberOfEstablishedMembers;
        }

        private void CreateHost()
        {
            // Acts only when no network client exists. It stops any old session and starts a
            // server that opens no listening socket, then adds each member's platform connection
            // as an external connection, using the member's index as the connection id.
            GameLobbyGroup groupLobby = PersonaManager.Instance().GameLobby;

            List<GroupMember> members = groupLobby.InternalMembers;
            int numMembers = members.Count;

            //Ensure that a host is always created after a previous session has been destroyed!
            if (MMNetworkManager.NetworkClient == null)
            {
                MMNetworkManager.StopMMNetworkGameSession(true);
            
                // With dontListen set, the network server accepts only the connections added
                // through AddExternalConnection.
                NetworkServer.dontListen = true;
                MMNetworkManager.StartMMGameServer(Gameplay.ELevelType.Arena, false);
                if (MMNetworkManager.NetworkSessionActive)
                {
                    for (int i = 0; i < numMembers; ++i)
                    {
                        NetworkConnection connection = members[i].NetworkConnection();
                        // An empty address and host id -1 are passed, with the loop index as the
                        // connection id.
                        connection.Initialize(string.Empty, -1, i, MMNetworkManager.HostTopology);
                        NetworkServer.AddExternalConnection(connection);
                    }

                    // The host establishes connections with the members, picks the game mode and
                    // level from the playlist, then starts network time and marks its own time
                    // sync as done.
                    groupLobby.EstablishConnections(true);

                    LevelLoadingContext loadingContext = LevelLoadingContext.Instance();
                    loadingContext.SetGameModeAndLevelBasedOnPlaylist();

                    GameTime gameTimeService = GameTime.Instance();
                    // Timing for network session immediately
                    gameTimeService.ResetNetworkSync();
                 
                    gameTimeService.StartNetworkTime();
                    gameTimeService.SetNetworkSyncMode(GameTime.ENetSyncMode.Dynamic);
                    SetLocalLeadHasTimeSync(true);

                    SetInternalState(EMatchmakingStates.eHostWaitForMembersToJoinUnitySession);
                }
                else
                {
                    // If the server session did not start, the state goes straight to eReportError
                    // with no popup.
                    SetInternalState(EMatchmakingStates.eReportError);
                }
            }
            
        }
        //--
        private bool IsMemberEstablished(GroupMember member)
        {
            // Reads whether this member's connection has been established.
            CommonNetworkConnection networkConnection = member.NetworkConnection() as CommonNetworkConnection;
            return networkConnection.IsEstablished;
        }
        #endregion Array of Personas Finding

        #region Match Making Concern
        /// <summary>
        /// Start the actual matchmaking process.
        /// </summary>
        private void SendMatchMakingRequest()
        {
            // With the matchmaking service in use, a request is sent to it; otherwise the
            // provider's game search is started with the lobby type name.
            if (NetworkStateController.Instance().UseMatchMaking)
            {
                FrontendLobbyGroup frontendLobby = PersonaManager.Instance().FrontendLobby;

                // requires a valid group of people!
                if (frontendLobby.GroupState == GroupState.NotInGroup)
                {
                    TriggerFindFailError();
                    return;
                }

                // cannot get more than one request at a time...
                if (m_pendingMatchMakingRequest != null)
                {
                    TriggerFindFailError();
                    return;
                }

                // Clears any earlier result so that eRunning does not act on a stale one.
                NetworkStateController.Instance().SetMatchMakingResult(null);

                //
                PersonaManager personaManager = PersonaManager.Instance();
                FrontendLobbyGroup groupLobby = personaManager.FrontendLobby;
                GameLobbyGroup gameLobby = personaManager.GameLobby;
                string frontEndId = groupLobby.LobbyID.ToString();
                string gameId = gameLobby.LobbyID.ToString();

                //
                int ruleAttributeTags = MatchMakingBackwardCompatibility | m_matchMakingCycleCount;
                switch (m_matchMakingVisibility)
                {
                    case MatchMakingVisibility.eNotSet:
                    default:
                        {
                            break;
                        }
                    case MatchMakingVisibility.ePublic:
                        {
                            break;
                        }
                    case MatchMakingVisibility.ePrivate:
                        {
                            ruleAttributeTags = MatchMakingForceImmediateSolo;
                            break;
                        }
                }

                string playlistVariant = "default";
                bool exclusive = false;
                OnlineServices.Contracts.GameRuleSet ruleSet = OnlineServices.Contracts.GameRuleSet.Battle;
                OnlineServices.Contracts.RankingType rankingType = OnlineServices.Contracts.RankingType.NotRanked;
                OnlineServices.Contracts.TimeoutOverrideType matchmakingTimeout = OnlineServices.Contracts.TimeoutOverrideType.Normal;
                OnlineServices.Contracts.HostAssignmentType hostAssignBy = OnlineServices.Contracts.HostAssignmentType.ServerAssigned;

                // The rule set follows the playlist type; any other playlist type keeps the Battle
                // default.
                Gameplay.EPlaylistType playlistType = LevelLoadingContext.Instance().PlayListType;
                switch (playlistType)
                {
                    case EPlaylistType.Battle:
                        {
                            ruleSet = OnlineServices.Contracts.GameRuleSet.Battle;
                            break;
                        }
                    case EPlaylistType.Elimination:
                        {
                            ruleSet = OnlineServices.Contracts.GameRuleSet.Elimination;
                            break;
                        }
                    case EPlaylistType.Race:
                        {
                            ruleSet = OnlineServices.Contracts.GameRuleSet.Race;
                            break;
                        }
                }

                // The variant is the lobby type name followed by the playlist type name, so a
                // Quick lobby with the Race playlist sends "QuickRace".
                s_stringBuilder.Length = 0;
                s_stringBuilder.Append(LevelLoadingContext.Instance().LobbyType.ToString());
                s_stringBuilder.Append(playlistType.ToString());
                playlistVariant = s_stringBuilder.ToString();
				
                rankingType = OnlineServices.Contracts.RankingType.NotRanked;

                // The request is exclusive only on the last attempt.
                exclusive = exclusive  || m_lastAttemptMatchMaking;

                //
                m_pendingMatchMakingRequest = Matchmaking.Matchmake( Account.SessionToken, frontEndId, gameId,
                            playlistVariant, ruleSet, rankingType, groupLobby.MemberCount, ruleAttributeTags, exclusive,
                            hostAssignBy, matchmakingTimeout, OnMatchmakingResultReceived);
                
                FrontendLobbyGroup frontEndGroupLobby = PersonaManager.Instance().FrontendLobby;
                // Private searches show the CreatingPrivateGame status; the others show
                // SearchingForGame with the elapsed time and the estimate.
                if (Visibility == MatchMakingVisibility.ePrivate)
                {
                    frontEndGroupLobby.SetStatus(FrontendLobbyGroup.LobbyStatus.CreatingPrivateGame);
                }
                else
                {
                    frontEndGroupLobby.SetStatus(FrontendLobbyGroup.LobbyStatus.SearchingForGame, m_totalTimer, m_estimate);
                }
            }
            else
            {
                MMNetworkManager.MatchmakingProvider.StartGameSearch(LevelLoadingContext.Instance().LobbyType.ToString());
            }



        }

        /// <summary>
        /// The matchmaking result has been received, so handle it and, if successful, convert
        /// it to a results class we can use within our code to show results in UI etc.
        /// </summary>
        /// <param name="success">Success code.</param>
        /// <param name="error">If success is FALSE, this will be a string describing the error.</param>
        /// <param name="details">If successful, this will be the matchmaking result details.</param>
        private void OnMatchmakingResultReceived(bool success, string error, OnlineServices.Contracts.MatchmakingResult details)
        {
            // A result that arrives while cancelling ends matchmaking and drops the request
            // handle.
            if (m_currentState == EMatchmakingStates.eCancelling)
            {
                EndMatchMaking(null, true);
                m_pendingMatchMakingRequest = null;
                return;
            }

            // Results that arrive in any state other than eRunning are dropped, but the handle is
            // cleared so that a new request can be sent.
            if (m_currentState != EMatchmakingStates.eRunning)
            {
                m_pendingMatchMakingRequest = null;
                return;
            }
            
            if (success)
            {
                // The stored result is what eRunning polls; restamping the time restarts the time
                // measured in the current state.
                NetworkStateController.Instance().SetMatchMakingResult(details);
                m_internalStateTimeStamp = (float)GameTime.LocalTime;
                    
                StringBuilder sb = new StringBuilder();
                int numberOfGroups = details.Groups.Count;
                // Builds a text listing each group in the result when there is more than one
                // group.
                if (numberOfGroups > 1)
                {
                    sb.AppendLine("Matchmaking: Found match with the following groups:");
                    for (int i = 0; i < numberOfGroups; ++i)
                    {
                        sb.AppendLine(string.Format("    Group: {0}  Game: {1}  Players: {2}  Team: {3}  IsHost: {4}",
                                                    details.Groups[i].GroupLobbyId,
                                                    details.Groups[i].GameLobbyId,
                                                    details.Groups[i].GroupSize,
                                                    details.Groups[i].Team,
                                                    details.Groups[i].IsHost));
                    }
                }
                else
                {
                    sb.AppendLine("Matchmaking: Got a result but there are no other groups available");
                }
            }
            else
            {
                // A failed request clears the stored result and raises a find-fail error.
                NetworkStateController.Instance().SetMatchMakingResult(null);
                TriggerFindFailError();
            }

            // Cleared after every handled result so that a later SendMatchMakingRequest is not
            // refused.
            m_pendingMatchMakingRequest = null;
        }
        #endregion

        /// <summary>
        /// Moves on once the platform group holds exactly as many members as the result listed, or
        /// once the wait limit passes, whichever comes first.
        /// </summary>
        private void HostWaitForMembersToJoinPlatformSession()
        {
            GameLobbyGroup groupLobby = PersonaManager.Instance().GameLobby;
            int expectedNumberOfHumans = GetExpectedNumberOfHumans();
            bool allClientsHaveConnected = false;
            
            if (groupLobby.InternalGroupMemberCount == expectedNumberOfHumans)
            {
                allClientsHaveConnected = true;
            }

            if (GetTimeInCurrentState() > MaxTimeForHostToWaitForClientsToJoinGameLobby)
            {
                allClientsHaveConnected = true;
            }

            if (allClientsHaveConnected == true)
            {
                SetInternalState(EMatchmakingStates.eWaitingToEstablishConnections);
            }
        }
        
        //-------
        private void SetUpClient()
        {
            // Drives the network client toward a connection with the game group leader, one step
            // per frame.
            GameLobbyGroup groupLobby = PersonaManager.Instance().GameLobby;

            MMNetworkManager.MMClientState state = MMNetworkManager.MMClientGetState();
            switch(state)
            {
                // With no running client, any old session is stopped and a client is started on
                // the leader's connection. A client that later reports Disconnected is started
                // again on a later frame.
                case MMNetworkManager.MMClientState.Idle:
                case MMNetworkManager.MMClientState.Disconnected:
                    {
                        MMNetworkManager.StopMMNetworkGameSession(true);
                        GroupMember groupLeader = groupLobby.GroupLeader;
                        if(groupLeader != null)
                        {
                            // Without a leader, a connection error is raised instead of a client
                            // being started.
                            NetworkConnection connection = groupLobby.GroupLeader.NetworkConnection();
                            MMNetworkManager.StartMMGameClient(connection);
                        }
                        else
                        {
                            TriggerConnectionError();
                        }
                        break;
                    }
                case MMNetworkManager.MMClientState.Starting:
                    {
                        break;
                    }
                // Once connected, network time starts and both of the local lead's flags are
                // cleared, so that they are signalled again when eWaitForAllClients sets them.
                case MMNetworkManager.MMClientState.Connected:
                    {
                        GameTime gameTimeService = GameTime.Instance();
                        // Timing for network session immediately
                        gameTimeService.ResetNetworkSync();
                        
                        gameTimeService.StartNetworkTime();
                        gameTimeService.SetNetworkSyncMode(GameTime.ENetSyncMode.Dynamic);
                        SetLocalLeadHasTimeSync(false);
                        SetLocalLeadHasSpawnedAllPlayers(false);
                        SetInternalState(EMatchmakingStates.eClientWaitForLocalNetworkProxy);
                        break;
                    }
            }
        }

        private void HostWaitForMembersToJoinUnitySession()
        {
            // The host goes on once every platform member is also a session member and every human
            // persona is ready, or once the wait limit passes. More than one local player
            // controller counts as a create failure.
            GameLobbyGroup groupLobby = PersonaManager.Instance().GameLobby;
            bool allClientsHaveConnected = false;

            //clients have to be both connected to the game and ready before we progress
            if (groupLobby.MemberCount == groupLobby.InternalGroupMemberCount)
            {
                allClientsHaveConnected = true;
            }

            allClientsHaveConnected &= this.AreAllPersonasReady();
            
            if (GetTimeInCurrentState() > MaxTimeForHostToWaitForClientsToJoinGameLobby)
            {
                // remove bad apples
                allClientsHaveConnected = true;
            }         
            if (allClientsHaveConnected == true)
            {
                List<PlayerController> localPlayerControllers = ClientScene.localPlayers;
                int numPlayerControllers = localPlayerControllers.Count;
                if (numPlayerControllers > 1)
                {
                    Debug.LogError("Need to clear out local players from ClientScene!\"");                 
                    TriggerCreateFailError();
                }
                else
                {
                    // Purges the members that are missing or not ready, then adds AI players, then
                    // closes the lobby to new members.
                    FindMembersThatDidNotJoinUnitySessionInTime();
                    DealWithMembersToPurge();

                    FillWithAI();

                    groupLobby.CloseLobby();
                    
                    SetInternalState(EMatchmakingStates.eWaitForAllClients);
                }
  
            }
        }

        /// <summary>
        /// True only if every member is ready; an empty group counts as ready.
        /// </summary>
        private bool AreAllPersonasReady()
        {
            PersonaManager personaManager = PersonaManager.Instance();
            GameLobbyGroup groupLobby = personaManager.GameLobby;
            int numMembers = groupLobby.MemberCount;
            for (int index = 0; index < numMembers; ++index)
            {
                Player.Persona currentMember = groupLobby.GetMemberByArrayIndex(index);

                if (!IsPersonaReady(currentMember))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// NPCs always count as ready. A human must have had its networked shared data read and
        /// must have synchronised time in the lobby.
        /// </summary>
        private bool IsPersonaReady(Player.Persona persona)
        {
            if (!persona.IsNPC)
            {
                if (!persona.NetworkedSharedReadOnce)
                {
                    return false;
                }

                if(persona.GetDAO<DAOSyncPoint>().TimeSynchronisedInLobby == false)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// NPCs always count as spawned; a human needs its spawn flag.
        /// </summary>
        private bool HasPersonaSpawnedAllPlayers(Player.Persona persona)
        {
            if (!persona.IsNPC)
            {
                if (persona.GetDAO<DAOSyncPoint>().SpawnedAllPlayers == false)
                {
                    return false;
                }
            }
            return true;
        }

        private bool GetLocalLeadHasNetworkProxy()
        {
            Player.Persona localLeadPersona = PersonaManager.Instance().LocalLeadPersona;
            return localLeadPersona.NetworkProxy != null;
        }

        private bool GetLocalLeadHasTimeSync()
        {
            Player.Persona localLeadPersona = PersonaManager.Instance().LocalLeadPersona;
            DAOSyncPoint personaDAO = localLeadPersona.GetDAO<DAOSyncPoint>();
            return personaDAO.TimeSynchronisedInLobby;
        }

        private bool GetLocalLeadHasSpawnedAllPlayers()
        {
            Player.Persona localLeadPersona = PersonaManager.Instance().LocalLeadPersona;
            DAOSyncPoint personaDAO = localLeadPersona.GetDAO<DAOSyncPoint>();
            return personaDAO.SpawnedAllPlayers;
        }

        /// <summary>
        /// The flag is written, marked as out of sync and signalled to the network only when it
        /// changes, so repeated calls each frame send nothing new.
        /// </summary>
        private void SetLocalLeadHasTimeSync(bool inSync)
        {
            Player.Persona localLeadPersona = PersonaManager.Instance().LocalLeadPersona;
            Player.DAOSyncPoint personaDAO = localLeadPersona.GetDAO<DAOSyncPoint>();
            if (personaDAO.TimeSynchronisedInLobby != inSync)
            {
                personaDAO.TimeSynchronisedInLobby = inSync;
                personaDAO.MarkAsDesync(Engine.DataAccessSystem.DataAccessPropertyFlags.All);
                localLeadPersona.TriggerSignalSync(Engine.DataAccessSystem.DataAccessPropertyFlags.NetworkSignal_SyncPoints, false);
            }
        }

        /// <summary>
        /// Same rule as the time-sync setter: the network is signalled only when the value changes.
        /// </summary>
        private void SetLocalLeadHasSpawnedAllPlayers(bool spawnedAll)
        {
            Player.Persona localLeadPersona = PersonaManager.Instance().LocalLeadPersona;
            Player.DAOSyncPoint personaDAO = localLeadPersona.GetDAO<DAOSyncPoint>();
            if (personaDAO.SpawnedAllPlayers != spawnedAll)
            {
                personaDAO.SpawnedAllPlayers = spawnedAll;
                personaDAO.MarkAsDesync(Engine.DataAccessSystem.DataAccessPropertyFlags.All);
                localLeadPersona.TriggerSignalSync(Engine.DataAccessSystem.DataAccessPropertyFlags.NetworkSignal_SyncPoints, false);
            }
        }

        /// <summary>
        /// NPCs are skipped; a single human without the spawn flag makes the result false.
        /// </summary>
        private bool HaveAllClientsSpawnedAllExpectedPlayers()
        {
            GameLobbyGroup groupLobby = PersonaManager.Instance().GameLobby;

            int numMembers = groupLobby.MemberCount;
            for (int index = 0; index < numMembers; ++index)
            {        
                Player.Persona currentMember = groupLobby.GetMemberByArrayIndex(index);

                if (currentMember.IsNPC)
                {
                    continue;
                }

                if (currentMember.GetDAO<DAOSyncPoint>().SpawnedAllPlayers == false)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Find members that are not ready in the game group
        /// </summary> 
        private void FindMembersThatDidNotJoinUnitySessionInTime()
        {
            // Rebuilds the purge list from the platform group. A member with no persona in the
            // game session, or a remote member whose persona is not ready, is added; a local
            // member that is not ready raises a connection error instead.
            GameLobbyGroup groupLobby = PersonaManager.Instance().GameLobby;
            m_membersToPurge.Clear();
            int numGroupMembers = groupLobby.InternalGroupMemberCount;
            for (int i = 0; i < numGroupMembers; ++i)
            {
                GroupMember member = groupLobby.InternalMembers[i];
                Player.PlatformID platformId = new Player.PlatformID(member.PlatformId);

                Player.Persona gameMember = groupLobby.GetLobbyMemberInGameSession(platformId, GameLobbyGroup.GameSessionMemberList.AutoSelectList);
                if (gameMember == null)
                {
                    m_membersToPurge.Add(platformId);
                }
                else
                {
                    bool isPersonReady = IsPersonaReady(gameMember);
                    if (!isPersonReady)
                    {
                        if (gameMember.IsLocal)
                        {
                            TriggerConnectionError();
                        }
                        else
                        {
                            m_membersToPurge.Add(platformId);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Swap members that are not ready in the game group to AI
        /// </summary> 
        private void DealWithMembersToPurge()
        {
            // Each listed member is looked up, then kicked. If its persona was found, that persona
            // becomes a visible NPC, so its slot stays filled.
            GameLobbyGroup groupLobby = PersonaManager.Instance().GameLobby;
            int numMembersToPurge = m_membersToPurge.Count;
            for (int i = 0; i < numMembersToPurge; ++i)
            {
                Player.PlatformID platformIDToPurge = m_membersToPurge[i];
                Player.Persona gameMember = groupLobby.GetLobbyMemberInGameSession(platformIDToPurge, GameLobbyGroup.GameSessionMemberList.AutoSelectList);
                groupLobby.KickPersona(platformIDToPurge);
                if (gameMember != null)
                {
                    bool makeVisible = true;
                    groupLobby.MutatePersonaToNPC(gameMember, makeVisible);
                }
            }
        }

        /// <summary>
        /// Exactly what it says on the tin
        /// </summary> 
        private void FillWithAI()
        {
            // After AI setup, each local NPC member gets a player added on the ready connection,
            // numbered from the current count of local controllers. With one local controller and
            // two local NPCs, the ids are 1 and 2.
            List<PlayerController> localPlayerControllers = ClientScene.localPlayers;
            int numLocalPlayerControllers = localPlayerControllers.Count;
            LevelLoadingContext.Instance().SetupAi();

            GameLobbyGroup groupLobby = PersonaManager.Instance().GameLobby;
            int numMembers = groupLobby.MemberCount;
            for (int i = 0; i < numMembers; ++i)
            {
                Persona member = groupLobby.GetMemberByArrayIndex(i);
                if (member.IsLocal && member.IsNPC)
                {
                    short playerControllerId = (short)numLocalPlayerControllers;
                    MMNetworkProxy.CreationParams creationParams = MMNetworkProxy.GetCreationMessageToSend(member, playerControllerId, null);
                    ClientScene.AddPlayer(ClientScene.readyConnection, playerControllerId, creationParams);
                    ++numLocalPlayerControllers;
                }
            }
        }

        private bool HaveSpawnedAllExpectedPlayers()
        {
            GameLobbyGroup groupLobby = PersonaManager.Instance().GameLobby;
            // Requires an exact match, so a group of any other size never counts as fully spawned.
            return groupLobby.MemberCount == m_totalNumExpectedPlayers;
        }

        private int GetExpectedNumberOfHumans()
        {
            // The number of humans listed in the stored matchmaking result.
            return NetworkStateController.Instance().GetNumPlayersInMatchMakingResult();
        }

        private int GetNumberOfConnectedHumansInPlatformSession()
        {
            // Counts the platform group members that are not disconnected.
            GameLobbyGroup groupLobby = PersonaManager.Instance().GameLobby;
            List<GroupMember> members = groupLobby.InternalMembers;
            int numMembers = members.Count;
            int numConnected = 0;
            for(int i = 0; i < numMembers; ++i)
            {
                if(members[i].IsDisconnected() == false)
                {
                    ++numConnected;
                }
            }
            return numConnected;
        }

        private int GetTotalNumberOfExpectedPlayers()
        {
            int maxPlayerCount = LevelLoadingContext.Instance().GetMaxPlayerCount(); 
            return maxPlayerCount;
        }

        #region Group Functionality
        /// <summary>
        /// Callback for when the game session group has been created.
        /// </summary>
        private void OnGameGroupCreated(string error, Multiplayer.IMultiplayerGroupInfo groupInfo)
        {
            // Ignored unless this client is waiting for its own game group to be created.
            if (m_currentState != EMatchmakingStates.eWaitingForGameGroupCreation)
            {
                return;
            }

            GameLobbyGroup groupLobby = PersonaManager.Instance().GameLobby;

            // A reported error, or a group that still shows no membership, is a create failure. On
            // success the request is sent next frame, and the group's error checks stay off until
            // success turns them back on.
            if (error != null)
            {
                TriggerCreateFailError();
            }
            else
            {
                if (groupLobby.GroupState == GroupState.NotInGroup)
                {
                    TriggerCreateFailError();
                }
                else
                {
                    SetInternalState(EMatchmakingStates.eBeginMatchmakingRequest);
                    groupLobby.EnableErrorChecks(false);
                }
            }
        }
        #endregion

        #region Match Making Starting Canceling
        private void CheckForCancelPressed()
        {
            // Holding counts only for non-private searches in the states before a match is found,
            // with no popup open or queued, and only while the local lead's pad holds the left
            // trigger.
            bool holding = false;

            if (m_matchMakingVisibility != MatchMakingVisibility.ePrivate)
            {
                switch (m_currentState)
                {
                    case EMatchmakingStates.eWaitingForValidFrontendGroup:
                    case EMatchmakingStates.eCreateGameGroup:
                    case EMatchmakingStates.eWaitingForGameGroupCreation:
                    case EMatchmakingStates.eBeginMatchmakingRequest:
                    case EMatchmakingStates.eRunning:
                    case EMatchmakingStates.eDestroyGameGroup:
                    case EMatchmakingStates.eWaitingForGameGroupDestructionPreMatchMaking:
                        {
                            if (PopupSystem.Instance().IsPopupOpenOrQueued() == false)
                            {
                                Persona persona = PersonaManager.Instance().LocalLeadPersona;
                                if (persona != null)
                                {
                                    UiGamePad gamepad = persona.InputCollector.UiGamePad;

                                    if (gamepad != null && gamepad.GetButtonHeld(CommonGamePad.CommonButtons.BUTTON_LEFT_TRIGGER))
                                    {
                                        holding = true;
                                    }
                                }
                            }
                            break;
                        }
                }
            }

            float priorCancelTimer = m_cancelTimer;

            // The start sound plays on the first frame of a hold that begins from zero.
            if (holding)
            {
                m_cancelTimer += Time.deltaTime;

                if (priorCancelTimer <= 0)
                {
                    OP_Matchmaking Page_Overlay_MatchMaking = OverlaySystem.Instance().GetPageById(OP_Matchmaking.c_pageId) as OP_Matchmaking;
                    if (Page_Overlay_MatchMaking != null && Page_Overlay_MatchMaking.CancelMatchMakingStartedSoundEvent != null)
                    {
                        Page_Overlay_MatchMaking.CancelMatchMakingStartedSoundEvent.Play();
                    }
                }
            }
            else
            {
                // Released, the timer falls at the same rate: a release at 0.6 seconds takes 0.6
                // seconds to return to zero, and the stop sound then plays if not idle.
                m_cancelTimer -= Time.deltaTime;
            }

            if (m_cancelTimer <= 0)
            {
                m_cancelTimer = 0;

                if (priorCancelTimer > 0)
                {
                    if (m_currentState != EMatchmakingStates.eIdle)
                    {
                        OP_Matchmaking Page_Overlay_MatchMaking = (OverlaySystem.Instance().GetPageById(OP_Matchmaking.c_pageId) as OP_Matchmaking);
                        if (Page_Overlay_MatchMaking != null && Page_Overlay_MatchMaking.CancelMatchMakingStoppedSoundEvent != null)
                        {
                            Page_Overlay_MatchMaking.CancelMatchMakingStoppedSoundEvent.Play();
                        }
                    }
                }
            }
            else if (m_cancelTimer >= m_cancelThreshold)
            {
                m_cancelTimer = m_cancelThreshold;

                if (priorCancelTimer <= m_cancelThreshold)
                {
                    OP_Matchmaking Page_Overlay_MatchMaking = (OverlaySystem.Instance().GetPageById(OP_Matchmaking.c_pageId) as OP_Matchmaking);
                    if (Page_Overlay_MatchMaking != null && Page_Overlay_MatchMaking.CancelMatchMakingTriggeredSoundEvent != null)
                    {
                        Page_Overlay_MatchMaking.CancelMatchMakingTriggeredSoundEvent.Play();
                    }

                    switch (m_currentState)
                    {
                        case EMatchmakingStates.eWaitingForValidFrontendGroup:
                        case EMatchmakingStates.eCreateGameGroup:
                        case EMatchmakingStates.eWaitingForGameGroupCreation:
                        case EMatchmakingStates.eBeginMatchmakingRequest:
                        case EMatchmakingStates.eRunning:
                        case EMatchmakingStates.eDestroyGameGroup:
                        case EMatchmakingStates.eWaitingForGameGroupDestructionPreMatchMaking:
                            {
                                TriggerMatchmakingCancel();
                                break;
                            }
                    }
                }
            }
        }
        #endregion

        #region Matchmaking States
        private void SetInternalState(EMatchmakingStates state)
        {
            // The time is stamped even when the state does not change, which restarts the timeout
            // for that state.
            m_internalStateTimeStamp = (float)GameTime.LocalTime;
            m_lastState = m_currentState;
            m_currentState = state;

            switch (state)
            {
                // Entering idle broadcasts the Idle status to the frontend group.
                case EMatchmakingStates.eIdle:
                    {
                        FrontendLobbyGroup.SendStatus(FrontendLobbyGroup.LobbyStatus.Idle);
                        break;
                    }
            }
        }
        /// <summary>
        /// Callback for when the game session group has been destroyed.
        /// </summary>
        private void OnGameGroupDestroyedPreMatchMaking(string error, Multiplayer.IMultiplayerGroupInfo groupInfo)
        {
            // Runs whatever the error; the frontend check and group creation then run again.
            SetInternalState(EMatchmakingStates.eWaitingForValidFrontendGroup);
        }
        /// <summary>
        /// Callback for when the game session group has been destroyed.
        /// </summary>
        private void OnGameGroupDestroyedPreJoining(string error, Multiplayer.IMultiplayerGroupInfo groupInfo)
        {
            // Once its own group is gone, the non-host leader goes on to join the host's lobby.
            SetInternalState(EMatchmakingStates.eTriggerJoiningGameGroupAsFEGroupLeader);
        }
        /// <summary>
        /// Callback for when the game session group has been destroyed.
        /// </summary>
        private void OnGameGroupDestroyedEndingMatchMaking(string error, Multiplayer.IMultiplayerGroupInfo groupInfo)
        {
            // The last step of an end or error: the machine returns to idle and broadcasts the
            // Idle status.
            SetInternalState(EMatchmakingStates.eIdle);
        }
        /// <summary>
        /// Callback for when game session group has been joined.
        /// </summary>
        private void OnGameGroupJoined(string error, Multiplayer.IMultiplayerGroupInfo groupInfo)
        {       
            // Ignored unless one of the two join paths is waiting, so a late callback after a
            // cancel does nothing.
            if (m_currentState != EMatchmakingStates.eWaitingForJoinGameGroupAsFEGroupLeader &&
                m_currentState != EMatchmakingStates.eJoiningGameGroupAsSlave)
            {
                return;
            }      
                 
            if (error != null)
            {
                TriggerJoinFailError();
            }
            else
            {
                SetInternalState(EMatchmakingStates.eClientJoinedWaitForApproval); 
            }
        }
        #endregion

        private void ProceedToLoading()
        {
            GameLobbyGroup groupLobby = PersonaManager.Instance().GameLobby;           

            // Without an active network session, the playlist launches offline and matchmaking
            // succeeds at once.
            if (MMNetworkManager.NetworkSessionActive)
            {
                if (MMNetworkManager.IsHost)
                {
                    LevelLoadingContext levelLoadingContext = LevelLoadingContext.Instance();
                    // The host launches with the stored result, sends the lobby and roster, asks
                    // the members to load the level, then registers the game with the service
                    // under its human members' platform ids.
                    levelLoadingContext.LaunchPlaylistAsHost(NetworkStateController.Instance().MatchMakingResult, m_matchMakingVisibility == MatchMakingVisibility.ePrivate);
                    
                    groupLobby.SendLobby();
                    groupLobby.SendRoster();
                    MMNetworkManager.SendLoadLevelRequest(levelLoadingContext.LevelName);

                    OnlineServices.Contracts.RankingType rankingType = (LevelLoadingContext.Instance().LobbyType == Gameplay.ELobbyType.Ranked) ? OnlineServices.Contracts.RankingType.Ranked : OnlineServices.Contracts.RankingType.NotRanked;

                    List<string> playerIDs = new List<string>();
                    int membersCount = groupLobby.MemberCount;
                    for (int index = 0; index < membersCount; ++index)
                    {
                        Player.Persona member = groupLobby.GetMemberByArrayIndex(index);
                        if (member.IsNPC)
                        {
                            continue;
                        }

                        playerIDs.Add(member.PlatformID.Value);                       
                    }

                    // Whole seconds, truncated: 47.8 seconds is reported as 47. Private matches
                    // report 0.
                    int matchmakingtimeCost = (int)m_totalTimer;
                    // If private match then matchmakingtimeCost to 0.0f, so ranking will not get updated or time used
                    if (m_matchMakingVisibility == MatchMakingVisibility.ePrivate ||
                        m_matchMakingVisibility == MatchMakingVisibility.ePrivate)
                    {
                        matchmakingtimeCost = 0;
                    }
                    
                    Matchmaking.RegisterActiveGameWithPlayers( Account.SessionToken, 
                                                        Matchmaking.LastReceivedRaceKey, "x", "x", "x",
                                                        OnlineServices.Contracts.GameRuleSet.Race, rankingType, 0, 0, matchmakingtimeCost, playerIDs );

                    // The order matters: network sync is turned off, success is set, the group's
                    // error checks are turned back on, and only then do peer-to-peer connections
                    // start.
                    GameTime gameTimeService = GameTime.Instance();
                    gameTimeService.SetNetworkSyncMode(GameTime.ENetSyncMode.Disabled);
                    SetInternalState(EMatchmakingStates.eSuccess);
                    groupLobby.EnableErrorChecks(true);
                    groupLobby.InitialisePeerToPeerConnections();
                }
                else
                {
                    //wait for host to tell us
                }                
            }
            else
            {
                LevelLoadingContext.Instance().LaunchPlaylistAsOffline();
                SetInternalState(EMatchmakingStates.eSuccess);
            }
        }

        public void ClientHandleProceedToLoadingRequest()
        {
            GameLobbyGroup gameGroupLobby = PersonaManager.Instance().GameLobby;
            FrontendLobbyGroup frontEndGroupLobby = PersonaManager.Instance().FrontendLobby;
            // Handles the host's load request on a client. Both groups must exist, the frontend
            // leader must be a current game session member and the state must be
            // eProceedToLoading; otherwise it is a connection error.
            if (frontEndGroupLobby.GroupState == GroupState.NotInGroup || gameGroupLobby.GroupState == GroupState.NotInGroup)
            {
                TriggerConnectionError();
                return;
            }

            GroupMember groupLeader = frontEndGroupLobby.GroupLeader;
            Player.PlatformID leaderPlatformId = new Player.PlatformID(groupLeader.PlatformId);
            Player.Persona leader = gameGroupLobby.GetLobbyMemberInGameSession(leaderPlatformId, GameLobbyGroup.GameSessionMemberList.CurrentMembers);          
            if(leader == null)
            {
                TriggerConnectionError();
                return;
            }

            if (m_currentState != EMatchmakingStates.eProceedToLoading)
            {
                TriggerConnectionError();
                return;
            }

            LevelLoadingContext levelLoadingContext = LevelLoadingContext.Instance();
            // Then the client launches the playlist and finishes with the same steps as the host.
            levelLoadingContext.LaunchPlaylistAsClient();

            GameTime gameTimeService = GameTime.Instance();
            gameTimeService.SetNetworkSyncMode(GameTime.ENetSyncMode.Disabled);
            SetInternalState(EMatchmakingStates.eSuccess);
            gameGroupLobby.EnableErrorChecks(true);
            gameGroupLobby.InitialisePeerToPeerConnections();
        }

        /// <summary>
        /// Resets the matchmaking timer and parses any new parameters from the server.
        /// </summary>
        private void ResetMatchMaking()
        {
            // DO NOT DESTROY group members at this point - it's too early!
            m_timer = 0.0f;

            // The estimate reads the lobby type that BeginMatchMaking has just stored.
            m_estimate = CalculateMatchmakingDurationEstimate(LevelLoadingContext.Instance().LobbyType);

            m_cancelTimer = 0.0f;
            // One second of hold is needed to cancel.
            m_cancelThreshold = 1.0f;

            GameLobbyGroup groupLobby = PersonaManager.Instance().GameLobby;

            if (!groupLobby.IsOpen)
            {
                groupLobby.OpenLobby();
            }
        }

        /// <summary>
        /// Ends a matchmaking session.
        /// </summary>
        private void EndMatchMaking(Matchmaking.OnMatchmakingCancel OnMatchmakingCancelled = null, bool refreshFeGroup = true)
        {
            // Ends a search in a fixed order: cancel the pending request, stop the network
            // session, set the waiting state, close and shut down the game lobby, reset the
            // frontend status, then restart if asked.
            m_gameFound = false;
                     
            if (m_pendingMatchMakingRequest != null)
            {
                // Both the local handle and the service search are cancelled; the service reports
                // back through the caller's callback, which may be null.
                m_pendingMatchMakingRequest.Cancel();
                Matchmaking.CancelMatchmaking(OnMatchmakingCancelled);
                m_pendingMatchMakingRequest = null;
            }
            
            MMNetworkManager.StopMMNetworkGameSession(true);
            
            SetInternalState(EMatchmakingStates.eWaitingForGameGroupDestructionEndingMatchMaking);          
            
            GameLobbyGroup groupLobby = PersonaManager.Instance().GameLobby;
            groupLobby.CloseLobby();
            // The shutdown callback sets the state to idle; until then, Update has no case for the
            // waiting state.
            groupLobby.ShutdownLobby( new IMultiplayerGroupEvents.OnCompletionDelegate(OnGameGroupDestroyedEndingMatchMaking) );
             
            FrontendLobbyGroup frontEndGroupLobby = PersonaManager.Instance().FrontendLobby;
            frontEndGroupLobby.SetStatus(FrontendLobbyGroup.LobbyStatus.Idle);
            if (refreshFeGroup)
            {
            frontEndGroupLobby.RefreshLobbyMembers( LobbyRefreshReason.AuthoritativeUpdate );
            }
            // a restart begins matchmaking again only after the old game group has been shut down
            if (m_restarting)
            {
                // Starts the new search with the stored lobby type, playlist and visibility.
                BeginMatchMaking(m_lobbyType, m_playlistType, m_matchMakingVisibility);
                m_restarting = false;
            }
        }

        /// <summary>
        /// Restarts the matchmaking timer.
        /// </summary>
        private void StartMatchmakingTimer()
        {
            // Restarts the local timer and estimate for this request; m_totalTimer keeps running.
            m_timer = 0.0f;
            m_estimate = CalculateMatchmakingDurationEstimate(LevelLoadingContext.Instance().LobbyType);
        }

        #region Matchmaking Cancel / Restart
        /// <summary>
        /// Called to cancel matchmaking.
        /// </summary>
        /// <param name="OnMatchmakingCancelled">Callback invoked once the cancellation is done.</param>
        /// <param name="refreshFeGroup">Whether to refresh the frontend group members.</param>
        /// <returns>True to stay cancelled, FALSE to cancel the cancellation!</returns>
        public bool TriggerMatchmakingCancel(OnlineServices.Matchmaking.OnMatchmakingCancel OnMatchmakingCancelled = null, bool refreshFeGroup = true)
        {
            //Ensure that the matchmaking framework is in a busy state
            if (IsBusy())
            {
                //Cancel, throw all errors away
                EndMatchMaking(OnMatchmakingCancelled, refreshFeGroup);
                CancelPopups();
            }
            else
            {
                if (OnMatchmakingCancelled != null)
                {
                    OnMatchmakingCancelled(true, null);
                }
            }

            // Ready to cancel
            return (true);
        }


        /// <summary>
        /// Called to restart matchmaking - eg if one group leaves another group just as it matches.
        /// </summary>
        public void RestartMatchMaking()
        {
            // The restart is done inside EndMatchMaking, which TriggerMatchmakingCancel calls only
            // while busy.
            m_restarting = true;
            TriggerMatchmakingCancel();
        }
        #endregion

        #region Timing
        public float GetTimeInCurrentState()
        {
            // Seconds of GameTime.LocalTime since the latest state change or successful result.
            return (float)GameTime.LocalTime - m_internalStateTimeStamp;
        }

        private void CheckStateTimeOut()
        {
            // Every listed state uses the same general limit; only the error raised depends on the
            // phase. For example, 61 seconds in eClientJoinedWaitForApproval raises a join
            // failure. States not listed here never time out in this method.
            float timeInCurrentState = GetTimeInCurrentState();
            switch (m_currentState)
            {
                case EMatchmakingStates.eDestroyGameGroup:
                case EMatchmakingStates.eWaitingForGameGroupDestructionPreMatchMaking:
                case EMatchmakingStates.eWaitingForValidFrontendGroup:
                case EMatchmakingStates.eCreateGameGroup:
                case EMatchmakingStates.eWaitingForGameGroupCreation:
                    {
                        if (timeInCurrentState > MaxTimeGeneralTimeOut)
                        {
                            TriggerCreateFailError();
                        }
                        break;
                    }
                case EMatchmakingStates.eJoiningGameGroupAsSlave:
                case EMatchmakingStates.eWaitingForJoinGameGroupAsFEGroupLeader:
                case EMatchmakingStates.eClientJoinedWaitForApproval:
                    {
                        if (timeInCurrentState > MaxTimeGeneralTimeOut)
                        {
                            TriggerJoinFailError();
                        }
                        break;
                    }
                case EMatchmakingStates.eWaitingToEstablishConnections:
                case EMatchmakingStates.eWaitForAllClients:
                case EMatchmakingStates.eProceedToLoading:
                    {
                        if (timeInCurrentState > MaxTimeGeneralTimeOut)
                        {
                            TriggerConnectionError();
                        }
                        break;
                    }
                case EMatchmakingStates.eSetUpClient:
                case EMatchmakingStates.eClientWaitForLocalNetworkProxy:
                    {
                        if (timeInCurrentState > MaxTimeGeneralTimeOut)
                        {
                            TriggerCreateFailError();
                        }
                        break;
                    }
            }
        }
        #endregion

        #region Callbacks
        public void OnPlmStatusChanged(bool isConstrained)
        {
        }
        #endregion
        #region Suspension
        /// <summary>
        /// Called when matchmaking was cancelled, or cancelled due to app suspension.
        /// </summary>
        /// <param name="OnMatchmakingCancelled">Callback invoked once the cancellation is done.</param>
        public void OnPmlCancelMatchmaking(OnlineServices.Matchmaking.OnMatchmakingCancel OnMatchmakingCancelled)
        {
            // While busy, matchmaking is cancelled and the suspension popup is shown. Otherwise
            // the callback is told of success and the suspension is remembered for the next error.
            if (IsBusy())
            {
                TriggerMatchmakingCancel(OnMatchmakingCancelled);
                TriggerSuspensionError();
            }
            else
            {
                if (OnMatchmakingCancelled != null)
                {
                    OnMatchmakingCancelled.Invoke(true, string.Empty);
                }
                m_wasSuspendedDuringSearch = true;
            }
        }
        #endregion

        #region Errors
        private void TriggerFindFailError()
        {
            TriggerMatchmakingError(EErrorId.FailedToFindGroup, true);
        }

        private void TriggerCreateFailError()
        {
            TriggerMatchmakingError(EErrorId.FailedToCreateGameGroup, true);
        }
        private void TriggerJoinFailError()
        {
            // Slaves get no retry button for join failures.
            bool offerRetry = m_joiningGameAsSlave == false;
            TriggerMatchmakingError(EErrorId.FailedToJoinGameGroup, offerRetry);
        }
        private void TriggerConnectionError()
        {
            // Only the first connection error shows a popup and sets the UI server's
            // connection-lost flag; later ones just end matchmaking.
            if (UiServer.Instance().HasShownConnectionLostMessage == false)
            {
                bool offerRetry = m_joiningGameAsSlave == false;
                TriggerMatchmakingError(EErrorId.FailedToEstablishConnectionToGameGroup, offerRetry);
                UiServer.Instance().HasShownConnectionLostMessage = true;
            }
            else
            {
                this.OnErrorCancel();
            }
        }
        private void TriggerSuspensionError()
        {
            // Shown only if no connection-lost message has been shown yet, and it then sets that
            // flag too.
            if (UiServer.Instance().HasShownConnectionLostMessage == false)
            {    
                PopupData popup = PopupSystem.GetError(100, EErrorId.FailedToMatchmakeDueToSuspension);

                popup.SetButton(0, "lng_ok", Engine.UI.UiInput.EInputType.A, Engine.UI.PopupSystem.OnSimpleCancel);
                
                PopupSystem.Trigger(popup);
            
                UiServer.Instance().HasShownConnectionLostMessage = true;
            }
        }
        private void TriggerMatchmakingError(EErrorId errorId, bool offerRetry)
        {
            // The error state is recorded before EndMatchMaking changes the current state.
            m_errorState = m_currentState;
            EndMatchMaking(null, true);
            MMNetworkManager.StopMMNetworkGameSession(true);

            if (m_wasSuspendedDuringSearch)
            {
                TriggerSuspensionError();
                // don't overwrite the suspension error, otherwise,
                // when the matchmaking error disappears the suspension
                // error will not be restored
            }
            else
            {
                // Retry restarts the search and cancel ends it; without retry, a single OK button
                // cancels.
                PopupData popup = PopupSystem.GetError(99, errorId);
                if (offerRetry)
                {
                    popup.SetButton(0, "lng_retry", Engine.UI.UiInput.EInputType.A, this.OnErrorRetry);
                    popup.SetButton(1, "lng_cancel", Engine.UI.UiInput.EInputType.B, this.OnErrorCancel);
                }
                else
                {
                    // press any button to act like cancel
                    popup.SetButton(0, "lng_ok", Engine.UI.UiInput.EInputType.A, this.OnErrorCancel);
                }
                Engine.UI.PopupSystem.Trigger(popup);
            }
            // session error
            SetInternalState(EMatchmakingStates.eReportError);
        }

        private void CancelPopups()
        {
            // Removes every error popup that this class raises, plus the find-match warning.
            PopupSystem.Instance().Remove(EErrorId.FailedToMatchmakeDueToSuspension);
            PopupSystem.Instance().Remove(EErrorId.FailedToEstablishConnectionToGameGroup);
            PopupSystem.Instance().Remove(EErrorId.FailedToJoinGameGroup);
            PopupSystem.Instance().Remove(EErrorId.FailedToCreateGameGroup);
            PopupSystem.Instance().Remove(EErrorId.FailedToFindGroup);
            PopupSystem.Instance().Remove(EErrorId.FailedToFindMatchWarning);
        }
		
		
		private void OnErrorCancel()
        {
            // Ends matchmaking and refreshes the frontend group's members.
            EndMatchMaking(null, true);
        }

        private void OnErrorRetry()
        {
            // Retry takes the lobby type and playlist from LevelLoadingContext, not from the
            // stored fields, and keeps the visibility.
            LevelLoadingContext loadingContext = LevelLoadingContext.Instance();
            BeginMatchMaking(loadingContext.LobbyType, loadingContext.PlayListType, m_matchMakingVisibility);
        }
        #endregion

        #region Diagnostics
        /// <summary>
        /// Calls are dropped, and their arguments are not evaluated, unless the ENABLE_DEBUG_LOG
        /// symbol is defined. Otherwise the formatted text is sent to the service with the session
        /// token.
        /// </summary>
        [System.Diagnostics.Conditional("ENABLE_DEBUG_LOG")]
        public static void ServerLog(string format, params object[] objects)
        {
            string message = string.Format(format, objects);
            Matchmaking.DebugMessage(Account.SessionToken, message);
        }
        #endregion

        #region Nested Types (enum)
        /// <summary>
        /// States of the machine. IsBusy treats every value except eIdle and eSuccess as busy.
        /// </summary>
        public enum EMatchmakingStates
        {
            // [INTERNAL]
            eIdle,
            eDestroyGameGroup,
            eWaitingForGameGroupDestructionPreMatchMaking,
            eWaitingForValidFrontendGroup,
            eCreateGameGroup,
            eWaitingForGameGroupCreation,
            eBeginMatchmakingRequest,
            /// <summary>
            /// The only state that polls for the matchmaking result.
            /// </summary>
            eRunning,
            eHostWaitForMembersToJoinPlatformSession,
            eWaitingForGameGroupDestructionBeforeJoining,
            eJoiningGameGroupAsSlave,
            eTriggerJoiningGameGroupAsFEGroupLeader,
            eWaitingForJoinGameGroupAsFEGroupLeader,
            eClientJoinedWaitForApproval,
            eWaitingToEstablishConnections,
            eHostWaitForMembersToJoinUnitySession,
            eSetUpClient,
            eClientWaitForLocalNetworkProxy,
            eWaitForAllClients,
            eCancelling,
            eRetry,
            /// <summary>
            /// Update has no case for this state; only the group shutdown callback leaves it.
            /// </summary>
            eWaitingForGameGroupDestructionEndingMatchMaking,
            eProceedToLoading,
            /// <summary>
            /// Final state after the playlist launches; it is not busy, and Update does nothing
            /// here.
            /// </summary>
            eSuccess,
            /// <summary>
            /// Entered after an error popup or a failed server start; it stays busy until the group
            /// shutdown callback sets idle.
            /// </summary>
            eReportError,
            eEnd,
        }

            /// <summary>
            /// eNotSet builds the same request as ePublic; only ePrivate changes the request, the
            /// cancel rule and the reported time cost.
            /// </summary>
            public enum MatchMakingVisibility
            {
                eNotSet,
                ePublic,
                ePrivate,
            }
        #endregion
    }
}
