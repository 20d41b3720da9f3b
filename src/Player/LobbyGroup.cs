using System.Collections.Generic;
using Multiplayer;
using Multiplayer.KeepAlive;
using UI;
using UnityEngine;
using UnityEngine.Networking;
using Engine;
using Multiplayer.ControlSignals;
using Steam;
using System;

namespace Player
{
	/// <summary>
	/// A class to manage players being a part of the group.
	/// </summary>
	public abstract class LobbyGroup
	{
		public enum ELobbyType
		{
			GameLobby,
			FrontendLobby,
			Total
		}

		public delegate void OnPersonaDisconnect(Persona persona);

		/// <summary>
		/// Called if someone disconnects from the lobby.
		/// </summary>
		public event OnPersonaDisconnect DisconnectDelegate
		{
			add
			{
				m_disconnectDelegate += value;
			}
			remove
			{
				m_disconnectDelegate -= value;
			}
		}

		/// <summary>
		/// Retrieve the type of this lobby group.
		/// </summary>
		public ELobbyType LobbyType
		{
			get
			{
				return m_lobbyType;
			}
		}

		/// <summary>
		/// Is this lobby active?
		/// </summary>
		public bool IsActive
		{
			get
			{
				return m_active;
			}
		}

		/// <summary>
		/// Is this lobby open for joining.
		/// </summary>
		public bool IsOpen
		{
			get
			{
				return m_open;
			}
		}

		/// <summary>
		/// Is this lobby offline
		/// </summary>
		public bool OfflineMode
		{
			get
			{
				return m_offlineMode;
			}
		}

		/// <summary>
		/// Retrieve who the group leader is.
		/// </summary>
		public GroupMember GroupLeader
		{
			get
			{
				return m_platformGroupImplementation.GetGroupLeader();
			}
		}
		
		/// <summary>
		/// Retrieve the lobby ID. In the case of Steam this will be the steam ID as a ulong.
		/// </summary>
		public ulong LobbyID
		{
			get
			{
				return m_platformGroupImplementation.GetLobbyID();
			}
		}

		/// <summary>
		/// Retrieve our role within the subgroup.
		/// </summary>
		public GroupState GroupState
		{
			get
			{
				// Offline play always reports Leader, even when a platform group implementation
				// exists.
				if(m_offlineMode)
				{
					// In offline mode we always want to be the leader.
					return GroupState.Leader;
				}

				// Without a platform group the local player counts as outside any group.
				if (m_platformGroupImplementation == null)
				{
					return GroupState.NotInGroup;
				}

				return m_platformGroupImplementation.GetMembershipStatus();
			}
		}

		public int InternalGroupMemberCount
		{
			get { return m_platformGroupImplementation.GetGroupMembers().Count; }
		}

		public List<GroupMember> InternalMembers
		{
			get { return m_platformGroupImplementation.GetGroupMembers(); }
		}

		/// <summary>
		/// Can we send a message to that user?
		/// </summary>
		public bool CanSendSignalTo(string platformId)
		{
			GroupMember groupMember = m_platformGroupImplementation.GetGroupMember(platformId);
			if (groupMember == null)
			{
				return false;
			}
			// A member can only be signalled once it has a Steam connection; until then hellos
			// stay pending.
			SteamNetworkConnection connection = groupMember.NetworkConnection() as SteamNetworkConnection;
			if (connection == null)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Is the local lead approved by the group lead.
		/// </summary>
		public bool IsLocalLeadApprovedByGroupLead()
		{
			string localLead = PersonaManager.Instance().LocalLeadPersona.GetPlatformId();
			var groupMember = m_platformGroupImplementation.GetGroupMember(localLead);
			if (groupMember != null)
			{
				return true;
			}

			return false;
		}
		
		/// <summary>
		/// Have I said hello to the group lead?
		/// </summary>
		public bool HasSaidHelloToTheGroupLead()
		{
			Persona leadPersona = PersonaManager.Instance().LocalLeadPersona;
			if (leadPersona == null)
			{
				return false;
			}
			// Get Id
			string platformId = leadPersona.GetPlatformId();
			return m_hellos.Contains(platformId);
		}

		/// <summary>
		/// Have all members exchanged hellos?
		/// </summary>
		public bool AllMembersHaveExchangedHellos()
		{
			bool result = true;
			
			// An empty member list counts as everyone having exchanged hellos.
			for(int i = 0; i < m_lobbyMembers.Count; i++)
			{
				Persona persona = PrivateGetMemberByArrayIndex(i);
				if (!this.HasSaidHello(persona.PlatformID))
				{
					result = false;
					break;
				}
			}
			
			return result;
		}

		/// <summary>
		/// Process the hellos sent by the group leader.
		/// </summary>
		public void OnReceiveHellos(List<string> hellos)
		{
			Persona localLead = PersonaManager.Instance().LocalLeadPersona;
			if (localLead == null)
			{
				return;
			}
			
			// The leader's list is authoritative: members replace theirs with it, while the leader
			// merges incoming hellos and rebroadcasts.
			bool isLocalPersonaLeader = IsLobbyLeader(localLead.PlatformID);
			if (!isLocalPersonaLeader)
			{
				// If I receive this from the leader then reset what I know because there could have been a disconnect etc.
				ClearHellos();
			}

			for (int i = 0, count = hellos.Count; i < count; i++)
			{
				OnReceiveHello(hellos[i]);
			}
			
			if (isLocalPersonaLeader)
			{
				// If I am leader then I should send all the hello's to everyone else.
				SendHello(null);
			}
		}

		/// <summary>
		/// Process the hello sent by the group lead - or back to the group lead but they don't need to say hello back.
		/// </summary>
		public void OnReceiveHello(string platformId)
		{
			if (!m_hellos.Contains(platformId))
			{
				m_hellos.Add(platformId);
			}
		}

		public void RequestSendHello(string platformId)
		{
			if (!m_pendingHellos.Contains(platformId))
			{
				m_pendingHellos.Add(platformId);
			}
		}

		/// <summary>
		/// Send a hello to another group member.
		/// </summary>
		/// <param name="platformId">If null then send to all.</param>
		public void SendHello(string platformId)
		{
			Persona leadPersona = PersonaManager.Instance().LocalLeadPersona;
			if (leadPersona == null)
			{
				return;
			}
			
			GroupMember destinationGroupMember = m_platformGroupImplementation.GetGroupMember(platformId);
			// A named destination that is not in the group is dropped; a null name means
			// broadcast.
			if (platformId != null && destinationGroupMember == null)
			{
				return;
			}

			if (IsLobbyLeader(leadPersona.PlatformID))
			{
				// I am the lead and I can send a signal off to any member that I want.
				OnReceiveHello(leadPersona.PlatformID.Value);
				m_helloSignal.SetupFromList(m_hellos);
				if(destinationGroupMember == null)
				{
					SendControlSignalToAllButLeader(m_helloSignal);
				}
				else
				{
					SendControlSignalToGroupMember(m_helloSignal, destinationGroupMember);
				}
			}
			else
			{
				// A member sends only its own ID to the leader and relies on the leader's
				// broadcast for the rest.
				List<string> ownHello = new List<string>();
				ownHello.Add(leadPersona.PlatformID.Value);
				m_helloSignal.SetupFromList(ownHello);
				SendControlSignalToLeader(m_helloSignal);
			}
		}

		/// <summary>
		/// Have I said hello to this group member?
		/// </summary>
		public bool HasSaidHello(PlatformID platformId)
		{
			return m_hellos.Contains(platformId.Value);
		}

		/// <summary>
		/// Forget all the received hello's. This should happen if we get separated from the group from some reason.
		/// </summary>
		public void ClearHellos()
		{
			m_hellos.Clear();
		}

		public void ClearPendingHellos()
		{
			m_pendingHellos.Clear();
		}

		/// <summary>
		/// Remove 1 hello for usually if someone has left and needs to be revoked.
		/// </summary>
		public void RemoveHello(PlatformID platformId)
		{
			string platformIdValue = platformId.Value;
			if (m_hellos.Contains(platformIdValue))
			{
				m_hellos.Remove(platformIdValue);
			}
		}

		/// <summary>
		/// Go through the pending hellos and if we are able to send to the other party do so.
		/// </summary>
		public void ProcessPendingHellos()
		{
			// After a removal both the count and the index step back so the element shifted into
			// slot j is not skipped.
			for (int i = m_pendingHellos.Count, j = 0; j < i; j++)
			{
				string platformId = m_pendingHellos[j];
				if (CanSendSignalTo(platformId))
				{
					this.SendHello(platformId);
					m_pendingHellos.RemoveAt(j);
					i--;
					j--;
				}
			}
		}
		
		/// <summary>
		/// Is this persona a lobby leader?
		/// </summary>
		public bool IsLobbyLeader(PlatformID platformId)
		{
			if (m_platformGroupImplementation != null)
			{
				return m_platformGroupImplementation.IsGroupLeader(platformId);
			}
			return false;
		}

		/// <summary>
		/// Send a signal off to a specific member of the group.
		/// </summary> 
		/// <param name="controlSignal">The signal you want to send off.</param>
		/// <param name="destinationGroupMember">The destination group member you want to send the signal off to. If this is NULL nothing will be sent.</param>
		public void SendControlSignalToGroupMember(IControlSignalData controlSignal, GroupMember destinationGroupMember)
		{
			if (destinationGroupMember != null)
			{
				SteamNetworkConnection connection = destinationGroupMember.NetworkConnection() as SteamNetworkConnection;
				SignalProcessor.SendControlSignal(controlSignal, connection, m_platformGroupImplementation.GetLobbyID());
			}
		}
		
		/// <summary>
		/// A wrapper for sending a signal to the leader.
		/// </summary>
		/// <param name="controlSignal">The signal you want to send off.</param>
		public void SendControlSignalToLeader(IControlSignalData controlSignal)
		{
			this.SendControlSignalToGroupMember(controlSignal, m_platformGroupImplementation.GetGroupLeader()); 
		}

		/// <summary> 
		/// Send a signal off to all group members except the leader.
		/// </summary>
		/// <param name="controlSignal">The signal you want to send off.</param>
		public void SendControlSignalToAllButLeader(IControlSignalData controlSignal)
		{
			List<GroupMember> groupMembers = m_platformGroupImplementation.GetGroupMembers();
			for (int i = groupMembers.Count, j = 0; j < i; j++)
			{
				if(m_platformGroupImplementation.IsGroupLeader(new PlatformID(groupMembers[j].PlatformId)))
				{
					continue;
				}
				this.SendControlSignalToGroupMember(controlSignal, destinationGroupMember: groupMembers[j]);
			}
		}

		/// <summary>
		/// Send a signal off to all group members.
		/// </summary>
		/// <param name="controlSignal">The signal you want to send off.</param>
		public void SendControlSignalToAll(IControlSignalData controlSignal)
		{
			List<GroupMember> groupMembers = m_platformGroupImplementation.GetGroupMembers();
			for (int i = groupMembers.Count, j = 0; j < i; j++)
			{
				this.SendControlSignalToGroupMember(controlSignal, groupMembers[j]);
			}
		}

		/// <summary>
		/// Send a message to a user so that they know someone has disconnected.
		/// </summary>
		/// <param name="destinationGroupMember">Send a message to the specified party.</param>
		/// <param name="userDisconnected">The user that has disconnected.</param>
		/// <param name="reason">Why the user has disconnected.</param>
		public void SendUserDisconnectSignal(GroupMember destinationGroupMember, PlatformID userDisconnected, DisconnectSignal.Reason reason)
		{
			m_disconnectSignal.m_reason = reason;
			// A missing user is sent as 0; an ID that cannot be parsed also becomes 0.
			m_disconnectSignal.m_steamUserID = userDisconnected != null ? userDisconnected.ToULong() : 0;
			this.SendControlSignalToGroupMember(m_disconnectSignal, destinationGroupMember);
		}

		/// <summary>
		/// Handle the receipt of a disconnect signal. We must handle this differently depending on the client.
		/// </summary>
		public virtual void HandleDisconnectSignal(DisconnectSignal signal)
		{
			NetworkConnection connection = null;
			connection = m_platformGroupImplementation.GetConnection(signal.m_steamUserID);
			if(connection != null)
			{
				connection.Disconnect();
			}
		}

		/// <summary>
		/// Activate the lobby.
		/// </summary>
		/// <param name="onCompletionDelegate">Called once the lobby has been joined or created.</param>
		/// <param name="lobbyIdString">The lobby to join, or empty to create one.</param>
		public virtual void ActivateLobby(IMultiplayerGroupEvents.OnCompletionDelegate onCompletionDelegate, string lobbyIdString)
		{
			ulong lobbyId = 0;
			if (!String.IsNullOrEmpty(lobbyIdString))
			{
				// Throws on text that is not a valid unsigned 64 bit number.
				lobbyId = System.Convert.ToUInt64(lobbyIdString);
			}
			ActivateLobby(onCompletionDelegate, lobbyId, false);
		}
		
		/// <summary>
		/// Activate the lobby.
		/// </summary>
		/// <param name="onCompletionDelegate">Called once the lobby has been joined or created.</param>
		/// <param name="lobbyId">The lobby to join, or 0 to create one.</param>
		/// <param name="offline">Play without a platform lobby.</param>
		public virtual void ActivateLobby(IMultiplayerGroupEvents.OnCompletionDelegate onCompletionDelegate, ulong lobbyId = 0, bool offline = false)
		{
			// Get out if we are already active.
			if (m_active)
			{
				return;
			}
			m_active = true;
			m_offlineMode = offline;
			// Error checks stay off from activation; the lobby type that enables them is outside
			// this class.
			m_errorChecksEnabled = false; // Enabled birth of group lead persona.
			// Forget all the lead hello's.
			ClearHellos();
			ClearPendingHellos();
			
			// If we are playing offline then simulate the join a group event.
			if (m_offlineMode)
			{
				// Offline mode calls the completion delegate at once with no platform call, as if
				// a group had been joined.
				if(onCompletionDelegate != null)
				{
					onCompletionDelegate(null, m_platformGroupImplementation);
				}
			}
			else
			{
				if (lobbyId != 0)
				{
					m_platformGroupImplementation.JoinGroup(lobbyId, onCompletionDelegate);
				}
				else
				{
					m_platformGroupImplementation.CreateGroupIfNecessary(onCompletionDelegate);
				}
			}
			
			//  Add the leader.
			Persona localLeadPersona = PersonaManager.Instance().LocalLeadPersona;
			if (localLeadPersona != null)
			{
				this.AddLobbyMember(localLeadPersona);
			}
		}

		/// <summary>
		/// Shutdown the lobby.
		/// </summary>
		public virtual void ShutdownLobby(IMultiplayerGroupEvents.OnCompletionDelegate onCompleteDelegate)
		{
			// Stop the error checks.
			m_errorChecksEnabled = false;

			if (m_active)
			{
				// Work out if we are got the leader.
				GroupState state = m_platformGroupImplementation.GetMembershipStatus();
				if (state == GroupState.Leader)
				{
					// Each removal shrinks the list, so always taking index 0 empties it; both
					// branches remove the same way.
					while (m_lobbyMembers.Count > 0)
					{
						this.RemoveLobbyMember(m_lobbyMembers[0]);
					}
				}
				else
				{
					while (m_lobbyMembers.Count > 0)
					{
						this.RemoveLobbyMember(m_lobbyMembers[0]);
					}
				}

				m_active = false;
				// Forget all the lead hello's.
				ClearHellos();
				ClearPendingHellos();
			}
			
			// If we are not in offline mode then leave the Steam lobby.
			if (!m_offlineMode)
			{
				// We should receive a membership destroyed callback soon after we do this.
				m_platformGroupImplementation.LeaveAndDestroyGroupImmediately(onCompleteDelegate);
			}
			else
			{
				// Mimic a destroyed lobby.
				if(onCompleteDelegate != null)
				{
					onCompleteDelegate(null, m_platformGroupImplementation);
				}
				// Offline mode lasts one session and is cleared on shutdown.
				m_offlineMode = false; // R2B offline mode is only "in game" so reset it.
			}
		}

		/// <summary>
		/// Update this class. This should happen on the lobby leader only.
		/// </summary>
		public virtual void Update()
		{
			// Process any pending hellos that may be waiting to be processed.
			ProcessPendingHellos();

			// Only the host should supervise the user count during a match
			if (m_active && m_keepAlivesEnabled && m_errorChecksEnabled)
			{
				GameStateManager gsm = GameStateManager.Instance();
				// ..and only during an active match
				if (gsm.InGame && GameStateLevel.Instance().CurrentStatus == GameState.Status.Active)
				{
					if(MMNetworkManager.NetworkSessionActive)
					{
						List<GroupMember> connectedUsers = m_platformGroupImplementation.GetGroupMembers();
						int count = connectedUsers.Count;
						// During an active networked match, an empty member list or losing group
						// membership ends the match once, then the check turns off.
						if (count == 0 || GroupState == GroupState.NotInGroup)
						{
							UiServer.Instance().TriggerNetworkAutoQuitGame(UiServer.AutoQuitReason.eNetworkError);
							// Stop the error check.
							m_errorChecksEnabled = false; 
						}
					}
				}
			}
			
			// LevelLoadingContext.IsSkirmishActive() is false in the "End Game" state, but we want the join disallowed during this
			// state... hence including "GameOver" in this expression.
			if (m_platformGroupImplementation != null)
			{
				LevelLoadingContext levelContext = LevelLoadingContext.Instance();
				// Joining is allowed only outside a skirmish and never in a tutorial lobby.
				if (levelContext != null && !levelContext.IsSkirmishActive() && levelContext.LobbyType != Gameplay.ELobbyType.Tutorial)
					m_platformGroupImplementation.SetHostAvailableForSession(true);
				else
					m_platformGroupImplementation.SetHostAvailableForSession(false);
			}
			
			// Update the keep alive checks.
			this.m_platformGroupImplementation.ForAllConnections(m_updateKeepAliveCallback);	
			this.m_platformGroupImplementation.ForAllConnections(m_flushConnectionsCallback);	
		}

		/// <summary>
		/// Open this lobby to new members.
		/// </summary>
		public virtual void OpenLobby()
		{
			m_open = true;
		}
		
		/// <summary>
		/// Close this lobby to any new members.
		/// </summary>
		public virtual void CloseLobby()
		{
			m_open = false;
		}

		/// <summary>
		/// Send a signal off to say everyone needs to leave the server and quit back to the main menu.
		/// </summary>
		/// <param name="sessionID">The current MMNetworkManager session ID.</param>
		/// <param name="ignoreFrontEndGroup">Should the leader be sent the message?</param>
		public void SendQuitGameSignal(ulong sessionID, bool ignoreFrontEndGroup)
		{
			var quitGameSignal = new QuitGameSignal(sessionID, ignoreFrontEndGroup);
			this.SendControlSignalToAllButLeader(quitGameSignal);
		}

		/// <summary>
		/// Is this lobby enabling keepalive checks.
		/// </summary>
		public bool KeepAlivesEnabled
		{
			get
			{
				// All three flags must hold; turning off any one stops pinging and timeouts on
				// every connection.
				return m_active && m_keepAlivesEnabled && m_errorChecksEnabled;
			}
		}
		
		/// <summary>
		/// Force the keep alive system to enable/disable.
		/// </summary>
		public void SetKeepAlivesEnabled(bool enable)
		{
			m_keepAlivesEnabled = enable;
			// Timers reset on every toggle so connections are not timed out for the time checks
			// were off.
			this.m_platformGroupImplementation.ForAllConnections(m_resetKeepAliveCallback);
		}

		private void UpdateKeepAliveCallback(NetworkConnection connection)
		{
			CommonNetworkConnection commonConnection = connection as CommonNetworkConnection;
			KeepAliveController keepAlive = commonConnection.KeepAlive;

			// The subclass ties the controller to a lobby and adds its channels on first update.
			if (keepAlive.Lobby == null)
			{
				InitialiseKeepAlive(keepAlive);
			}
			
			keepAlive.Update();
		}
		
		private void ResetKeepAliveCallback(NetworkConnection connection)
		{
			CommonNetworkConnection commonConnection = connection as CommonNetworkConnection;
			KeepAliveController keepAlive = commonConnection.KeepAlive;
			keepAlive.Reset();
		}

		private void GetNetworkStatsCallback(NetworkConnection connection)
		{
			SteamNetworkConnection steamConnection = connection as SteamNetworkConnection;
			if (steamConnection != null && !steamConnection.IsDisconnected && !steamConnection.IsLocal)
			{
				// Stats slot 0 is counted as reliable and slot 1 as unreliable traffic.
				m_networkSample.nbReliableBytesIn += steamConnection.m_gameChannelStats[0].m_bytesReceived;
				m_networkSample.nbUnreliableBytesIn += steamConnection.m_gameChannelStats[1].m_bytesReceived;
				m_networkSample.nbReliableBytesOut += steamConnection.m_gameChannelStats[0].m_bytesSent;
				m_networkSample.nbUnreliableBytesOut += steamConnection.m_gameChannelStats[1].m_bytesSent;
			}
		}

		private void FlushConnectionsCallback(NetworkConnection connection)
		{
			connection.FlushChannels();
		}

		/// <summary>
		/// Remove all NPCs from the lobby.
		/// </summary>
		public void RemoveAllNPCs()
		{
			for (int i = m_lobbyMembers.Count - 1; i >= 0; i--) // step backwards since we are removing members
			{
				if (m_lobbyMembers[i].IsNPC) 
				{ 
					this.RemoveLobbyMember(m_lobbyMembers[i]);
				}
			}
		}

		/// <summary>
		/// Kick a specified persona.
		/// </summary>
		public void KickPersona(PlatformID platformId)
		{
			m_platformGroupImplementation.KickPersona(platformId);
		}

		/// <summary>
		/// Remove a member from the lobby.
		/// </summary>
		public virtual void RemoveLobbyMember(Persona persona)
		{
			// Remove the element from my catelogue of members:
			if (m_lobbyMembers.Remove(persona))
			{
				// Let any hook up users know the person has been removed:
				if (m_disconnectDelegate != null)
				{
					m_disconnectDelegate(persona);
				}
				
				// Make sure to revoke any hello's that we may of sent them.
				this.RemoveHello(persona.PlatformID);
				
				// Let the persona manager know this person has disconnected and should be removed.
				PersonaManager.Instance().OnLobbyMemberRemoved(persona);
			}
		}

		/// <summary>
		/// Add a new member to the lobby.
		/// </summary>
		/// <param name="persona">The member you want to add.</param>
		/// <param name="updateData">Reset the data pulled from the persona.</param>
		public virtual void AddLobbyMember(Persona persona, bool updateData = false)
		{
			// Duplicates are not checked; adding the same persona twice lists it twice.
			persona.ResetConnectionInfo();
			// Add the member to the list:
			m_lobbyMembers.Add(persona);
			PlatformID platformId = persona.PlatformID;
			
			// Only the leader sends a hello back.
			bool sendHello = (!persona.IsNPC && !persona.IsGuest && this.IsLobbyLeader(platformId)) || this.GroupState == GroupState.Leader;
			if (sendHello)
			{
				// Make sure we know about the member and how to send messages to them.
				this.RequestSendHello(platformId.Value);
			}
			
			// Tell the PersonaManager about the newly added member:
			PersonaManager.Instance().OnLobbyMemberAdded(persona);
		}

		protected virtual Persona PrivateGetMemberByArrayIndex(int index)
		{
			return m_lobbyMembers[index];
		}

		/// <summary>
		/// Get a persona based on a platform id.
		/// </summary>
		protected virtual Persona PrivateGetLobbyMember(PlatformID platformId)
		{
			return PrivateGetLobbyMember(platformId.Value);
		}

		/// <summary>
		/// Get a persona based on a platform id.
		/// </summary>
		protected Persona PrivateGetLobbyMember(string platformId)
		{
			Persona result = null;
			for (int i = m_lobbyMembers.Count, j = 0; j < i; j++)
			{
				// Returns the first match, or null when none matches.
				if (m_lobbyMembers[j].PlatformID.Value == platformId)
				{
					result = m_lobbyMembers[j];
					break;
				}
			}
			return result;
		}
		
		/// <summary>
		/// Get a persona based on their input.
		/// </summary>
		public virtual Persona GetMemberByInputProvider(InputProvider input, GameInputModule.eInputType listId = GameInputModule.eInputType.Multiplayer)
		{
			for (int i = m_lobbyMembers.Count, j = 0; j < i; j++)
			{
				if (listId == GameInputModule.eInputType.Multiplayer)
				{
					if (m_lobbyMembers[j].InputCollector.HasLocalInputProvider(input))
					{
						return m_lobbyMembers[j];
					}
				} 
				else
				{
					if (m_lobbyMembers[j].InputCollector.HasInputProvider(input))
					{
						return m_lobbyMembers[j];
					}
				}

			}
			return null;
		}
		
		/// <summary>
		/// Get a lobby member based on it's index.
		/// </summary>
		public virtual Persona GetMemberByLobbyIndex(int id)
		{
			for (int i = m_lobbyMembers.Count, j = 0; j < i; j++)
			{
				if (m_lobbyMembers[j].GetDAO<DAOLobby>().LobbyIndex == id)
				{
					return m_lobbyMembers[j];
				}
			}
			return null;
		}
		
		/// <summary>
		/// Get the amount of local players.
		/// </summary>
		public int GetNumLocalPlayers()
		{
			int result = 0;
			int count = m_lobbyMembers.Count;
			for(int i = 0; i < count; ++i)
			{
				if(m_lobbyMembers[i].IsLocal && m_lobbyMembers[i].IsNPC == false)
				{
					++result;
				}
			}
			return result;
		}

		/// <summary>
		/// View the specified platform id inside a profile.
		/// </summary>
		public void ViewProfile(PlatformID platformId)
		{
			m_platformGroupImplementation.ViewProfile(platformId);
		}

		/// <summary>
		/// Get the connection info for the specified group member.
		/// </summary>
		public NetworkConnection GetConnection(PlatformID platformID)
		{
			return m_platformGroupImplementation.GetConnection(platformID.Value);
		}

		/// <summary>
		/// Call on to update all lobby entities.
		/// </summary>
		public virtual void RefreshLobbyMembers(LobbyRefreshReason reason)
		{
			if (IsActive && m_platformGroupImplementation != null)
			{
				m_platformGroupImplementation.RefreshLobbyMembers(reason);
			}
		}

		protected virtual string GetDataManagerId()
		{
			return this.GetDataManagerName();
		}

		protected virtual uint GetDataManagerNetId()
		{
			return 0;
		}

		protected virtual bool GetDataManagerAuthority()
		{
			return MMNetworkManager.IsHost;
		}

		protected virtual string GetDataManagerPlatformId()
		{
			return null;
		}

		/// <summary>
		/// Get the first available lobby index, starting with the next one (e.g. if 0 and 1 taken, returns 2).
		/// </summary>
		public int GetNextAvailableLobbyIndex()
		{
			int memberCount = m_lobbyMembers.Count;
			int potentialIndex = 0; // if no members, return 0
			bool indexFound = false;
			// Smallest unused index: with 0, 1 and 3 taken this returns 2; with no members it
			// returns 0.
			while(!indexFound)
			{
				indexFound = true;
				for(int i = 0; i < memberCount; i++)
				{
					if(m_lobbyMembers[i].LobbyIndex == potentialIndex)
					{
						indexFound = false;
						break;
					}
				}
				if(!indexFound)
				{
					potentialIndex++;
				}
			}
			return potentialIndex;
		}
		
		/// <summary>
		/// Get the Steam group that represents the game in the menu lobby.
		/// </summary>
		/// <returns>Steam lobby</returns>
		public IMultiplayerGroupInfo GetPlatformGroup()
		{
			return m_platformGroupImplementation;
		}

		/// <summary>
		/// Return the statistics for the current session.
		/// </summary>
		/// <returns>Current statistics</returns>
		public NetStatsLogger.Sample GetNetworkStats()
		{
			// A fresh sample each call so totals do not add up across calls.
			m_networkSample = new NetStatsLogger.Sample();
			m_platformGroupImplementation.ForAllConnections(m_getNetworkStatsCallback);
			return m_networkSample;
		}

		private NetStatsLogger.Sample m_networkSample = new NetStatsLogger.Sample();

		private ELobbyType m_lobbyType;
		private bool	m_active;
		/// <summary>	Error checks. </summary>
		protected bool m_errorChecksEnabled;
		private bool	m_open;
		private bool	m_offlineMode;
		
		/// <summary>
		/// The member list.
		/// </summary>
		protected List<Persona>	m_lobbyMembers;

		/// <summary>
		/// Who is to be sent a hello.
		/// </summary>
		private List<string> m_hellos = new List<string>();
		/// <summary>
		/// Who to sent a pending hello to.
		/// </summary>
		private List<string> m_pendingHellos = new List<string>();

		protected OnPersonaDisconnect m_disconnectDelegate;

		/// <summary>
		/// Reference to the platform specific implementation of this group.
		/// </summary>
		protected IMultiplayerGroupInfo m_platformGroupImplementation;
		
		/// <summary>
		/// When was the last time we sent a keepalive message.
		/// </summary>
		protected float m_timeLastKeepAliveSent;
		/// <summary>
		/// Are we sending keepalive messages.
		/// </summary>
		protected bool m_keepAlivesEnabled;
		
		/// <summary>
		/// Callback for the update keep alive action.
		/// </summary>
		private ConnectionCallback m_updateKeepAliveCallback;
		/// <summary>
		/// Callback for the reset keep alive action.
		/// </summary>
		protected ConnectionCallback m_resetKeepAliveCallback;
		/// <summary>
		/// Callback to get network stats for all open connections.
		/// </summary>
		private ConnectionCallback m_getNetworkStatsCallback;
		/// <summary>
		/// Flush all the connections sending channels.
		/// </summary>
		private ConnectionCallback m_flushConnectionsCallback;
		

		public LobbyGroup(ELobbyType lobbyType, IMultiplayerGroupInfo groupInfo)
		{
			m_lobbyType = lobbyType;
			m_platformGroupImplementation = groupInfo;
			// Delegates are built once so per frame ForAllConnections calls do not allocate.
			m_resetKeepAliveCallback = new ConnectionCallback(this.ResetKeepAliveCallback);
			m_updateKeepAliveCallback = new ConnectionCallback(this.UpdateKeepAliveCallback);
			m_getNetworkStatsCallback = new ConnectionCallback(this.GetNetworkStatsCallback);
			m_flushConnectionsCallback = new ConnectionCallback(this.FlushConnectionsCallback);
			m_lobbyMembers = new List<Persona>();
		}
		

		/// <summary>
		/// Cached signal object.
		/// </summary>
		protected static readonly EstablishSignal m_establishSignal = new EstablishSignal();
		/// <summary>
		/// Cached signal object.
		/// </summary>
		protected static readonly DisconnectSignal m_disconnectSignal = new DisconnectSignal();
		/// <summary>
		/// Cached signal object.
		/// </summary>
		protected static readonly ChangeLeaderSignal m_changeLeaderSignal = new ChangeLeaderSignal();
		/// <summary>
		/// Cached signal object.
		/// </summary>
		protected static readonly SetLobbyStatus m_setStatusSignal = new SetLobbyStatus();
		/// <summary>
		/// Cached signal object.
		/// </summary>
		protected static readonly HelloSignal m_helloSignal = new HelloSignal();
		/// <summary>
		/// Cached signal object.
		/// </summary>
		protected static readonly KickSignal m_kickSignal = new KickSignal();
		
		public abstract void InitialiseKeepAlive(Multiplayer.KeepAlive.KeepAliveController keepAlive);
		protected abstract string GetDataManagerName();
	}
}
