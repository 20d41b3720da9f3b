using System.Collections.Generic;
using Engine.DataAccessSystem;
using Multiplayer;
using Multiplayer.KeepAlive;
using UnityEngine.Networking;
namespace Player
{
  /// <summary>
  /// Game-session lobby. It keeps two member lists: m_lobbyMembers while the session is live, and
  /// m_clonedPersonae during the outro. m_gameInOutroFlow picks which list MemberCount,
  /// GetMemberByArrayIndex and the auto-select lookups read, so both lists must stay in step with
  /// that flag.
  /// </summary>
  public class GameLobbyGroup : LobbyGroup
  {
    public static readonly int MaxGameLobbyGroupSize = 12;   

    /// <summary>
    /// This counter is static, so it is shared by every GameLobbyGroup and by both AddNPC and
    /// MutatePersonaToNPC. The shown code never resets it, so ids stay unique for the life of the
    /// process. It is a uint and wraps after its maximum.
    /// </summary>
    private static uint m_IdGeneratorForNPC;

    private List<Persona> m_membersToRemove = new List<Persona>(MaxGameLobbyGroupSize);

    //This flag is toggled(set) when game enters the Outro Flow  (i.e to support "Return to Nexus" feature)
    //Any local person when marked as FE Persona does not have a remote mapping(to networking proxy)...but game
    //flow still expects a mapping to proxies.   This flag  is set so that all the mapping can be cached for   
    //the outro flow while other personas are cleaned up for the Nexus flow.. whcih is Multiplayer FrontEnd flow.
    private bool m_gameInOutroFlow = false;

    private List<Persona> m_clonedPersonae = new List<Persona>(MaxGameLobbyGroupSize);


    public int MemberCount
    {
      get
      {
        if (m_gameInOutroFlow == true)
        {
          // During the outro the clone list is counted, so roster serialization matches
          // GetMemberByArrayIndex.
          return (m_clonedPersonae != null) ? m_clonedPersonae.Count : 0;
        }
        else
        {
          return (m_lobbyMembers != null) ? m_lobbyMembers.Count : 0;
        }
      }
    }

    public bool InOutro
    {
      get { return m_gameInOutroFlow; }
    }


#region Unicast Network Connection

    public GameLobbyGroup(IMultiplayerGroupInfo multiplayerGroupInfo) : base(
          LobbyGroup.ELobbyType.GameLobby, multiplayerGroupInfo)
    {
    }

    public override string ToString()
    {
      if (m_platformGroupImplementation != null)
      {
        return m_platformGroupImplementation.ToString();
      }
      else
      {
        return "ConnectionCount (" + GetNumConnections() + ")";
      }
    }

    public int GetNumConnections()
    {
      if (m_platformGroupImplementation != null)
      {
        return m_platformGroupImplementation.GetNumConnections();
      }
      else
      {
        return 0;
      }
    }

    public void EstablishConnections(bool iAmTheHost)
    {
      m_platformGroupImplementation.EstablishConnections(iAmTheHost);

      // The host signals every other member, while a client signals only the leader.
      if (iAmTheHost)
      {
        SendControlSignalToAllButLeader(LobbyGroup.m_establishSignal);
      }
      else
      {
        SendControlSignalToLeader(LobbyGroup.m_establishSignal);
      }
    }

#endregion

#region Lobby Group Overrides and Handlers

    public override void ActivateLobby(IMultiplayerGroupEvents.OnCompletionDelegate onConnectDelegate, ulong lobbyId = 0, bool offline = false)
    {
      if (lobbyId != 0)
      {
        // steam sessions don't have explicit group IDs, so do a warn
        Engine.DebugLog.LogWarningChannel("Multiplayer", "[Network][LOBBY CONNECTION] The group ID: " + lobbyId + " has been passed to the GameLobbyGroup - this is expected behaviour for a persistent lobby group, but NOT for a session lobby group!");
      }

      // if lobby isn't active, is current *active* otherwise
      if (IsActive && (m_platformGroupImplementation != null))
      {
        return;
      }

      bool networkActive = NetworkManager.singleton.isNetworkActive;
      Engine.DebugLog.LogChannelF("Network", "[Network][LOBBY CONNECTION] GameLobbyGroup.StartLobby isHost: {0} isNetworkActive: {1}", Multiplayer.MMNetworkManager.IsHost, networkActive);

      // set the OnLobbyChanged handler
      m_platformGroupImplementation.OnGroupMembersChanged += this.OnGroupMembersChanged;

      // activate the underlying implementation
      base.ActivateLobby(onConnectDelegate, lobbyId, offline);
    }

    public override void ShutdownLobby(IMultiplayerGroupEvents.OnCompletionDelegate onCompleteDelegate)
    {
      m_platformGroupImplementation.OnGroupMembersChanged -= this.OnGroupMembersChanged;
      base.ShutdownLobby(onCompleteDelegate);
    }

    private void OnGroupMembersChanged()
    {
    }

    public void OnLevelStop()
    {
      if(m_gameInOutroFlow)
      {
        PersonaManager personaManager = PersonaManager.Instance();
        int numMembers = m_clonedPersonae.Count;

        for (int lobbyIndex = 0; lobbyIndex < numMembers; lobbyIndex++)
        {

          // Each clone is looked up again by platform id, so the persona that gets removed is the
          // live one held by PersonaManager, not the copy.
          Persona persona = personaManager.GetPersonaFromPlatformId(m_clonedPersonae[lobbyIndex].PlatformID.Value); 
          if( persona != null)
          {
            //Remove NPC personas
            if(persona.IsLocalLead == false)
            {
              bool isRequiredByFrontendLobby = false;

              // If it's in the latest active and set up FrontEnd lobby, it's required, don't remove it, regardless of where it comes from.
              if (personaManager.FrontendLobby.IsActive && (personaManager.FrontendLobby.GetLobbyMemberInFE(persona.PlatformID) != null))
              {
                isRequiredByFrontendLobby = true;
              }

              // If it's in a game session, it's required, don't remove it, regardless of where it comes from.
              if (isRequiredByFrontendLobby == false)
              {
                // This checks the live member list explicitly. During the outro, auto-select would
                // return the clone and keep every persona.
                if (GetLobbyMemberInGameSession(persona.PlatformID, GameSessionMemberList.CurrentMembers) != null)
                {
                  isRequiredByFrontendLobby = true;
                }
              }                   

              //If it's not required by multiplayer FE Lobby or Active GameLobby, remove it...if its local NPC persona.
              if(isRequiredByFrontendLobby == false)
              {
                personaManager.RemovePersona(persona);
              }
            }
          }
        }

        // Clearing the clones and then resetting the flag sends MemberCount back to the live list.
        m_clonedPersonae.Clear();

        m_gameInOutroFlow = false;
      }
    }

    public void OnLevelFlowStateChanged(Gameplay.ELevelFlowState previousState, Gameplay.ELevelFlowState newState)
    {
      if (newState == Gameplay.ELevelFlowState.Outro)
      {
        // this can be run coincidentally prior to OnLevelStop - because level loading may have not yet succeeded for the 'MP-FE'
        PrepareGameLobbyForResultsFlow();
      }
      else
      {
        // Any state other than Outro drops the flag without clearing m_clonedPersonae. The next
        // PrepareGameLobbyForResultsFlow clears that list before refilling it.
        m_gameInOutroFlow = false;
      }
    }

    private void PrepareGameLobbyForResultsFlow()
    {

      // Returning here makes repeat calls harmless. The level flow and the console command can
      // both reach this method, and the level flow can reach it before OnLevelStop.
      if (m_gameInOutroFlow)
      {
        //Already done
        return;
      }

      if(OfflineMode)
    {
      return;
    }

      //special case  - we need to detect exit from the tutorial before battle. (i.e from stage bucket chain) =>
      //If yes, then return.
      if (LevelLoadingContext.Instance().LobbyType == Gameplay.ELobbyType.Tutorial)
      {
        // Leaving the tutorial at battle setup keeps the live lobby untouched, and the flag stays
        // false.
        if (Tutorials.TutorialModule.Instance().GetCurrentTutorialStageId() ==
          Tutorials.TutorialModule.ETutorialStage.BattleSetup)
        {
          return;  
        }
      }

      // Members are copied before the session is shut down below, so results screens can still map
      // platform ids after the live personas lose their network identity.
      m_clonedPersonae.Clear();

      for (int lobbyIndex = 0, lobbyCount = m_lobbyMembers.Count; lobbyIndex < lobbyCount; ++lobbyIndex)
      {
          Persona persona = m_lobbyMembers[lobbyIndex];
              m_clonedPersonae.Add(new Persona(persona));

        // Only local members publish GameInOutroFlow. The host reads this flag on each remote
        // member in UpdateGameNetworkDisconnects to decide when every client has reached the
        // outro.
        if(persona.IsLocal == true)
        {
          var syncPoint = persona.GetDAO<DAOSyncPoint>();
          syncPoint.GameInOutroFlow = true;
          syncPoint.MarkAsDesync(DataAccessPropertyFlags.All);
          persona.TriggerSignalSync(DataAccessPropertyFlags.NetworkSignal_SyncPoints, false);
        }
      }

      //A) First shut down original network connections

      GameDesign.GDObjectRegistry.OnDisconnectedFromRemote();
      GameDesign.GDObjectRegistry.OnNetworkSessionEnded();

      // Error checks are turned off so the disconnects caused by the teardown above do not raise
      // an auto-quit. UpdateGameNetworkDisconnects skips its disconnect handling until checks are
      // turned on again.
      EnableErrorChecks(false);

      // The flag is set last, after the clones are complete and the network is torn down. Until
      // then, MemberCount and the lookups still read the live list.
      m_gameInOutroFlow = true;
    }

    public override void OpenLobby()
    {
      base.OpenLobby();
    }

    public override void CloseLobby()
    {
      base.CloseLobby();
    }

    /// <summary>
    /// Per-frame method for detecting dynamic changes to the lobby-connection
    /// </summary>
    public override void Update()
    {
      //check the persona-lobby connections after the state machine is updated in base implementation
      base.Update();

      if (IsActive == false)
      {
        return;
      }

      {
        // Normal path - Game connection will be dropped whilst outside special scenes
        if ((LevelLoadingContext.Instance().LobbyType != Gameplay.ELobbyType.Tutorial) &&
          (LevelLoadingContext.Instance().LobbyType != Gameplay.ELobbyType.Local))
        {
          UpdateGameNetworkDisconnects();
        }
      }     
    }

    private void UpdateGameNetworkDisconnects()
    {
      //do special raw level network service checks

      if (NetworkManager.singleton.isNetworkActive == false)
      {
        return;
      }

      PersonaManager personaManager = PersonaManager.Instance();

      bool isHost = NetworkServer.active && MMNetworkManager.IsHost;

      //the host waits for all clients NPCs to report they reach outro 
      // and then the one who reaches first handles client disconnect
      if (isHost && (m_gameInOutroFlow == true))
      {
        //wait till all the clients reached outro
        bool hasReachedOutro = true;
        for (int m = 0; m < m_lobbyMembers.Count; m++)
        {
          {
            if ((m_lobbyMembers[m].IsLocal == false) && (m_lobbyMembers[m].GetDAO<DAOSyncPoint>().GameInOutroFlow == false))
            {
              hasReachedOutro = false;
              break;
            }
          }
        }

        if (hasReachedOutro == true)
        {
          //Disconnect
          MMNetworkManager.StopMMNetworkGameSession(false);
        }
      }

      //Handle disconnects
      Engine.GameStateManager gameStateManager = Engine.GameStateManager.Instance();
      if (m_errorChecksEnabled)
      {
        if (isHost == true)
        {
          // This buffer is reused every frame. Removals are collected first so the loop over
          // m_lobbyMembers is not changed while it runs.
          m_membersToRemove.Clear();    
       
          // go through each lobby member, and check for disconnections
          for (int lobbyIndex = 0; lobbyIndex < m_lobbyMembers.Count; lobbyIndex++)
          {
            // A member counts as lost only when it has lost its connection and also no longer has
            // a valid network instance id. The local lead is never removed here.
            bool isLostConnection = m_lobbyMembers[lobbyIndex].LostConnection &&
                 (m_lobbyMembers[lobbyIndex].NetworkInstanceId == UnityEngine.Networking.NetworkInstanceId.Invalid)
                                     && (m_lobbyMembers[lobbyIndex].IsLocalLead == false);

            if (isLostConnection)
            {
              m_membersToRemove.Add(m_lobbyMembers[lobbyIndex]);
            }                
          }

          //Remove them if marked.
          bool remoteNPCToBeCreated = true;

          for (int lobbyIndex = 0; lobbyIndex < m_membersToRemove.Count; lobbyIndex++)
          {
            // sync the removal to the frontend lobby (should the frontend be natively in sync.?)

            FrontendLobbyGroup feLobby = PersonaManager.Instance().FrontendLobby;
            if (feLobby != null)
            {
              feLobby.RemoveLobbyMember(m_membersToRemove[lobbyIndex]);
            }

            if (remoteNPCToBeCreated == true)
            {
              //If it is the host...we need to create a remote 'local NPC' and inform all the clients about the change
              MutatePersonaToNPC(m_membersToRemove[lobbyIndex], true);
            }
            else
            {
              //Remove the vehicle and detach from game

              bool netSyncMutation = true;
              MutatePersonaToNPC(m_membersToRemove[lobbyIndex], netSyncMutation);

              //remove from game
              Gameplay.VehicleSystem vehicleSystem = Gameplay.VehicleSystem.Instance();
              Gameplay.EntrantSystem entrantSystem = Gameplay.EntrantSystem.Instance();

              if ((entrantSystem != null) && (vehicleSystem != null))
              {
                GameDesign.GDEntrantObject entrantObject = entrantSystem.GetEntrantForPersona(m_membersToRemove[lobbyIndex]);
                if (entrantObject != null)
                {
                  vehicleSystem.DestroyEntrantVehicle(entrantObject);
                }
              }
              RemoveLobbyMember(m_membersToRemove[lobbyIndex]);
            }
          }
        }
        else if (gameStateManager.InGame || gameStateManager.InLoading)
        {
          //if we have disconnected,  report an error.
          bool lobbyHasDisconnected = false;
          // A client with one or zero members has no remote peers left, yet it is still in game or
          // loading.
          if (m_lobbyMembers.Count <= 1)
          {
            //We don't have any remote connections, but are still in a game.
            lobbyHasDisconnected = true;
          }

          GroupState groupState = GroupState;

          // On a client, holding group leadership also counts as disconnected.
          if(groupState == GroupState.Leader)
          {
            lobbyHasDisconnected = true;
          }
          else
          {
            lobbyHasDisconnected |= (groupState == GroupState.NotInGroup);

            GroupMember leaderMember = GroupLeader;
            lobbyHasDisconnected |= ((leaderMember == null) || (leaderMember.IsDisconnected()));
          }

          //ultimately if we no longer have a network host persona, game is over.
          lobbyHasDisconnected |= (personaManager.NetworkHostPersona == null);

          // TriggerError turns error checks off, so this fires only once until checks are enabled
          // again.
          if (lobbyHasDisconnected)
          {
            //unfortunately we could potentially be disconnected simply because we have entered the frontend.
            //in that case, stopping game back to FE.  Since client would potentially attempt retry on search for session.
            TriggerError(UI.UiServer.AutoQuitReason.eNetworkError);
          }
        }
      }
    }

    public void MutatePersonaToNPC(Persona persona, bool netSyncMutation)
    {
      //1)Special ingame rule:  If the game persona is not being used elsewhere, kick it out lobby from Group...
      if (netSyncMutation == true)
      {
        // The persona is kicked from the platform group before it is converted, only when the
        // change is being synced.
        m_platformGroupImplementation.KickPersona(persona.PlatformID);
      }

      //And if it is remote player ... detach from it cross instance  
      if (persona.IsNPC == false)
      {
        //2)Mutate remote Persona to Local NPC and get new platform  
        var localPlayers = ClientScene.localPlayers;
        int numLocalPlayers = localPlayers.Count;
        // The new controller id is the current count of local players. For example, with two local
        // players the NPC gets id 2.
        short newPlayerControllerId = (short)numLocalPlayers;
        PersonaManager personaManager = PersonaManager.Instance();
        PlatformID leadPersonaPlatformId = personaManager.LocalLeadPersona.PlatformID;

        //When you kick it remotely we produce an NPC of this form [LocalLeadPersona]:[Counter]
        PlatformID newNPCPlatformID = new PlatformID(string.Format("{0}:{1}", leadPersonaPlatformId, m_IdGeneratorForNPC++));
        // The old id is captured before conversion. The creation message carries it so that peers
        // can find their existing persona by m_oldPlatformId in OnNewNetworkProxy and rebind it,
        // instead of creating a new one.
        PlatformID orginalPlatformId = persona.PlatformID;
        persona.ConvertPersonaToLocallyOwnedNPC(newPlayerControllerId, newNPCPlatformID, netSyncMutation);

        if (netSyncMutation == true)
        {
          //3) Create new connections and broadcast the mutation to all remote players
          MMNetworkProxy.CreationParams personaConstructionMessage = MMNetworkProxy.GetCreationMessageToSend(persona, newPlayerControllerId, orginalPlatformId);
          // Adding the player creates the network proxy on the ready connection. The creation
          // message tells the other players about the mutation.
          ClientScene.AddPlayer(ClientScene.readyConnection, newPlayerControllerId, personaConstructionMessage);
        }
      }
      else
      {
        //Remote is implictly mutated and shared. So do nothing.
      }
    }

    public void SendLobby()
    {
      if (NetworkManager.singleton.isNetworkActive)
      {
        bool isHost = NetworkServer.active && MMNetworkManager.IsHost;
        if (isHost)
        {
          LevelLoadingContext loadingContext = LevelLoadingContext.Instance();

          // The loading context data is written into its network blob before
          // NetworkGameLobbyUpdate serializes that blob.
          loadingContext.DataManager.Write(DataAccessPropertyFlags.NetworkAuthored, true);
          NetworkGameLobbyUpdate lobbyUpdate = new NetworkGameLobbyUpdate();

          // Networking object properties are sent via different mechanism to the Persona/DAO based network properties (not sent via this method)
          MMNetworkProxy.SendToAllButHost((short)MessageType.ServerLobbyUpdated, lobbyUpdate);
        }
      }   
    }

    public void SendIndividual()
    {
      //Ensure that other networking state has been published, but not all the roster roll-up messages (as its generally no longer relevant by the time
      //we are in battle.

      int memberCount = m_lobbyMembers.Count;

      // Unlike SendRoster this has no host check. Every member's sync signals are sent while a
      // session is active.
      if(MMNetworkManager.NetworkSessionActive)
      {
        for (int memberIndex = 0; memberIndex < memberCount; memberIndex++)
        {
          Persona persona = m_lobbyMembers[memberIndex];

          persona.TriggerNetworkSync();

          //Core lobby signals needed for matchmaking to the next stage signalled directly - bypassing the need for a full 'SendRoster'
          persona.TriggerSignalSync(DataAccessPropertyFlags.NetworkSignal_SyncPoints, false);
          persona.TriggerSignalSync(DataAccessPropertyFlags.NetworkSignal_DataChecksum, false);
          persona.TriggerSignalSync(DataAccessPropertyFlags.NetworkSignal_VehicleSelection, false);

        }
      }
    }

    public void SendRoster()
    {
      //network client code that sends networking state for all members of the game lobby - to all members of the game lobby
      // Only members of the game lobby should fill and send info to other game lobby members

      if (NetworkManager.singleton.isNetworkActive)
      { 
        bool isHost = NetworkServer.active && MMNetworkManager.IsHost;
        if (isHost)
        {
          //Mark the local sharedroster as in sync.  (prevents re-reading some data back off network)
          DataAccessPropertyFlags sharedFlag = DataAccessPropertyFlags.NetworkShared;
          for (int lobbyIndex = 0, lobbyCount = m_lobbyMembers.Count; lobbyIndex < lobbyCount; lobbyIndex++)
          {
            Persona persona = m_lobbyMembers[lobbyIndex];

            // Out-of-sync data is written into the network blobs first, because the roster
            // message's Serialize reads those blobs.
            bool inSync = persona.DataManager.ComputeSyncStatus(sharedFlag, true);
            if (inSync == false)
            {
              persona.DataManager.Write(sharedFlag, true);
            }
          }

          // The shared roster is sent before the authored one. Each is sent to every peer except
          // the host.
          NetworkSharedGameLobbyRoster sharedRosterMsg = new NetworkSharedGameLobbyRoster();
          MMNetworkProxy.SendToAllButHost((short)MessageType.GameLobbyRoster_NetShared, sharedRosterMsg);

          DataAccessPropertyFlags authoredFlag = DataAccessPropertyFlags.NetworkAuthored;
          for (int lobbyIndex = 0, lobbyCount = m_lobbyMembers.Count; lobbyIndex < lobbyCount; lobbyIndex++)
          {
            Persona persona = m_lobbyMembers[lobbyIndex];

            bool inSync = persona.DataManager.ComputeSyncStatus(authoredFlag, true);
            if (inSync == false)
            {
              persona.DataManager.Write(authoredFlag, true);
            }
          }

          NetworkAuthoredGameLobbyRoster authoredRosterMsg = new NetworkAuthoredGameLobbyRoster();
          MMNetworkProxy.SendToAllButHost((short)MessageType.GameLobbyRoster_NetAuthored, authoredRosterMsg);
        }
      }
    }

    private Persona PrivateGetLobbyMember(NetworkInstanceId netId)
    {
      Persona selectedPersona = null;
      for (int lobbyIndex = 0, lobbyMemberCount = m_lobbyMembers.Count; lobbyIndex < lobbyMemberCount; ++lobbyIndex)
      {
        if (m_lobbyMembers[lobbyIndex].NetworkInstanceId == netId)
        {
          selectedPersona = m_lobbyMembers[lobbyIndex];
          break;
        }
      }

      return selectedPersona;
    }

    private Persona PrivateGetLobbyMember(uint personaId, bool getClonedPersona = false)
    {
      Persona selectedPersona = null;

      List<Persona> refLobbyPersonae = getClonedPersona ? m_clonedPersonae : m_lobbyMembers;

      for (int lobbyIndex = 0, lobbyMemberCount = refLobbyPersonae.Count; lobbyIndex < lobbyMemberCount; ++lobbyIndex)
      {
        if (refLobbyPersonae[lobbyIndex].PersonaID == personaId)
        {
          selectedPersona = refLobbyPersonae[lobbyIndex];
          break;
        }
      }

      return selectedPersona;
    }

    /// <summary>
    /// This call returns the lobby member from network persona participants dependent on whether game is in outro or not.
    /// 
    /// There are two stages in this game lobby life-time.
    /// 1) First Stage    - Game is active mapping to game lobby member networkl instance ids in current session.
    /// 2) Second Stage   - During game outro for results management!!!  
    ///                     Game cleans up all network and session connectivity but retains
    ///                     Remote network ids mapped to 
    ///                     game lobby members (running tutorial or campaign).
    ///                     Game network connections are cleanly shutdown here with the MM Session(NetworkManager).
    ///                                                          
    /// For NPC personas  
    /// at outro  
    /// stage 2 they will no longer 
    /// have a network identity
    ///
    ///
    /// </summary>
    /// <returns></returns>
    public Persona GetLobbyMemberInGameSession(uint personaId)
    {
      Persona selectedPersona = PrivateGetLobbyMember(personaId, m_gameInOutroFlow);

      return selectedPersona;
    }

    //Explicit selection on what session phase of the game to choose people from.
    public enum GameSessionMemberList
    {
      //In game session depending on current and outro mode
      AutoSelectList,
      //Force game lobby...
      CurrentMembers,

      //Force cloned member list
      ClonedMembers,
    }

    /// <summary>
    /// This call returns the lobby member from network persona participants dependent on whether game is in outro or not.
    /// 
    /// There are two stages in this game lobby life-time.
    /// 1) First Stage    - Game is active mapping to game lobby member networkl instance ids in current session.
    /// 2) Second Stage   - During game outro for results management!!!  
    ///                     Game cleans up all network and session connectivity but retains
    ///                     Remote network ids mapped to 
    ///                     game lobby members (running tutorial or campaign).
    ///                     Game network connections are cleanly shutdown here with the MM Session(NetworkManager).
    ///                                                          
    /// For NPC personas  
    /// at outro  
    /// stage 2 they will no longer 
    /// have a network identity
    ///
    ///
    /// </summary>
    /// <returns></returns>
    public Persona GetLobbyMemberInGameSession(PlatformID platformId, GameSessionMemberList phase = GameSessionMemberList.AutoSelectList)
    {
      Persona selectedPersona = null;
      List<Persona> refLobbyPersonae = null;

      switch (phase)
      {
        case GameSessionMemberList.AutoSelectList:
          refLobbyPersonae = m_gameInOutroFlow ? m_clonedPersonae : m_lobbyMembers;
        break;
        case GameSessionMemberList.CurrentMembers:
          refLobbyPersonae = m_lobbyMembers;
        break;
        case GameSessionMemberList.ClonedMembers:
          refLobbyPersonae = m_clonedPersonae;
        break;
      }

      // Platform ids are compared by their Value, so a separate PlatformID instance with the same
      // value still matches.
      for (int lobbyIndex = 0, lobbyMemberCount = refLobbyPersonae.Count; lobbyIndex < lobbyMemberCount; ++lobbyIndex)
      {
        if (refLobbyPersonae[lobbyIndex].PlatformID.Value == platformId.Value)
        {
          selectedPersona = refLobbyPersonae[lobbyIndex];
          break;
        }
      }

      return selectedPersona;
    }

    public Persona GetMemberByArrayIndex(int index)
    {
      var lobby = m_gameInOutroFlow ? m_clonedPersonae : m_lobbyMembers;
      return lobby[index];
    }

    /// <summary>
    /// Returns true if the platform id is found in either the live list or the clone list,
    /// regardless of the outro flag.
    /// </summary>
    public bool IsPersonaRequiredByGameSession(PlatformID platformId)
    { 
      //Check in session
      if(GetLobbyMemberInGameSession(platformId, GameSessionMemberList.CurrentMembers) != null)
      { 
        return true;
      }
      //Check in outro
      if(GetLobbyMemberInGameSession(platformId, GameSessionMemberList.ClonedMembers) != null)
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Note that this is substantially similar to the current 'addNPC' method.
    /// </summary>
    /// <param name="persona"></param>
    public override void AddLobbyMember(Persona persona, bool updateData = true)
    {
      base.AddLobbyMember(persona, updateData);
      // Each add or remove reassigns indices so that they stay contiguous.
      UpdateLobbyIndexForAllMembers();
    }

    public override void RemoveLobbyMember(Persona persona)
    {
      //Shutdown any network instanceids if we are the host (as an ownership authority)
      if ((persona.NetworkInstanceId != NetworkInstanceId.Invalid) &&
          (ClientScene.readyConnection != null) && (persona.IsLocal))
      {
        // A local persona with a live net id has its player removed first. Flushing sends the
        // removal before the connection below is dropped.
        ClientScene.RemovePlayer(persona.PlayerControllerId);
        ClientScene.readyConnection.FlushChannels();
      }

      //Look up the network connection via the group member object
      // don't call persona.GetNetworkConnection, since this doesn't use the GroupMember as it's glue
      GroupMember groupMember = m_platformGroupImplementation.GetGroupMember(persona.PlatformID.ToString());
      if(groupMember != null)
      {
        Steam.SteamNetworkConnection conn = groupMember.NetworkConnection() as Steam.SteamNetworkConnection;

        if (conn != null)
        {
          conn.ForceDisconnect();
        }
      }

      // Base removal happens after the network teardown, and indices are reassigned after that.
      base.RemoveLobbyMember(persona);
      UpdateLobbyIndexForAllMembers();
    }

    /// <summary>
    /// Count of participants who are physically human participants of the game i.e non-AI/NPC
    /// </summary>
    /// <returns></returns>
    public int GetNumHumanLobbyMembers()
    {
      int humanCount = 0;
      for (int i = 0; i < m_lobbyMembers.Count; i++)
      {
        if (!(m_lobbyMembers[i].IsNPC))
        {
          humanCount++;
        }
      }

      return humanCount;
    }

    public Persona AddLocalPlayer(Engine.InputProvider inputProvider, PlatformID platformId, int lobbyId)
    {
      Persona persona = PersonaManager.Instance().NewLocalPersona(platformId, inputProvider, lobbyId);

      //@HACK - standalone lobby does not replicate persona via network messages hence adding the host of the network in general as well.
      AddLobbyMember(persona, false);

      var personaLobbyDAO = persona.GetDAO<DAOLobby>();
      // Set after AddLobbyMember, so the caller's lobbyId overrides the position-based index
      // assigned during the add.
      personaLobbyDAO.LobbyIndex = (byte)lobbyId;

      return persona;
    }

    public Persona AddNPC(int npcDescriptionIndex)
    {
      PersonaManager personaManager = PersonaManager.Instance();
      PlatformID leadPersonaPlatformId = personaManager.LocalLeadPersona.PlatformID;
      
      //When you kick it remotely we produce an NPC of this form [LocalLeadPersona]:[Counter]
      PlatformID newNPCPlatformID = new PlatformID(string.Format("{0}:{1}", leadPersonaPlatformId, m_IdGeneratorForNPC++));
      Persona persona = PersonaManager.Instance().NewLocalPersonaNPC(newNPCPlatformID, npcDescriptionIndex);
      //@HACK - standalone lobby does not replicate persona via network messages hence adding to the host of the network in general as well.
      AddLobbyMember(persona, false);

      return persona;
    }

    /// <summary>
    /// this code ensures that a valid CachedLeadPersona is always in the group (as the lead can switch dynamically due to host desynch and recovery)
    /// </summary>
    public void OnNewLeadPersona(Persona leadPersona)
    {
      int lobbyIndex = 0, lobbyCount = m_lobbyMembers.Count;
      for (; lobbyIndex < lobbyCount; ++lobbyIndex)
      {
        // Personas are compared by reference. The lead is added only when that exact instance is
        // missing.
        if (m_lobbyMembers[lobbyIndex] == leadPersona)
        {
          break;
        }
      }

      if (lobbyIndex >= lobbyCount)
      {
        // @HACK - may as well just add the lead persona regardless.
        AddLobbyMember(leadPersona, false);
      }
    }

    public void OnNewNetworkProxy(MMNetworkProxy networkProxy)
    {
      // Proxies without a valid net id are ignored. Every lookup below depends on the net id.
      if ((networkProxy == null) || (networkProxy.netId == NetworkInstanceId.Invalid))
      {
        return;
      }
      //If there is any other logging/operations that need to happen before proxy proper is 'registered' to game...
      //Look up based on other existing bindings to Persona
      if (networkProxy.BoundPersona != null)
      {
        if (PrivateGetLobbyMember(networkProxy.netId) == null)
        {
          AddLobbyMember(networkProxy.BoundPersona, false);
        }

        return;
      }

      Persona persona = null;
      
      //Establish a matching of the incoming network identity to the proxy.  
      //This can be a vital mechanism for identifying client connections when the host connection is pending.
      bool lobbyMemberCreation_IsNewLocal = false;

      if (lobbyMemberCreation_IsNewLocal == false)
      {
        Persona leadPersona = PersonaManager.Instance().LocalLeadPersona;
        //If we did not find an existing persona match to the network proxy (physical connection with player), assume that this is a new locally owned persona admission to the game (if we're not the host)
        //OR its a NEW locally owned NPC  (if we are the host)
        lobbyMemberCreation_IsNewLocal = (networkProxy.ParentPlatformID == leadPersona.PlatformID.Value);
      }

      if (lobbyMemberCreation_IsNewLocal == true)
      {
        PersonaManager personaManager = PersonaManager.Instance();

        //SPECIAL SCENARIO - If we are the host of the connection...we expect any NEW local personas i.e NPC we create to be bound to network proxies.
        //But we ALSO cater for bindings back to LocalLead Persona and bindings for client human players in this context.

        Persona leadPersona = PersonaManager.Instance().LocalLeadPersona;
        // The host's own player proxy is the one that arrives while the lead has no net id and
        // that carries no NPC description (-1).
        if ((leadPersona.NetworkInstanceId == NetworkInstanceId.Invalid) && (networkProxy.NpcDescriptionIndex == -1))
        {
          //Binding to Take ownership (e.g Host)
          leadPersona.BindToNetworkProxy(networkProxy);

          if (PrivateGetLobbyMember(networkProxy.netId) == null)
          {
            persona = leadPersona;
          }
        }
        else
        {
          //Try find matching NPC
          int personaCount = personaManager.GetPersonaCount();

          //Persona is pre-created for this NPC game!
          for (int personaIndex = 0; personaIndex < personaCount; personaIndex++)
          {
            Persona candidatePersona = personaManager.GetPersonaByIndex(personaIndex);
            // Only local NPCs are matched, by the new platform id given in the proxy creation
            // parameters. If none matches, nothing is added.
            if ((candidatePersona.IsLocal == true) && (candidatePersona.IsNPC == true) && (candidatePersona.PlatformID.Value.Equals(networkProxy.PersonaCreationParams.m_newPlatformId)))
            {
              candidatePersona.BindToNetworkProxy(networkProxy);

              if (PrivateGetLobbyMember(networkProxy.netId) == null)
              {
                persona = candidatePersona;
              }

              break;
            }
          }
        }
      }
      else
      {
        //look up corresponding local Persona based on netmsgsaying local human has changed platform id
        //Could be better to wait for the dao data that mutates and re-bind proxies then...and make sure ordering of updates is 
        //everywhere consistent...but limited benefit as netmsgs are fast.

        Persona foundLocalNpcMatch = null;
        PersonaManager personaManager = PersonaManager.Instance();
        int personaCount = personaManager.GetPersonaCount();

        for (int personaIndex = 0; personaIndex < personaCount; personaIndex++)
        {
          Persona candidatePersona = personaManager.GetPersonaByIndex(personaIndex);
          // A remote proxy for a mutated persona carries the persona's previous platform id.
          // Matching on it rebinds the existing persona.
          if (candidatePersona.PlatformID.Value.Equals(networkProxy.PersonaCreationParams.m_oldPlatformId))
          {
            candidatePersona.BindToNetworkProxy(networkProxy);

            foundLocalNpcMatch = candidatePersona;

            if (PrivateGetLobbyMember(networkProxy.netId) == null)
            {
              persona = candidatePersona;
            }

            break;
          }
        }

        if (foundLocalNpcMatch == null)
        {
          // Any proxy that is still unmatched becomes a new remote persona under its new platform
          // id.
          persona = ConstructRemotePersona(networkProxy);
        }
      }

      if (persona != null)
      {
        AddLobbyMember(persona, false);
      }
    }

    /// <summary>
    /// This call constructs a remote NPC  and is called with assumption  that its called in FE flow.
    /// </summary>
    /// <param name="networkProxy"></param>
    /// <returns></returns>
    private Persona ConstructRemotePersona(MMNetworkProxy networkProxy)
    {
      Persona localLeadPersona = PersonaManager.Instance().LocalLeadPersona;
      if (localLeadPersona == null)
      {
        // Without a local lead no persona is built, and the caller adds nothing.
        return null;
      }

      //Wasn't marked as human in conventional bindings and human NPC conventional
      //match fails - this is our second phase which assume new completed resync'ed up proxy is the matching human player

      //Construct binding remotely to Persona (of unknown platform)
      PlatformID remotePlatformId = new PlatformID(networkProxy.PersonaCreationParams.m_newPlatformId);
      Persona remotePersona = PersonaManager.Instance().NewRemotePersona(remotePlatformId, networkProxy.NpcDescriptionIndex);
      remotePersona.BindToNetworkProxy(networkProxy);

      return remotePersona;
    }

    public override void InitialiseKeepAlive(KeepAliveController keepAlive)
    {
      keepAlive.Lobby = this;

      // create the keep alive channels
      keepAlive.AddKeepAliveChannel(KeepAliveChannelType.GameReliable, 10f, 3f);
      keepAlive.AddKeepAliveChannel(KeepAliveChannelType.SignalReliable, 10f, 3f);

      // Reset runs after both channels exist, so it covers them.
      keepAlive.Reset();
    }

    #region Game Lobby Signalling Ensure persona index in lobby remains up-to-date (for multiplayer)
    private void UpdateLobbyIndexForAllMembers()
    {
        int memberCount = m_lobbyMembers.Count;

        // Only the host with an active session, or a lone member, assigns indices. Other peers
        // receive the values through network sync.
        if ((MMNetworkManager.NetworkSessionActive && MMNetworkManager.IsHost) || (memberCount == 1))
        { 
        for (int memberIndex = 0; memberIndex < memberCount; memberIndex++)
        {
          Persona member = m_lobbyMembers[memberIndex];
          var lobbyDAO = member.GetDAO<DAOLobby>();
          // Indices follow list order 0..n-1. Removing the member at index 1 of 3 moves the member
          // at index 2 down to 1, and only changed entries are marked out of sync.
          if (lobbyDAO.LobbyIndex != memberIndex)
          {
            // The cast is safe because MaxGameLobbyGroupSize (12) is below 256.
            lobbyDAO.LobbyIndex = (byte)memberIndex;
              lobbyDAO.MarkAsDesync(DataAccessPropertyFlags.All);
            }
          }
        }
      }
    #endregion

    public void InitialisePeerToPeerConnections()
    {
      // Setup our peer to peer connection
      m_platformGroupImplementation.ForAllConnections(PeerToPeerConnectionInitialise);
    }

    public void PeerToPeerConnectionInitialise(NetworkConnection connection)
    {
      CommonNetworkConnection commonConnection = connection as CommonNetworkConnection;
      if (commonConnection != null)
      {
        commonConnection.InitialisePeerToPeerConnection(this);
      }
    }

    public void EnableErrorChecks(bool enable)
    {
      // We clear this flag if we are intentionally shutting down or host/client.
      m_errorChecksEnabled = enable;
    }

    public void TriggerError(UI.UiServer.AutoQuitReason reason)
    {
      // Error checks are turned off right after raising the error so it is reported only once.
      UI.UiServer.Instance().TriggerNetworkAutoQuitGame(reason);
      // error triggered, now disable further errors
      m_errorChecksEnabled = false;
    }

    private void RegisterConsoleCommands()
    {
      Engine.Console.RegisterConsoleCommandHandler("game_lobby_results", ConsoleCommand_GameLobbyResults);
    }

    private string ConsoleCommand_GameLobbyResults(string[] args)
    {
      PrepareGameLobbyForResultsFlow();

      string returnString = "Game lobby ready for results flow";
      return returnString;
    }
    #endregion

#region Network Messages

    protected override string GetDataManagerName ()
    {
      return "GameLobbyGroup";
    }

    /// <remarks> This message may be sent by clients. </remarks>
    public class NetworkGameLobbyUpdate : MessageBase
    {
      DONetworked.DONetworkedMessage LoadingContextNetworkBlob;

      public NetworkGameLobbyUpdate()
      {
      }

      public override void Serialize(NetworkWriter writer)
      {
        if (LoadingContextNetworkBlob == null)
        { 
          LevelLoadingContext loadingContext = LevelLoadingContext.Instance();

          // The as-cast yields null if this entry is not a DONetworked, and reading
          // NetworkDataBlob would then throw.
          DONetworked netDao = loadingContext.DataManager.DataObjectArray[2] as DONetworked;
          LoadingContextNetworkBlob = netDao.NetworkDataBlob;
        }

        if (LoadingContextNetworkBlob != null)
        {
          LoadingContextNetworkBlob.Serialize(writer);
        }
        else
        {
          Engine.DebugLog.LogErrorChannel("Multiplayer", "NetworkGameLobbyUpdate: Serialise: Blob Is Null!");
        }
      }

      public override void Deserialize(NetworkReader reader)
      {
        if (LoadingContextNetworkBlob == null)
        {
          LoadingContextNetworkBlob = new DONetworked.DONetworkedMessage();
        }

        LoadingContextNetworkBlob.Deserialize(reader);
      }

      public static void HandleLobbyUpdated(UnityEngine.Networking.NetworkMessage netMsg)
      {
        NetworkGameLobbyUpdate update = netMsg.ReadMessage<NetworkGameLobbyUpdate>();

        HandleLevelLoadingContextUpdated(update.LoadingContextNetworkBlob);
      }

      private static void HandleLevelLoadingContextUpdated(DONetworked.DONetworkedMessage networkDataBlob)
      {
        LevelLoadingContext loadingContext = LevelLoadingContext.Instance();
        var authoredDAO = loadingContext.DataManager.DataObjectArray[2] as DONetworked;

        DONetworked.DONetworkedMessage gameLobbyMessage = authoredDAO.NetworkDataBlob;

        // This mirrors HandleNetworkPersonaUpdated: the blob fields are copied into the loading
        // context's own message before it is read.
        gameLobbyMessage.m_netId = networkDataBlob.NetId;
        gameLobbyMessage.m_reader = networkDataBlob.m_reader;
        gameLobbyMessage.m_readerCumulativeHash = networkDataBlob.m_readerCumulativeHash;

        loadingContext.DataManager.Read (DataAccessPropertyFlags.NetworkAuthored, true, true, true);
      }
    }

    public abstract class NetworkGameLobbyRoster : MessageBase
    {
      protected DONetworked.DONetworkedMessage[] CachedRoster;

      private DataObjectTypes m_dataObjectType = DataObjectTypes.NetworkShared;

      public NetworkGameLobbyRoster(DataObjectTypes dataObjectType)
      {
        m_dataObjectType = dataObjectType;
      }

      protected DataObjectTypes DataObjectType
      {
        get { return m_dataObjectType; }
      }

      public override void Serialize(NetworkWriter writer)
      {
        PersonaManager personaManager = PersonaManager.Instance();
        GameLobbyGroup lobbyGroup = personaManager.GameLobby;
        int memberCount = lobbyGroup.MemberCount;
        // Before CachedRoster is built this is 0. While the roster is filled it counts only
        // members with a valid net id, so the written count can be lower than MemberCount.
        int numRoster = (CachedRoster != null) ? CachedRoster.Length : 0;

        if (CachedRoster == null)
        {
          CachedRoster = new DONetworked.DONetworkedMessage[memberCount];
          for (int lobbyIndex = 0, lobbyCount = lobbyGroup.MemberCount; lobbyIndex < lobbyCount; lobbyIndex++)
          {
            // This reads through GetMemberByArrayIndex, so during the outro the roster is built
            // from the clones, matching MemberCount.
            Persona persona = lobbyGroup.GetMemberByArrayIndex(lobbyIndex);

            if (persona.NetworkInstanceId != NetworkInstanceId.Invalid)
            {
              uint dataObjectIndex = (uint)m_dataObjectType;
              DataObject dataObject = persona.DataManager.DataObjectArray[dataObjectIndex];
              DONetworked netDao = dataObject as DONetworked;

              // Entries are packed at the front, and slots past numRoster stay null. The write
              // loop below skips those nulls, so exactly numRoster blobs follow the count.
              CachedRoster[numRoster++] = netDao.NetworkDataBlob;
            }
          }
        }

        // The count is written as an int, and Deserialize reads it back as a UInt32 of the same
        // width.
        writer.Write(numRoster);

        for (int lobbyIndex = 0; lobbyIndex < memberCount; lobbyIndex++)
        {
          if (CachedRoster[lobbyIndex] != null)
          {
            CachedRoster[lobbyIndex].Serialize(writer);
          }
        }
      }

      public override void Deserialize(NetworkReader reader)
      {
        if (CachedRoster == null)
        {
          uint numRoster = reader.ReadUInt32();
          // Counts above MaxGameLobbyGroupSize leave an empty roster, so the handlers loop zero
          // times. The reader is left just past the count.
          if (numRoster > (uint)MaxGameLobbyGroupSize)
          {
            Engine.DebugLog.LogWarningChannelF("Multiplayer", "[MPGameLobby] Lobby roster count {0} exceeds maximum of {1}. Ignoring message, this may result in multiplayer problems.", numRoster, MaxGameLobbyGroupSize);
            // An empty array, not null, keeps rosterCount in the handlers valid.
            CachedRoster = new DONetworked.DONetworkedMessage[0];
            return;
          }

          CachedRoster = new DONetworked.DONetworkedMessage[numRoster];

          for (int rosterIndex = 0; rosterIndex < numRoster; ++rosterIndex)
          {
            CachedRoster[rosterIndex] = new DONetworked.DONetworkedMessage();

            try
            {
              // A failed entry stays as an empty message in its slot, and the loop goes on with
              // the next member.
              CachedRoster[rosterIndex].Deserialize(reader);
            }
            catch (System.Exception)
            {
              string reasonMessage = string.Format("Failed to deserialize DONetworkedMessage from reader for Roster Member {0} out of {1}", rosterIndex, numRoster);

              for (int rosterDebugIndex = 0; rosterDebugIndex <= rosterIndex; rosterDebugIndex++)
              {
                reasonMessage += string.Format("\n[ RosterMember {0} (netId:{1}, hash:{2}, readerSize:{3}) ]", rosterDebugIndex, CachedRoster[rosterDebugIndex].m_netId, CachedRoster[rosterDebugIndex].m_readerCumulativeHash, ((CachedRoster[rosterDebugIndex].m_reader != null) ? CachedRoster[rosterDebugIndex].m_reader.Length.ToString() : "null"));
              }

              Engine.DebugLog.LogWarningChannel("Multiplayer", "[MPGameLobby] Deserialize of lobby roster failed. Ignoring message, this may result in multiplayer problems.");
            }
          }
        }
      }

      protected static void HandleNetworkPersonaUpdated(DONetworked.DONetworkedMessage networkDataBlob, DataObjectTypes dataObjectType)
      {
        PersonaManager personaManager = PersonaManager.Instance();
        GameLobbyGroup lobbyGroup = personaManager.GameLobby;

        NetworkInstanceId netId = new NetworkInstanceId(networkDataBlob.NetId);
        Persona persona = lobbyGroup.PrivateGetLobbyMember(netId);
        if (persona == null)
        {
          // A net id not yet in the lobby is looked up in PersonaManager, so a persona that
          // arrives before its proxy event still joins the lobby.
          persona = personaManager.GetPersonaForNetworkID(netId.Value);
          if (persona != null)
          {
            lobbyGroup.AddLobbyMember(persona, false);
          }
          else
          {
            Engine.DebugLog.LogWarningChannelF("Multiplayer", "Possible failed Persona lookup with NetID: {0} for NPC Mutation", netId.Value);
          }
        }

        if (persona != null)
        {
          //if we are the host don't update the authored roster as we rely on our own based copy and want to avoid revertible behaviour
          bool inHostAuthority = false;
          // The host keeps its own authored data, and a local persona keeps its own shared data.
          // Incoming copies of data this machine owns are dropped, so they cannot overwrite it.
          if (MMNetworkManager.IsHost && (dataObjectType == DataObjectTypes.NetworkAuthored))
          {
            inHostAuthority = true;
          }

          if ((persona.IsLocal) && (dataObjectType == DataObjectTypes.NetworkShared))
          {
            inHostAuthority = true;
          }
          
          if (inHostAuthority == false)
          {
            uint dataObjectIndex = (uint)dataObjectType;
            DataObject dataObject = persona.DataManager.DataObjectArray[dataObjectIndex];
            DONetworked netDao = dataObject as DONetworked;

            DataAccessPropertyFlags usedPropertyFlag = netDao.UsedPropertyFlag;
            DONetworked.DONetworkedMessage destMessage = netDao.NetworkDataBlob;
            // The incoming blob's id, reader and hash are copied into the persona's own DAO blob,
            // and Read then applies them.
            destMessage.m_netId = networkDataBlob.NetId;
            destMessage.m_reader = networkDataBlob.m_reader;
            destMessage.m_readerCumulativeHash = networkDataBlob.m_readerCumulativeHash;

            persona.DataManager.Read(usedPropertyFlag, true, true, true);
          }
        }
      }
    }

    /// <remarks> This message may be sent by clients. </remarks>
    public class NetworkAuthoredGameLobbyRoster : NetworkGameLobbyRoster
    {
      public NetworkAuthoredGameLobbyRoster() : base(DataObjectTypes.NetworkAuthored)
      {
      }

      public static void HandleNetworkServerLobbyRoster (UnityEngine.Networking.NetworkMessage netMsg)
      {
        NetworkAuthoredGameLobbyRoster roster = new NetworkAuthoredGameLobbyRoster();
        roster.Deserialize (netMsg.reader);
        for (int rosterIndex = 0, rosterCount = roster.CachedRoster.Length; rosterIndex < rosterCount; ++rosterIndex)
        {
          DONetworked.DONetworkedMessage netMsg2 = roster.CachedRoster[rosterIndex];
          NetworkGameLobbyRoster.HandleNetworkPersonaUpdated(netMsg2, DataObjectTypes.NetworkAuthored);
        }
        
        PersonaManager.Instance().CacheNetworkHost();
      }

      public static void HandleNetworkIndividualPersonaUpdated(UnityEngine.Networking.NetworkMessage netMsg)
      {
        DONetworked.DONetworkedMessage networkDataBlob = netMsg.ReadMessage<DONetworked.DONetworkedMessage>();
      
        NetworkGameLobbyRoster.HandleNetworkPersonaUpdated(networkDataBlob, DataObjectTypes.NetworkAuthored);
      }
    }

    /// <remarks> This message may be sent by clients. </remarks>
    public class NetworkSharedGameLobbyRoster : NetworkGameLobbyRoster
    {
      public NetworkSharedGameLobbyRoster() : base(DataObjectTypes.NetworkShared)
      {
      }

      public static void HandleNetworkServerLobbyRoster(UnityEngine.Networking.NetworkMessage netMsg)
      {
        NetworkSharedGameLobbyRoster roster = new NetworkSharedGameLobbyRoster();
        roster.Deserialize(netMsg.reader);
        for (int rosterIndex = 0, rosterCount = roster.CachedRoster.Length; rosterIndex < rosterCount; ++rosterIndex)
        {
          DONetworked.DONetworkedMessage netMsg2 = roster.CachedRoster[rosterIndex];
          NetworkGameLobbyRoster.HandleNetworkPersonaUpdated(netMsg2, DataObjectTypes.NetworkShared);
        }
      }

      public static void HandleNetworkIndividualPersonaUpdated(UnityEngine.Networking.NetworkMessage netMsg)
      {
        DONetworked.DONetworkedMessage networkDataBlob = netMsg.ReadMessage<DONetworked.DONetworkedMessage>();

        NetworkGameLobbyRoster.HandleNetworkPersonaUpdated(networkDataBlob, DataObjectTypes.NetworkShared);
      }
    }

#endregion
  }
}
