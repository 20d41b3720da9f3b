/*
 * Wraps a Steam matchmaking lobby as a multiplayer group. Callers request create, join or leave,
 * and Update advances a state machine that makes the Steam calls and fires a one-shot completion
 * callback when a settled state is first entered. Steam callbacks arrive through the Handle
 * methods, which record the lobby ID, move the state forward and trigger member refreshes. The
 * host writes a colon-separated list of accepted member IDs into lobby data. Other clients build
 * their member list and P2P connections only from that list, and treat the Steam owner as leader
 * only once it appears there. Incoming P2P data is routed to the connection of the matching
 * member.
 */
using System.Text;
using System.Collections.Generic;
using UnityEngine.Networking;
using Steamworks;
using Player;
using Multiplayer;

namespace Steam
{
	public class SteamGroupInstance : Multiplayer.IMultiplayerGroupInfo
	{
		/// <summary>
		/// Each Requested state is consumed by Update, which makes the Steam call and forces the
		/// matching Waiting state at once. A Waiting state moves on only when a Steam callback, or
		/// the join check in Update, sets the next state.
		/// </summary>
		public enum GroupNetworkState
		{
			Idle, CreateRequested, WaitingToCreate, Created, JoinRequested, WaitingToJoin, Joined, LeaveRequested, Error
		}

		/// <summary>
		/// m_currentState is what Update acts on. m_newState is the pending state set by SetState
		/// and applied at the start of the next Update; the difference between the two is how
		/// Update knows a state was just entered.
		/// </summary>
		public GroupNetworkState	m_currentState;
		public GroupNetworkState	m_newState;

		private string				m_errorString;
		/// <summary>
		/// Invoked at most once by CallExternalCompletionCallback with the current error string
		/// (null on success), then cleared, so a later state change does not report again.
		/// </summary>
		private IMultiplayerGroupEvents.OnCompletionDelegate	m_externalCompletionCallback;

		private CSteamID			m_lobbyID;
		private int					m_maxMembers;
		private bool				m_invisible;
		/// <summary>
		/// The leader as this client sees it. It stays Nil while Steam's lobby owner is missing
		/// from the host-approved list, so every leadership check fails until approval arrives.
		/// </summary>
		private CSteamID			m_cachedOwnerID;

		private List<GroupMember>	m_lobbyMembers = new List<GroupMember>();
		/// <summary>
		/// Holds the caller's callback only for the duration of ForAllConnections. The forwarding
		/// delegate below is created once in the constructor, so each iteration reuses the same
		/// delegate rather than converting the method group on every call.
		/// </summary>
		private ConnectionCallback	m_currentCallback;
		private SteamNetworkConnectionPool.SteamConnectionCallback	m_processConnectionCallback;
		private SteamNetworkConnectionPool				m_connectionPool = new SteamNetworkConnectionPool();
		private bool				m_hostAvailableForSession;	// Store as a flag whether the host should know other people are available for session at this time

		/// <summary>
		/// Limit, in Engine.GameTime.LocalTime units, on how long a joiner waits after entering the
		/// lobby for the host's approved list to include it.
		/// </summary>
		private static readonly double LobbyApprovalTimeOut = 10;
		/// <summary>
		/// The value is each approved Steam ID followed by ':', e.g. "11:22:" for two members;
		/// GetLeaderApprovedMembers relies on that trailing colon.
		/// </summary>
		private string LobbyDataKey_HostApprovedMembers = "HostConfirmedMembers";

		/// <summary>
		/// -1 means Steam has not yet confirmed entry. The timestamp is reset when a join is
		/// requested and set by HandleLobbyEntered while WaitingToJoin, so the approval timeout
		/// counts only from a confirmed entry.
		/// </summary>
		private double m_lobbyEnteredTimeStamp = -1;
		/// <summary>
		/// Reused by every refresh; LeaderRefreshMembers resets its Length before it builds the
		/// approved list.
		/// </summary>
		private StringBuilder m_stringBuilder = new StringBuilder(128);

		// To delegate to subscribers (Match Make) that there were changes to subscriber info
		public event IMultiplayerGroupEvents.OnGroupMembersChangedDelegate OnGroupMembersChanged;

		// Constructor
		public SteamGroupInstance(int maxMembers, bool invisible)
		{
			m_maxMembers = maxMembers;
			m_invisible = invisible;

			m_currentCallback = null;

			// Bound once here so that ForAllConnections always hands the pool this same forwarding
			// delegate.
			m_processConnectionCallback = ProcessConnectionCallback;

			OnGroupMembersChanged = null;

			// Clear the pool of connections
			m_connectionPool.ClearConnections();
		}

		public void Update()
		{
			// stateChanged is computed before the pending state is applied. As a result, the
			// completion callbacks below fire only on the first Update after Created, Joined,
			// LeaveRequested or Error is entered.
			bool stateChanged = m_currentState != m_newState;
			m_currentState = m_newState;

			switch(m_currentState)
			{
			case GroupNetworkState.Idle:
				break;

			case GroupNetworkState.CreateRequested:
				// An invisible lobby is requested when the instance was constructed with invisible
				// set; otherwise the lobby is private. Both use m_maxMembers as the capacity.
				if(m_invisible)
				{
					 SteamMatchmaking.CreateLobby(ELobbyType.k_ELobbyTypeInvisible, m_maxMembers);
				}
				else
				{
					SteamMatchmaking.CreateLobby(ELobbyType.k_ELobbyTypePrivate, m_maxMembers);
				}
				// ForceState, not SetState, so the next Update sees no change and CreateLobby is
				// issued only once. The result arrives through HandleLobbyCreated.
				ForceState(GroupNetworkState.WaitingToCreate);
				break;

			case GroupNetworkState.WaitingToCreate:
				break;

			case GroupNetworkState.Created:
				if(stateChanged) CallExternalCompletionCallback();
				break;

			case GroupNetworkState.JoinRequested:
				// Clearing the timestamp stops the approval timeout from running until
				// HandleLobbyEntered confirms this new join.
				m_lobbyEnteredTimeStamp = -1;
				SteamMatchmaking.JoinLobby(m_lobbyID);
				ForceState(GroupNetworkState.WaitingToJoin);
				break;

			case GroupNetworkState.WaitingToJoin:
				CSteamID me = SteamUser.GetSteamID();
				// The state reaches Joined only once our own ID is in m_lobbyMembers. On a
				// non-host that happens only after the host's approved list includes us.
				bool selfInLobby = GetGroupMember(me.ToString()) != null; 
				if(selfInLobby)
				{
					SetState(GroupNetworkState.Joined);
				}
				else if(m_lobbyEnteredTimeStamp > -1)
				{
					double waitTime = Engine.GameTime.LocalTime - m_lobbyEnteredTimeStamp;
					// Example: entry confirmed at time 100 and LocalTime now 110.5 gives a wait of
					// 10.5, which exceeds 10, so the join ends in Error.
					if(waitTime > LobbyApprovalTimeOut)
					{
						m_errorString = "Timed out waiting for approval";
						SetState(GroupNetworkState.Error);
					}
				}
				break;

			case GroupNetworkState.Joined:
				if(stateChanged) CallExternalCompletionCallback();
				break;

			case GroupNetworkState.LeaveRequested:
				// With a zero lobby ID the completion callback receives this error text. Either
				// way the state is forced back to Idle afterwards.
				if(m_lobbyID.m_SteamID == 0)
				{
					m_errorString = "Not in a group to leave";
				}
				SteamMatchmaking.LeaveLobby(m_lobbyID);
				if(stateChanged) CallExternalCompletionCallback();
				ForceState(GroupNetworkState.Idle);
				break;

			case GroupNetworkState.Error:
				if (stateChanged) CallExternalCompletionCallback();
				break;

			default:
				break;
			}
		}

		public ulong LobbyID { get { return m_lobbyID.m_SteamID; } }

		public string GetError()
		{
			return m_errorString;
		}

		public void CreateGroupIfNecessary(IMultiplayerGroupEvents.OnCompletionDelegate onConnectDelegate)
		{
			// Creation is allowed only from Idle. Otherwise the delegate is called at once with an
			// error and any stored callback is left in place. The Steam request itself goes out on
			// the next Update.
			if (m_currentState != GroupNetworkState.Idle)
			{
				onConnectDelegate("Group not in a valid state to create or join a new one!", this);
				return;
			}
			m_externalCompletionCallback = onConnectDelegate;
			SetState(GroupNetworkState.CreateRequested);
		}

		// Leave a group. You may not create or join a new group immediately after calling this due to network latency, wait for the on completion callback
		public void LeaveAndDestroyGroupImmediately(IMultiplayerGroupEvents.OnCompletionDelegate onCompletionDelegate)
		{
			// Leave lobby
			SteamMatchmaking.LeaveLobby(m_lobbyID);
			// Everything is reset synchronously: state, connections, lobby ID and members are
			// cleared before the callback runs. A previously stored create or join callback is
			// replaced and never called. Subscribers are notified last, so they see the empty
			// member list.
			ForceState(GroupNetworkState.Idle);
			m_connectionPool.ClearConnections();
			m_lobbyID = CSteamID.Nil;
			m_lobbyMembers.Clear();

			m_externalCompletionCallback = onCompletionDelegate;
			CallExternalCompletionCallback();

			if (OnGroupMembersChanged != null) OnGroupMembersChanged();
		}

		public ulong GetLobbyID()
		{
			return m_lobbyID.m_SteamID;
		}

		public void EstablishConnections(bool thisIsTheHost)
		{
		}

		// Get num connections
		public int GetNumConnections()
		{
			return m_connectionPool.GetNumConnections();
		}

		public void JoinGroup(ulong lobbyID, IMultiplayerGroupEvents.OnCompletionDelegate onCompletionDelegate)
		{
			// Leaving first with a null callback discards any pending callback and error string
			// without reporting them. JoinLobby is issued on the next Update.
			LeaveAndDestroyGroupImmediately(null);
			m_lobbyID.m_SteamID = lobbyID;
			m_externalCompletionCallback = onCompletionDelegate;
			SetState(GroupNetworkState.JoinRequested);
		}

		public GroupState GetMembershipStatus()
		{
			// WaitingToJoin counts as not in a group, even after Steam has confirmed entry and
			// while host approval is still pending.
			if (m_currentState != GroupNetworkState.Joined && m_currentState != GroupNetworkState.Created)
			{
				return GroupState.NotInGroup;
			}
			CSteamID me = SteamUser.GetSteamID();

			// Uses the cached owner, which stays Nil while the Steam owner is unapproved. In that
			// case every member, including the Steam owner, reports Member.
			return m_cachedOwnerID == me ? GroupState.Leader : GroupState.Member ;
		}

		private CSteamID GetSteamLobbyOwner()
		{
			return SteamMatchmaking.GetLobbyOwner(m_lobbyID);
		}

		public bool IsGroupLeader(Player.PlatformID platformId)
		{
			// Compares against the cached owner, so this is false for every ID while that owner is
			// Nil.
			return m_cachedOwnerID.m_SteamID == platformId.ToULong();
		}

		public GroupMember GetGroupLeader()
		{
			// Returns null when the cached owner is Nil or is not currently in m_lobbyMembers.
			string ownerPlatformID = m_cachedOwnerID.ToString();
			int memberCount = m_lobbyMembers.Count;
			for (int i = 0; i < memberCount; i++)
			{
				if (m_lobbyMembers[i].PlatformId == ownerPlatformID)
				{
					return m_lobbyMembers[i];
				}
			}
			return null;
		}

		public GroupMember GetGroupMember(string platformIdString)
		{
			int memberCount = m_lobbyMembers.Count;
			for (int i = 0; i < memberCount; i++)
			{
				if (m_lobbyMembers[i].PlatformId == platformIdString)
				{
					return m_lobbyMembers[i];
				}
			}
			return null;
		}

		public NetworkConnection GetConnection(ulong platformID)
		{
			return m_connectionPool.GetConnection(new CSteamID(platformID));
		}

		public NetworkConnection GetConnection(string platformID)
		{
			// Accepts a bare decimal Steam ID, or one with a ':' suffix, in which case the text
			// before the first colon is used; e.g. "123:abc" looks up 123. Null, empty,
			// non-numeric or overflowing input throws inside the try, and the method returns null.
			try
			{
				ulong steamID = 0;
				if (platformID.Contains(":"))
				{
					string[] split = platformID.Split(':');
					steamID = System.Convert.ToUInt64(split[0]);
				}
				else
				{
					steamID = System.Convert.ToUInt64(platformID);
				}

				return GetConnection(steamID);
			}
			catch
			{
			}

			return null;
		}

		public List<GroupMember> GetGroupMembers()
		{
			// Returns the live list, not a copy. Each refresh clears and rebuilds it, so callers
			// that hold it will see it change.
			return m_lobbyMembers;
		}

		// Perform a callback on every connection Avoids lists of networkConnections being leaked
		public void ForAllConnections(ConnectionCallback callback)
		{
			// The pool invokes the shared forwarding delegate, which reads m_currentCallback. The
			// field must therefore be set before the iteration and cleared after it.
			m_currentCallback = callback;
			m_connectionPool.ForAllConnections(m_processConnectionCallback);
			m_currentCallback = null;
		}

		private void ProcessConnectionCallback(NetworkConnection connection)
		{
			m_currentCallback(connection);
		}

		public void OpenInvitePrompt()
		{
			if (SteamAPI.IsSteamRunning() == false)
			{
				return;
			}

			SteamFriends.ActivateGameOverlayInviteDialog(m_lobbyID);
		}

		public void KickPersona(Player.PlatformID platformId)
		{
			ulong steamId = System.Convert.ToUInt64(platformId.Value);

			if (SteamAPI.IsSteamRunning() == false)
			{
				return;
			}

			PersonaManager persona = PersonaManager.Instance();

			// When this instance is the frontend lobby, the kick goes through that lobby's
			// KickPlayer for a listed member. Otherwise the member's P2P connection is
			// force-disconnected and the list is rebuilt. On the host, a member whose connection
			// reports disconnected is left out of the approved list; non-hosts return early from
			// that refresh.
			if (GetLobbyID() == persona.FrontendLobby.LobbyID)
			{
				GroupMember person = GetGroupMember(platformId.ToString()) ;
				if (person != null)
				{
					persona.FrontendLobby.KickPlayer(platformId, person);
				}
			}
			else
			{
				SteamNetworkConnection connection = m_connectionPool.GetConnection(new CSteamID(steamId));
				if (connection != null)
				{
					connection.ForceDisconnect();
				}

				RefreshLobbyMembers(LobbyRefreshReason.AuthoritativeUpdate);
			}
		}

		public void ViewProfile(Player.PlatformID platformId)
		{
			if (SteamAPI.IsSteamRunning() == false)
			{
				return;
			}

			ulong steamId = System.Convert.ToUInt64(platformId.Value);
			SteamFriends.ActivateGameOverlayToUser("steamid", new CSteamID(steamId));
		}

		public void MakeLeader(Player.PlatformID platformId)
		{
			if (SteamAPI.IsSteamRunning() == false)
			{
				return;
			}
			CSteamID me = SteamUser.GetSteamID();
			CSteamID oldLeader = SteamMatchmaking.GetLobbyOwner(m_lobbyID);

			// Only the current Steam owner can hand over ownership; anyone else returns silently.
			// The new owner becomes the cached leader only after a refresh finds it in the
			// approved list.
			if (oldLeader != me)
			{
				return;
			}

			CSteamID newLeader = new CSteamID(platformId.ToULong());
			SteamMatchmaking.SetLobbyOwner(m_lobbyID, newLeader);
		}

		////////////////////////////////////////////////////////////////////////////////////////
		// Private members
		private bool CheckMemberIsValid(CSteamID checkSteamID)
		{
			// Returns true only when the ID is currently in the Steam lobby and also in the host's
			// approved list. A Nil ID, or a lobby with no approved list yet, gives false.
			ulong[] leaderApprovedMembers = GetLeaderApprovedMembers();
			int numMembers = SteamMatchmaking.GetNumLobbyMembers(m_lobbyID);
			for (int i = 0; i < numMembers; i++)
			{
				CSteamID id = SteamMatchmaking.GetLobbyMemberByIndex(m_lobbyID, i);
				if (checkSteamID == id)
				{
					bool approved = IsMemberApproved(leaderApprovedMembers, id.m_SteamID);
					if (approved)
					{
						return true;
					}
				}
			}
			return false;
		}

		// Steam Callback
		private void ReceiveLobbyIDFromCallback(EResult result, CSteamID lobbyID)
		{
			if(result == EResult.k_EResultOK)
			{
				m_lobbyID = lobbyID;
			}
			else
			{
				SetGroupCreationError(result.ToString());		
			}
		}
	
		/// <summary>
		/// Which refreshes rebuild the list depends on the reason and the role. The host ignores
		/// DataUpdate, which is the echo of its own SetLobbyData, and non-hosts ignore
		/// AuthoritativeUpdate. While the cached owner is Nil the method returns before clearing,
		/// so the previous list stays and subscribers are not notified.
		/// </summary>
		public void RefreshLobbyMembers(LobbyRefreshReason reason)
		{
			// Always refresh the leader
			RefreshLeader();
			
			CSteamID me = SteamUser.GetSteamID();
			if(m_cachedOwnerID.IsValid() == false)
			{
				return;
			}
			bool isHost = (m_cachedOwnerID == me);

			// Authoritative update, host only
			if((reason == LobbyRefreshReason.AuthoritativeUpdate) && (isHost == false))
			{
				return;
			}

			// This is an update from own data changes, ignore
			if((reason == LobbyRefreshReason.DataUpdate) && (isHost == true))
			{
				return;
			}

			m_lobbyMembers.Clear();

			// Host - an authoritative update, we get who is in the lobby, accept them all, make a string of the list and set it on the lobby for members to check
			if(isHost)
			{
				LeaderRefreshMembers();
			}
			// Slaves - look for the HostConfirmedMembers lobby data, each user we will allow a connection to and add the ones we have connections for to the member list
			else
			{
				MemberRefreshMembers();
			}

			if (OnGroupMembersChanged != null) OnGroupMembersChanged();
		}

		private void RefreshLeader()
		{
			// The owner is re-evaluated only when Steam's owner differs from the cached one. The
			// first owner is set directly by HandleLobbyEntered; every later ownership change must
			// pass approval, and until it does CheckMemberIsValid runs again on each refresh.
			CSteamID actualLeader = GetSteamLobbyOwner();
			if (actualLeader != m_cachedOwnerID)
			{
				if (!CheckMemberIsValid(actualLeader))
				{
					// Proper steam lobby owner is not yet an approved user, set the local owner to invalid until we get approval
					m_cachedOwnerID = CSteamID.Nil;
				}
				else
				{
					m_cachedOwnerID = actualLeader;
				}
			}
		}

		private void LeaderRefreshMembers()
		{
			m_stringBuilder.Length = 0;
			int numMembers = SteamMatchmaking.GetNumLobbyMembers(m_lobbyID);
			for (int i = 0; i < numMembers; i++)
			{
				CSteamID id = SteamMatchmaking.GetLobbyMemberByIndex(m_lobbyID, i);
				// A lobby member with no connection gets one created and counts as allowed; a
				// member with an existing connection is allowed only while it is not disconnected.
				// Example: lobby order H (host), A (no connection yet), B (disconnected). This
				// gives "H:A:" when the host is available for session, and just "H:" when it is
				// not, since the owner is always listed.
				SteamNetworkConnection connection = m_connectionPool.GetConnection(id);
				bool allowed = false;
				// Create the connection if it doesn't exist
				if (connection == null)
				{
					m_connectionPool.CreateConnection(id);
					allowed = true;
				}
				else if(connection.IsDisconnected == false)
				{
					allowed = true;
				}
				if(allowed)
				{
					if(m_hostAvailableForSession || (id == m_cachedOwnerID))
					{
						m_lobbyMembers.Add(new SteamGroupMember(id, SteamFriends.GetFriendPersonaName(id), i, this));

						m_stringBuilder.Append(id);
						m_stringBuilder.Append(":");
					}
				}
			}
			// Update the host confirmed members if it has changed
			string countpporedHostMembers = m_stringBuilder.ToString();
			string lobbyApprovedHostMembers = SteamMatchmaking.GetLobbyData(m_lobbyID, LobbyDataKey_HostApprovedMembers);

			// Lobby data is written only when the text differs, so an unchanged list does not
			// rewrite it.
			if (lobbyApprovedHostMembers != countpporedHostMembers)
			{
				SteamMatchmaking.SetLobbyData(m_lobbyID, LobbyDataKey_HostApprovedMembers, countpporedHostMembers);
			}
		}

		private void MemberRefreshMembers()
		{
			// A lobby member is listed only if the host's approved list contains it. Connections
			// are created here for approved members but never removed; removal happens in
			// HandleLobbyChatUpdate.
			ulong[] leaderApprovedMembers = GetLeaderApprovedMembers();
			int numMembers = SteamMatchmaking.GetNumLobbyMembers(m_lobbyID);
			for (int i = 0; i < numMembers; i++)
			{
				CSteamID id = SteamMatchmaking.GetLobbyMemberByIndex(m_lobbyID, i);
				bool approved = IsMemberApproved(leaderApprovedMembers, id.m_SteamID);
				if(approved)
				{
					m_lobbyMembers.Add(new SteamGroupMember(id, SteamFriends.GetFriendPersonaName(id), i, this));
					SteamNetworkConnection connection = m_connectionPool.GetConnection(id);
					if (connection == null)
					{
						m_connectionPool.CreateConnection(id);
					}
				}
			}
		}
		
		private void SetGroupCreationError(string errorString)
		{
			m_errorString = errorString;
			SetState(GroupNetworkState.Error);
		}


		private ulong[] GetLeaderApprovedMembers()
		{
			string hostSetMembers = SteamMatchmaking.GetLobbyData(m_lobbyID, LobbyDataKey_HostApprovedMembers);
			// The trailing ':' leaves an empty last element, so only Length - 1 entries are
			// converted; e.g. "11:22:" splits into "11", "22" and "", giving [11, 22]. Empty data
			// returns null rather than an empty array.
			if(hostSetMembers.Length > 0)
			{
				string[] memberData = hostSetMembers.Split(':');
				int numMembers = memberData.Length - 1;
				ulong[] memberIds = new ulong[numMembers];
				for(int i = 0; i < numMembers; i++ )
				{
					memberIds[i] = System.Convert.ToUInt64(memberData[i]);
				}
				return memberIds;
			}
			return null;
		}

		private bool IsMemberApproved(ulong[] approvedMembers, ulong memberID)
		{
			// A null array means the approved list is read again. If there is still none, nobody
			// is approved.
			if(approvedMembers == null)
			{
				approvedMembers = GetLeaderApprovedMembers();
			}

			if(approvedMembers == null)
			{
				return false;
			}

			int numApprovedMembers = approvedMembers.Length;
			for( int i = 0 ; i < numApprovedMembers ; i++ )
			{
				if(approvedMembers[i] == memberID)
				{
					return true;
				}
			}
			return false;
		}

		public void SetState(GroupNetworkState state)
		{
			// The change is deferred: Update applies it and sees it as a state change, so entry
			// actions and completion callbacks run.
			m_newState = state;
		}

		private void ForceState(GroupNetworkState state)
		{
			// Takes effect immediately and leaves nothing pending, so Update never sees this as a
			// change and fires no completion callback for it.
			m_currentState = state;
			m_newState = state;
		}
		public void CallExternalCompletionCallback()
		{
			// Call the match make instance complete
			if(m_externalCompletionCallback != null)
			{
				m_externalCompletionCallback(m_errorString, this);
			}
			// The error string and the callback are cleared even when no callback was registered,
			// so a stale error cannot reach a later request.
			m_errorString = null;
			m_externalCompletionCallback = null;
		}

		public bool HandleLobbyCreated(LobbyCreated_t lobbyDetails)
		{
			// Returning false tells the caller the event was not handled here, because no creation
			// is pending.
			if (m_currentState != GroupNetworkState.WaitingToCreate)
			{
				return false;
			}
			
			// A zero lobby ID with one of the listed results moves to Error. Any other result,
			// including OK, leaves the state at WaitingToCreate.
			if (lobbyDetails.m_ulSteamIDLobby == 0)
			{
				switch (lobbyDetails.m_eResult)
				{
				case EResult.k_EResultOK:
					break;
				case EResult.k_EResultFail:
					SetGroupCreationError("k_EResultFail");
					break;
				case EResult.k_EResultNoConnection:
					SetGroupCreationError("k_EResultNoConnection");
					break;
				case EResult.k_EResultTimeout:
					SetGroupCreationError("k_EResultTimeout");
					break;
				case EResult.k_EResultLimitExceeded:
					SetGroupCreationError("k_EResultLimitExceeded");
					break;
				case EResult.k_EResultAccessDenied:
					SetGroupCreationError("k_EResultAccessDenied");
					break;
				}
			}
			else
			{
				ReceiveLobbyIDFromCallback(lobbyDetails.m_eResult, new CSteamID(lobbyDetails.m_ulSteamIDLobby));
				SetState(GroupNetworkState.Created);
			}
			return true;
		}

		// Callback
		public bool HandleLobbyEntered(LobbyEnter_t lobbyDetails)
		{
			// A zero lobby ID is reported as an error and consumed. An event for a different lobby
			// returns false, leaving it unhandled here. Any error response, or our own absence
			// from the lobby, returns before the ID and owner are recorded.
			if (lobbyDetails.m_ulSteamIDLobby == 0)
			{
				SetGroupCreationError("entered an invalid lobby id");
				return true;
			}

			if (lobbyDetails.m_ulSteamIDLobby != m_lobbyID.m_SteamID)
			{
				return false;
			}

			bool errorState = false;
			switch (lobbyDetails.m_EChatRoomEnterResponse)
			{
			case (uint) EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess :
				break;
			case (uint) EChatRoomEnterResponse.k_EChatRoomEnterResponseDoesntExist :
				SetGroupCreationError("ChatRoomEnterResponseDoesntExist");
				errorState = true;
				break;
			case (uint) EChatRoomEnterResponse.k_EChatRoomEnterResponseNotAllowed :
				SetGroupCreationError("ChatRoomEnterResponseNotAllowed");
				errorState = true;
				break;
			case (uint) EChatRoomEnterResponse.k_EChatRoomEnterResponseFull  :
				SetGroupCreationError("ChatRoomEnterResponseFull");
				errorState = true;
				break;
			case (uint) EChatRoomEnterResponse.k_EChatRoomEnterResponseError :
				SetGroupCreationError("ChatRoomEnterResponseError");
				errorState = true;
				break;
			case (uint) EChatRoomEnterResponse.k_EChatRoomEnterResponseBanned  :
				SetGroupCreationError("ChatRoomEnterResponseBanned");
				errorState = true;
				break;
			case (uint) EChatRoomEnterResponse.k_EChatRoomEnterResponseLimited  :
				SetGroupCreationError("ChatRoomEnterResponseLimited");
				errorState = true;
				break;
			case (uint) EChatRoomEnterResponse.k_EChatRoomEnterResponseClanDisabled :
				SetGroupCreationError("ChatRoomEnterResponseClanDisabled");
				errorState = true;
				break;
			case (uint) EChatRoomEnterResponse.k_EChatRoomEnterResponseCommunityBan :
				SetGroupCreationError("ChatRoomEnterResponseCommunityBan");
				errorState = true;
				break;
			case (uint) EChatRoomEnterResponse.k_EChatRoomEnterResponseMemberBlockedYou  :
				SetGroupCreationError("ChatRoomEnterResponseMemberBlockedYou");
				errorState = true;
				break;
			case (uint) EChatRoomEnterResponse.k_EChatRoomEnterResponseYouBlockedMember :
				SetGroupCreationError("ChatRoomEnterResponseYouBlockedMember");
				errorState = true;
				break;
			}

			// Make sure we are actually in the lobby now
			bool selfInLobby = Groups_Steam.CheckIsSelfInLobby(lobbyDetails.m_ulSteamIDLobby);
			if(selfInLobby == false)
			{
				SetGroupCreationError("EnteredLobbyButSelfNotFound");
				errorState = true;
			}

			if(errorState)
			{
				return true;
			}

			ReceiveLobbyIDFromCallback(EResult.k_EResultOK, new CSteamID(lobbyDetails.m_ulSteamIDLobby));
			
			// The owner is taken straight from Steam without an approval check, which makes the
			// creator leader at once. As owner it then runs the authoritative refresh that
			// publishes the first approved list.
			m_cachedOwnerID = SteamMatchmaking.GetLobbyOwner(m_lobbyID);
			
			CSteamID me = SteamUser.GetSteamID();
			if(m_cachedOwnerID == me)
			{
				RefreshLobbyMembers(LobbyRefreshReason.AuthoritativeUpdate);
			}

			switch (m_currentState)
			{
			case GroupNetworkState.WaitingToCreate : //  The game creates a lobby
			case GroupNetworkState.Created :
				SetState(GroupNetworkState.Created);
				break;
			case GroupNetworkState.WaitingToJoin :					// Someone else in lobby creates
				// The approval timer starts here. Update then moves to Joined once the host's list
				// includes us, or to Error after LobbyApprovalTimeOut.
				m_lobbyEnteredTimeStamp = Engine.GameTime.LocalTime;
				break;
			default :
				SetGroupCreationError("Invalid state for entering lobby");
				break;
			}

			return true;
		}

		// Callback
		public bool HandleDataRead(byte[] dataBuffer, uint numBytes, CSteamID senderId, int channelId)
		{
			// Routing matches the sender's ID text against listed members and uses that member's
			// own connection. Data from senders not in the list, such as unapproved users, returns
			// false.
			int memberCount = m_lobbyMembers.Count;
			string senderIdString = senderId.ToString();
			for (int i = 0; i < memberCount; i++)
			{
				if (m_lobbyMembers[i].PlatformId == senderIdString)
				{
					SteamGroupMember member = m_lobbyMembers[i] as SteamGroupMember;
					if(member != null)
					{
						SteamNetworkConnection networkConnection = member.NetworkConnection() as SteamNetworkConnection;
						if(networkConnection == null)
						{
							return false;
						}
						networkConnection.TransportRecieve(dataBuffer, (int)numBytes, channelId);
						return true;
					}
				}
			}
			return false;
		}

		public bool HandleLobbyChatUpdate(LobbyChatUpdate_t chatDetails)
		{
			if (chatDetails.m_ulSteamIDLobby == m_lobbyID.m_SteamID)
			{
				// Any enter, leave, disconnect, kick or ban flag drops the user's pool connection.
				// On the host, the refresh below then recreates a fresh connection for anyone
				// still in the lobby. Non-hosts return early from that refresh, and their list
				// updates when the host rewrites lobby data.
				if ((chatDetails.m_rgfChatMemberStateChange & (uint)EChatMemberStateChange.k_EChatMemberStateChangeEntered) > 0 ||
				    (chatDetails.m_rgfChatMemberStateChange & (uint)EChatMemberStateChange.k_EChatMemberStateChangeLeft) > 0 ||
				    (chatDetails.m_rgfChatMemberStateChange & (uint)EChatMemberStateChange.k_EChatMemberStateChangeDisconnected) > 0 ||
				    (chatDetails.m_rgfChatMemberStateChange & (uint)EChatMemberStateChange.k_EChatMemberStateChangeKicked) > 0 ||
				    (chatDetails.m_rgfChatMemberStateChange & (uint)EChatMemberStateChange.k_EChatMemberStateChangeBanned) > 0 )
				{
					CSteamID changedUser = new CSteamID(chatDetails.m_ulSteamIDUserChanged);
					m_connectionPool.RemoveConnection(changedUser);
				}

				RefreshLobbyMembers(LobbyRefreshReason.AuthoritativeUpdate);
				return true;
			}
			return false;
		}

		public bool HandleLobbyDataUpdate(LobbyDataUpdate_t dataUpdate)
		{
			// Only lobby-wide data changes qualify, where the member ID equals the lobby ID;
			// per-member data is ignored. These are passed as DataUpdate so the host skips its own
			// writes.
			if (dataUpdate.m_ulSteamIDLobby == dataUpdate.m_ulSteamIDMember &&
				dataUpdate.m_ulSteamIDLobby == m_lobbyID.m_SteamID)
			{
				RefreshLobbyMembers(LobbyRefreshReason.DataUpdate);
				return true;
			}
			return false;
		}

		public bool HandleKicked(LobbyKicked_t kickDetails)
		{
			if (kickDetails.m_ulSteamIDLobby == m_lobbyID.m_SteamID)
			{
				RefreshLobbyMembers(LobbyRefreshReason.AuthoritativeUpdate);
				return true;
			}
			return false;
		}

		public bool HandleSessionRequest(P2PSessionRequest_t requestDetails)
		{
			// A P2P session from a user in this lobby is accepted unless that user's existing
			// connection is marked disconnected.
			if (SteamFriends.IsUserInSource(requestDetails.m_steamIDRemote, m_lobbyID))
			{
				SteamNetworkConnection existingConnection = m_connectionPool.GetConnection(requestDetails.m_steamIDRemote);
				if(existingConnection != null && existingConnection.IsDisconnected)
				{
					return false;
				}

				return true;
			}
			return false;
		}

		public void DebugLogGroup()
		{

		}

		public override string ToString()
		{
			return "Connections (" + GetNumConnections() + "), State (" + m_currentState.ToString() + ")";
		}

		public string ToLog()
		{
			return ToString();
		}

		public void SetHostAvailableForSession(bool available)
		{
			// This changes only which members the host lists, and takes effect at the next host
			// refresh.
			m_hostAvailableForSession = available;
		}

		public bool IsHostAvailableForSession()
		{
			return m_hostAvailableForSession;
		}
	}
}
