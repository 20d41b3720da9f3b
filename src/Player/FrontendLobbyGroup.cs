/*
 * Runs the front-end party lobby on top of LobbyGroup: it registers the control signals the lobby
 * understands, keeps the local member list in step with the platform group's members, and relays
 * lobby status from the leader to everyone else. Update runs each frame and branches on whether
 * the local player is ungrouped, a member or the leader. Members watch for the leader vanishing,
 * while the leader kicks disconnected connections. OnGroupMembersChanged is hooked up in
 * ActivateLobby and removed in ShutdownLobby. It adds and removes personas and sets
 * m_requestFrontEndInfoSignal, which Update turns into a front-end info broadcast once every
 * member has exchanged hellos.
 */
using System;
using Multiplayer;
using Multiplayer.ControlSignals;
using Multiplayer.KeepAlive;
using Engine;
using Engine.DataAccessSystem;
using Steam;
using UnityEngine;
using System.Collections.Generic;

//FELobby


namespace Player
{
	public class FrontendLobbyGroup : LobbyGroup 
	{
        /// <summary>
        /// States the leader reports to members through SetStatus. Update picks Loading,
        /// PlayingGame or Idle from the game state on the frame this client becomes leader.
        /// </summary>
        public enum LobbyStatus
        {
            Idle,
            SearchingForGame,
            CreatingPrivateGame,
            GameFound,
            NoGameFound,
            Loading,
            PlayingGame
        }


		private LobbyStatus         m_status = LobbyStatus.Idle;
		/// <summary>
		/// The leader fills these from UiMatchmaking's timer and estimate via SetStatus. While this
		/// client is a plain member, m_totalTime also grows by Time.deltaTime each frame.
		/// </summary>
		private float               m_estimatedTime = 0.0f;
		private float               m_totalTime = 0.0f;

        /// <summary>
        /// Group state and leader from the previous Update. They detect the frame on which this
        /// client becomes member or leader, and when the leader changes.
        /// </summary>
        private GroupState          m_lastGroupState = GroupState.NotInGroup;
        private GroupMember         m_lastGroupLeader = null;
        /// <summary>
        /// Set by OnGroupMembersChanged when new members join. Update clears it only after every
        /// member has exchanged hellos and front-end info has been sent, so it is rechecked every
        /// frame until then.
        /// </summary>
        private bool                m_requestFrontEndInfoSignal = false;

		/// <summary>
		/// Reused buffer: disconnected members are collected first and kicked in a second pass, so
		/// the platform member list is not walked while KickPersona runs. The 12 is only the
		/// initial capacity.
		/// </summary>
		private List<GroupMember>   m_membersToRemove = new List<GroupMember>(12);

        #region FELobbyProperites
		public int MemberCount
		{
			// Returns 0 when the member list has not been created.
			get { return m_lobbyMembers != null ? m_lobbyMembers.Count : 0; }
		}

		public LobbyStatus Status
		{
			get { return m_status; }
		}
        public float EstimatedTime
        {
            get { return m_estimatedTime; }
        }
        public float TotalTime
        {
            get { return m_totalTime; }
        }

		/// <summary>
		/// Only KickedFromFrontendLobbyGroup sets this to true; ResetFlags clears it along with
		/// HasLeft.
		/// </summary>
		public bool WasKicked
		{
			get;
            private set;
		}
		public bool HasLeft
		{
			get; set;
		}
        #endregion

        #region FELobbyToString
        public override string ToString()
        {
            // Without a platform group this falls back to a connection count, which
            // GetNumConnections then reports as 0.
            if (m_platformGroupImplementation != null)
            {
                return m_platformGroupImplementation.ToString();
            }

            return "ConnectionCount (" + GetNumConnections() + ")";
        }
        #endregion
        #region FELobbyConstruction
        /// <summary>
        /// The change-leader, set-status and kick instances registered here are the same objects
        /// this class later fills in and sends. The other types are registered with new instances
        /// created just for this call.
        /// </summary>
        public FrontendLobbyGroup(IMultiplayerGroupInfo multiplayerGroupInfo) : base(ELobbyType.FrontendLobby, multiplayerGroupInfo)
        {
            //Register Control Signals
            SignalProcessor.RegisterCommandType(m_helloSignal);
            SignalProcessor.RegisterCommandType(m_establishSignal);
            SignalProcessor.RegisterCommandType(new DisconnectSignal());
            SignalProcessor.RegisterCommandType(new BeginMatchMakingSignal());
            SignalProcessor.RegisterCommandType(new JoinGameSignal());
			SignalProcessor.RegisterCommandType(new QuitGameSignal(0, false));
            SignalProcessor.RegisterCommandType(new Multiplayer.KeepAlive.KeepAliveSignal());
            SignalProcessor.RegisterCommandType(m_changeLeaderSignal);
            SignalProcessor.RegisterCommandType(m_setStatusSignal);
			SignalProcessor.RegisterCommandType(m_kickSignal);
		}
        #endregion
        #region FELobbyGroupDataManager
        protected override string GetDataManagerName() { return "FrontendLobbyGroup"; }
        #endregion
        #region FELobbyAccessors
        public Persona GetLobbyMemberInFE(PlatformID platformID)
        {
            return base.PrivateGetLobbyMember(platformID);
        }

        public Persona GetMemberByArrayIndex(int index)
        {
            return PrivateGetMemberByArrayIndex(index);
        }

        public int GetNumConnections()
        {
            if (m_platformGroupImplementation != null)
            {
                return m_platformGroupImplementation.GetNumConnections();
            }

            return 0;
        }

        private IMultiplayerGroupInfo GetPlatformLobbyManager()
        {
            return m_platformGroupImplementation;
        }

        public void ResetFlags()
        {
            WasKicked = false;
            HasLeft = false;
        }
        #endregion
        #region FELobbyActivation
        public override void ActivateLobby(IMultiplayerGroupEvents.OnCompletionDelegate onCompleteDelegate, ulong lobbyId = 0, bool offline = false)
		{
            // An already active lobby with a platform group returns early, so on this path the
            // member-change handler is not subscribed a second time.
            if (IsActive && m_platformGroupImplementation != null)
                return;

            base.ActivateLobby(onCompleteDelegate, lobbyId, offline);
			m_errorChecksEnabled = true;
            // Resets UiMatchmaking's HasSlaveRecievedBegin flag each time the lobby activates.
            UI.UiMatchmaking.Instance().HasSlaveRecievedBegin = false;

            // Offline lobbies get no member-change notifications. ShutdownLobby tests the same
            // condition before unsubscribing, which keeps the pair balanced.
            if (!OfflineMode && m_platformGroupImplementation != null)
            {
                m_platformGroupImplementation.OnGroupMembersChanged += OnGroupMembersChanged;
            }
        }
        public override void ShutdownLobby(IMultiplayerGroupEvents.OnCompletionDelegate onCompleteDelegate)
        {
            if (!OfflineMode && m_platformGroupImplementation != null)
            {
                // Unhooked before base.ShutdownLobby runs, mirroring the subscription made in
                // ActivateLobby.
                m_platformGroupImplementation.OnGroupMembersChanged -= OnGroupMembersChanged;
            }

            base.ShutdownLobby(onCompleteDelegate);
        }
        #endregion
        #region FELobbyUpdate
        public override void Update()
        {
            // GroupState is read once, so every branch and the final m_lastGroupState assignment
            // see the same value for this frame.
            var currentGroupState = GroupState;
            switch (currentGroupState)
            {
                case GroupState.NotInGroup:
                    {
						// Forgetting the leader here makes the first Member frame after rejoining
						// count as a leader change, which resets keep-alive times.
						m_lastGroupLeader = null;
					}
                    break;

                case GroupState.Member:
                    {
						// Only members add frame time locally; the leader's total comes from the
						// matchmaking timer through SetStatus.
						m_totalTime += Time.deltaTime;

						// On the first frame as a member, any matchmaking in progress is
						// cancelled. If the play page is open or in the menu history, the menu
						// also goes back to the home page.
						if (m_lastGroupState != currentGroupState)
						{
							UI.UiMatchmaking.Instance().TriggerMatchmakingCancel( null, true );

                            if( Engine.GameStateManager.Instance().InFrontend && Engine.UI.MenuSystem.Instance().GetPageIsActiveOrInHistory( UI.MP_Play.c_pageId ) )
                            {
                                Engine.UI.MenuSystem.Instance().Back( UI.MP_Home.c_pageId, force: false );
                            }
						}

                        // Exchange info when all member have exchange hello
                        if (m_requestFrontEndInfoSignal)
                        {
                            if (AllMembersHaveExchangedHellos())
                            {
                                SendFrontEndInfoSignal();
                                m_requestFrontEndInfoSignal = false;
                            }
                        }

                        // Reset keep alive times if lobby leader changes
                        var lobbyLeader = m_platformGroupImplementation.GetGroupLeader();
                        // A new leader, or the first leader seen after m_lastGroupLeader was
                        // cleared, resets keep-alive timing on every connection.
                        if (m_lastGroupLeader != lobbyLeader)
                        {
                            m_platformGroupImplementation.ForAllConnections(m_resetKeepAliveCallback);
                        }
                        m_lastGroupLeader = lobbyLeader;

                        // Close the lobby if the leader has left.
                        if (lobbyLeader == null || lobbyLeader.IsDisconnected())
                        {
                            // Without a connected leader the member cancels matchmaking and kills
                            // the group. The check repeats every frame while the state stays
                            // Member.
                            UI.UiMatchmaking.Instance().TriggerMatchmakingCancel( null, true );
                            UI.UiServer.Instance().TriggerGroupKill();
                        }
                    }
                    break;

                case GroupState.Leader:
                    {
                        // On becoming leader, the reported status is derived from the current game
                        // state, e.g. Loading while a level loads and Idle in the front end.
                        if (m_lastGroupState != currentGroupState)
                        {
                            if (GameStateManager.Instance().InLoading)
                            {
                                m_status = LobbyStatus.Loading;
                            }
                            else if (GameStateManager.Instance().InGame)
                            {
                                m_status = LobbyStatus.PlayingGame;
                            }
                            else
                            {
                                m_status = LobbyStatus.Idle;
                            }
                        }


                        // Exchange info when all member have exchange hello
                        if (m_requestFrontEndInfoSignal)
                        {
                            if (AllMembersHaveExchangedHellos())
                            {
                                // Before sending front-end info, the leader rebroadcasts its
                                // status with the matchmaking UI's timer and estimate, so newly
                                // joined members receive both.
                                float timer = UI.UiMatchmaking.Instance().GetTimer();
                                float estimate = UI.UiMatchmaking.Instance().GetEstimate();

                                SetStatus(m_status, timer, estimate);
                                SendFrontEndInfoSignal();
                                m_requestFrontEndInfoSignal = false;
                            }
                        }


                        // Recorded even while leading, so after a demotion to Member the next
                        // leader comparison starts from this value.
                        m_lastGroupLeader = m_platformGroupImplementation.GetGroupLeader();

                        // Cleared every frame because the list is a buffer kept between frames.
                        m_membersToRemove.Clear();

                        // Check for disconnected players
                        {
                            var existingConnections = m_platformGroupImplementation.GetGroupMembers();
                            int numConnections = existingConnections.Count;
                            for(int i = 0; i < numConnections; ++i)
                            {
                                if(existingConnections[i].IsDisconnected())
                                {
                                    m_membersToRemove.Add(existingConnections[i]);
                                }
                            }
                        }

                        int numMembersToRemove = m_membersToRemove.Count;
                        for (int i = 0; i < numMembersToRemove; ++i )
                        {
                            // The kick is keyed by a PlatformID built from the member's platform
                            // id string.
                            var platformId = new PlatformID(m_membersToRemove[i].PlatformId);
							m_platformGroupImplementation.KickPersona(platformId);
                        }
                    }
                    break;
            }

            // Stored after the switch, so each branch above compares against the previous frame's
            // state; base.Update runs last.
            m_lastGroupState = currentGroupState;
    
            base.Update();
        }
        #endregion
        #region FELobbyMemberManagement
        public override void AddLobbyMember(Persona persona, bool updateData = false)
        {
            base.AddLobbyMember(persona, updateData);
            // Right after the base adds the persona, its Platform-flagged data is read.
            persona.DataManager.Read(DataAccessPropertyFlags.Platform, true, true);
        }
        
		private void RemoveMemberFromGroup(Persona lobbyMember)
        {
            var platformID = lobbyMember.GetPlatformId();

			if (lobbyMember != null)
            {
                // Every platform connection with a matching id is force-disconnected before the
                // persona leaves the local list. Connections that are not CommonNetworkConnection
                // are left as they are.
                var existingConnections = m_platformGroupImplementation.GetGroupMembers();
                int numConnections = existingConnections.Count;
                for(int i = 0; i < numConnections; ++i)
                {
                    if(existingConnections[i].PlatformId == platformID)
                    {
                        var commonNetCon = existingConnections[i].NetworkConnection() as CommonNetworkConnection;
						if(commonNetCon != null)
                            commonNetCon.ForceDisconnect();
                    }
                }

                RemoveLobbyMember(lobbyMember);
            }
        }

        #endregion
        #region FELobbyMemberNotification
        private void OnGroupMembersChanged()
        {
            if(m_platformGroupImplementation == null)
            {
                return;
            }

            // Snapshot of current member ids. Each id matched in the platform list is removed, so
            // the ones left afterwards are members who have gone. Example: local A, B, C against
            // platform A, C, D leaves B to remove and creates a persona for D.
            List<string> memberPlatformIDs = new List<string>(m_lobbyMembers.Count);
            {
                int lobbyMemberCount = m_lobbyMembers.Count;
                for (int iLobbyMember = 0; iLobbyMember < lobbyMemberCount; ++iLobbyMember)
                {
                    memberPlatformIDs.Add(m_lobbyMembers[iLobbyMember].PlatformID.Value);
                }
            }

            bool newMembersAdded = false;

            var updatedList = m_platformGroupImplementation.GetGroupMembers();
            int updatedListCount = updatedList.Count;
            for(int i = 0; i < updatedListCount; ++i)
            {
                var index = memberPlatformIDs.IndexOf(updatedList[i].PlatformId);
                if (index >= 0)
                {
                    memberPlatformIDs.RemoveAt(index);

                    //update the lobby ID if he's not correct
                    var lobbyMember = PrivateGetLobbyMember(updatedList[i].PlatformId);
                    if (lobbyMember != null)
                    {
                        var daoLobby = lobbyMember.GetDAO<DAOLobby>();
                        // A known member whose DAOLobby carries another lobby's id gets this
                        // LobbyID and is marked fully dirty, so the whole DAO is resent.
                        if (daoLobby.FELobbyGroupID != LobbyID)
                        {
                            daoLobby.FELobbyGroupID = LobbyID;
                            daoLobby.MarkAsDesync(DataAccessPropertyFlags.All); // Force as fully dirty
                        }
                    }
                }
                else
                {
                    // A platform member unknown locally becomes a new remote persona; only a
                    // non-null result counts as a new member.
                    var newPersona = NewRemotePersona(updatedList[i]);
                    if (newPersona != null)
                    {
                        var newDaoLobby = newPersona.GetDAO<DAOLobby>();
                        if(newDaoLobby.FELobbyGroupID != LobbyID)
                        {
                            newDaoLobby.FELobbyGroupID = LobbyID;
                            newDaoLobby.MarkAsDesync( DataAccessPropertyFlags.All ); // Force as fully dirty
                        }

                        newMembersAdded = true;
                    }
                }
            }

            int remainingIDsCount = memberPlatformIDs.Count;
            for (int i = 0; i < remainingIDsCount; ++i)
            {
                // Ids left over belong to members the platform no longer lists.
                Persona lobbyMember = PrivateGetLobbyMember(memberPlatformIDs[i]);

                // Remote leftovers are disconnected and removed. If the leftover is the local lead
                // while this client is a member, the group has gone on without it, so matchmaking
                // is cancelled and the group killed.
                if (!lobbyMember.IsLocalLead)
                {
                    // Remove the member
                    RemoveMemberFromGroup(lobbyMember);    
                }
				else if(GroupState == GroupState.Member)
				{
					//We are the remaining lobby memeber and we are in a group we must have been left behind - go back to browser
                    UI.UiMatchmaking.Instance().TriggerMatchmakingCancel(null, false);
                    UI.UiServer.Instance().TriggerGroupKill();
				}
            }

            // After every membership change, the leader rebroadcasts its current status with the
            // matchmaking timer and estimate.
            if (GroupState == GroupState.Leader)
            {
                float timer = UI.UiMatchmaking.Instance().GetTimer();
                float estimate = UI.UiMatchmaking.Instance().GetEstimate();

                SetStatus(m_status, timer, estimate);
            }

			if(newMembersAdded)
			{
                // The lobby id goes to UiServer only once the lobby holds at least two members.
                if (MemberCount >= 2)
                { 
				    UI.UiServer.Instance().SetGroupLobbyId( LobbyID.ToString() );
                }

                // This will trigger a packet sending the chat info to newly added lobby members.
                // If we send this now, then the packet will get dropped because we need to
                // be up to date with non-generic keep alive first.
                m_requestFrontEndInfoSignal = true;
			}
        }

        public void OpenInvitePrompt()
        {
            m_platformGroupImplementation.OpenInvitePrompt();
        }
        #endregion
        #region FELobbyActivities
        public void ChangeLeader(PlatformID platformId)
        {
            // The shared signal instance is overwritten before each send, so it carries whatever
            // target the latest call set.
            m_changeLeaderSignal.m_newLeaderID = platformId;
            SendControlSignalToAll(m_changeLeaderSignal);
        }
        
        public void LeaveGroup()
        {
            m_platformGroupImplementation.LeaveAndDestroyGroupImmediately(null);
        }

		public void KickPlayer(PlatformID platformId, GroupMember cGroupMember)
		{
			// The shared kick signal is sent only to the given group member.
			SendControlSignalToGroupMember(m_kickSignal, cGroupMember);
		}
		
		public void KickedFromFrontendLobbyGroup()
		{
			// WasKicked is set before leaving, so code reading it after the group is destroyed can
			// tell a kick from a normal leave.
			WasKicked = true;
			LeaveGroup();
		}		
		
        public void SetStatus(LobbyStatus status, float totalTime = 0.0f, float estimatedTime = 0.0f)
        {
            m_status = status;
            m_totalTime = totalTime;
            m_estimatedTime = estimatedTime;

            // Status is stored locally in every case, but only an online leader broadcasts it, to
            // everyone except itself.
            if (!OfflineMode && GroupState == GroupState.Leader)
            {
                m_setStatusSignal.m_status = m_status;
                m_setStatusSignal.m_estimatedTime = m_estimatedTime;
                m_setStatusSignal.m_totalTime = m_totalTime;
                SendControlSignalToAllButLeader(m_setStatusSignal);
            }
        }
        
        /// <summary>
        /// Static entry point. It does nothing unless the persona manager exists and its front-end
        /// lobby is active, online and led by this client; in that case it defers to SetStatus.
        /// </summary>
        public static void SendStatus(LobbyStatus status, float totalTime = 0.0f, float estimatedTime = 0.0f)
        {
            var personaManager = PersonaManager.Instance();
            if (personaManager != null)
            {
                var frontendLobby = personaManager.FrontendLobby;
                if (frontendLobby != null)
                {
                    if (frontendLobby.IsActive && !frontendLobby.OfflineMode && frontendLobby.GroupState == GroupState.Leader)
                    {
                        frontendLobby.SetStatus(status, totalTime, estimatedTime);
                    }
                }
            }
        }
        
        public void SendBeginMatchMaking()
        {
            BeginMatchMakingSignal signal = new BeginMatchMakingSignal();
            SendControlSignalToAllButLeader(signal);
        }

        public void SendJoinGame(ulong sessionID, int numPlayers)
        {
            // Members receive both the session id to join and the expected player count.
            JoinGameSignal signal = new JoinGameSignal();
            signal.m_expectedNumPlayers = numPlayers;
            signal.m_sessionId = sessionID;
            SendControlSignalToAllButLeader(signal);
        }

        public void SendFrontEndInfoSignal()
        {
            // Triggers a front-end info sync on every persona in the member list, local ones
            // included. Update calls this once all hellos have been exchanged.
            int memberCount = MemberCount;
            for (int i = 0; i < memberCount; ++i)
            {
                var persona = GetMemberByArrayIndex(i);
                persona.TriggerSignalSync(DataAccessPropertyFlags.NetworkSignal_FrontEndInfo, false);
            }
        }
		
		public override void InitialiseKeepAlive(KeepAliveController keepAlive)
		{
			// Binds the controller to this lobby, adds one reliable signal channel with the given
			// values, and resets the controller's timing.
			keepAlive.Lobby = this;
			keepAlive.AddKeepAliveChannel(KeepAliveChannelType.SignalReliable, 10.0f, 3.0f);
			keepAlive.Reset();
		}
        #endregion
        #region FELobbyNetworkXBox360
        private Persona NewRemotePersona(GroupMember groupMember)
        {
            PlatformID platformID = new PlatformID(groupMember.PlatformId);
            // The new persona is added through AddLobbyMember, which also reads its platform data.
            var persona = PersonaManager.Instance().NewRemotePersona(platformID, -1);
            AddLobbyMember(persona);
            
            return persona;
        }
		
		public int GetMaxSkillPointsForMatchmaking()
		{
			var skillPoints = 0;

			// Whether the level's lobby type is Ranked decides which skill value each
			// DAOPlayerSeason returns.
			bool isRankedLobby = LevelLoadingContext.Instance().LobbyType == Gameplay.ELobbyType.Ranked;

			// Keeps the highest matchmaking skill points among members, or 0 with no members.
			// Example: 1200, 1500 and 900 give 1500.
			var personaSeasonCount = m_lobbyMembers.Count;
			for( var personaIndex = 0; personaIndex < personaSeasonCount; ++personaIndex )
			{
				var dao = m_lobbyMembers[personaIndex].GetDAO<DAOPlayerSeason>();
				var sp = dao.GetSkillPointsForMatchmaking( isRankedLobby );
				if( sp > skillPoints )
				{
					skillPoints = sp;
				}
			}
			
			return skillPoints;
		}
        #endregion
    }
}
