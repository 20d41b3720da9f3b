/*
 * Owns every Persona in the session (the local lead, local guests, local NPCs and remote players)
 * and the two lobby groups, frontend and game, each indexed by its lobby type. The constructor
 * sets the static instance and runs Clean. Initialise creates the lobby groups from the Steam
 * module's interfaces, so GameLobby and FrontendLobby return null until it has run. Each Update
 * ticks the personas, then the lobby groups, then recomputes the network host. Lobby membership
 * callbacks add personas without duplicates. A removed persona is kept while either active lobby
 * still needs it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Engine;
using Gameplay;
using Multiplayer;

namespace Player
{
    public class PersonaManager : GameModule
    {
        /// <summary>
        /// This is the size of m_lobbyGroups, which is indexed by (int)LobbyGroup.ELobbyType, so it
        /// must cover every lobby type used.
        /// </summary>
        private const int NumLobbyGroups = 2;

        public static PersonaManager Instance()
        {
            return s_instance;
        }

        private static PersonaManager s_instance;

        public delegate void PersonaCallback(Persona persona);
        public delegate void PersonaCallbackWithData<T>(Persona persona, ref T data);

        public PersonaManager()
        {
            s_instance = this;
            m_personae = new List<Persona>();

            // At this point the list is empty and no lobby groups exist yet, so Clean only resets
            // the lead and host references.
            Clean();

            Engine.Console.RegisterConsoleCommandHandler("mutate_persona", ConsoleCommand_MutatePersona);
        }

        public int PersonaCount
        {
            get { return m_personae.Count; }
        }

        public Persona LocalLeadPersona
        {
            get { return m_localLeadPersona; }
        }

        public Persona NetworkHostPersona
        {
            get { return m_networkHostPersona; }
        }

        public bool HasFocus
        {
            get { return m_hasFocus; }
        }

        public GameLobbyGroup GameLobby
        {
            // The "as" cast yields null if the slot is still empty or holds a different group
            // type.
            get { return GetLobbyGroup(LobbyGroup.ELobbyType.GameLobby) as GameLobbyGroup; }
        }

        public FrontendLobbyGroup FrontendLobby
        {
            get { return GetLobbyGroup(LobbyGroup.ELobbyType.FrontendLobby) as FrontendLobbyGroup; }
        }

        public bool IsPlayingWithFrontendLobbyMembers
        {
            get
            {
                // Returns true as soon as any frontend member other than the local lead is found
                // in the game session. For example, with frontend members {lead, friend} and the
                // friend present in the game session, the loop skips the lead, finds the friend
                // and breaks with true. Both lobbies must already exist.
                FrontendLobbyGroup frontendLobby = FrontendLobby;
                GameLobbyGroup gameLobby = GameLobby;
                bool isPlayingWithAFrontendMember = false;
                int frontLobbyMembers = frontendLobby.MemberCount;
                for (int j = 0; j < frontLobbyMembers; j++)
                {
                    Persona frontendLobbyMember = frontendLobby.GetMemberByArrayIndex(j);
                    // This is a reference comparison, so only the exact lead Persona object is
                    // skipped.
                    if (frontendLobbyMember == LocalLeadPersona)
                    {
                        continue;
                    }

                    Persona gameLobbyMember = gameLobby.GetLobbyMemberInGameSession(frontendLobbyMember.PlatformID,
                        GameLobbyGroup.GameSessionMemberList.AutoSelectList);
                    if (gameLobbyMember != null)
                    {
                        isPlayingWithAFrontendMember = true;
                        break;
                    }
                }
                return isPlayingWithAFrontendMember;
            }
        }

        public int LocalPersonaCount
        {
            get
            {
                // Counts local humans only: remote personas and local NPCs are excluded.
                int count = 0;
                for (int i = 0; i < PersonaCount; ++i)
                {
                    if (m_personae[i].IsLocal && !m_personae[i].IsNPC)
                        count++;
                }
                return count;
            }
        }

        public override void Initialise()
        {
            base.Initialise();
            // Runs after base initialisation. Until this call, both lobby properties return null.
            CreateLobbyGroups();
        }

        public void CreateLobbyGroups()
        {
            // Each group is stored at its own lobby type's slot and wraps the matching Steam group
            // interface.
            m_lobbyGroups[(int)LobbyGroup.ELobbyType.FrontendLobby] =
                new FrontendLobbyGroup(Steam.SteamModule.Instance().FrontEndGroupInterface);
            m_lobbyGroups[(int)LobbyGroup.ELobbyType.GameLobby] =
                new GameLobbyGroup(Steam.SteamModule.Instance().GameGroupInterface);
        }

        public void OnDestroy()
        {
            s_instance = null;
        }

        public static MMNetworkProxy GetProxyForID(NetworkInstanceId id)
        {
            // Uses the server's object table when hosting and the client scene otherwise. If
            // neither is active, objectWithId stays null and the method returns null.
            GameObject objectWithId = null;

            if (NetworkServer.active)
            {
                objectWithId = NetworkServer.FindLocalObject(id);
            }
            else if (NetworkClient.active)
            {
                objectWithId = ClientScene.FindLocalObject(id);
            }

            // This is UnityEngine.Object's implicit bool, so a destroyed GameObject also counts as
            // missing.
            if (objectWithId)
            {
                MMNetworkProxy networkProxyForID = objectWithId.GetComponent<MMNetworkProxy>();
                return networkProxyForID;
            }

            return null;
        }

        #region Finders
        public int GetPersonaCount()
        {
            return m_personae.Count;
        }

        public Persona GetPersonaByIndex(int index)
        {
            return m_personae[index];
        }

        public Persona GetPersonaForNetworkProxy(MMNetworkProxy networkPlayer)
        {
            // A linear scan that returns the first persona whose NetworkInstanceId equals the
            // proxy's netId, or null if none match.
            int personaCount = m_personae.Count;
            for (int i = 0; i < personaCount; ++i)
            {
                if (m_personae[i].NetworkInstanceId == networkPlayer.netId)
                    return m_personae[i];
            }
            return null;
        }

        public Persona GetPersonaForNetworkID(uint netIdValue)
        {
            int personaCount = m_personae.Count;
            for (int i = 0; i < personaCount; ++i)
            {
                if (m_personae[i].NetworkInstanceId.Value == netIdValue)
                    return m_personae[i];
            }
            return null;
        }

        public Persona GetPersonaFromPlatformId(string platformId)
        {
            for (int i = 0; i < m_personae.Count; ++i)
            {
                // Compares the string Value of each PlatformID. The first match in list order
                // wins.
                if (m_personae[i].PlatformID.Value == platformId)
                    return m_personae[i];
            }
            return null;
        }

        public Persona GetPersonaForPersonaID(uint personaID)
        {
            int personaCount = m_personae.Count;
            for (int i = 0; i < personaCount; ++i)
            {
                if (m_personae[i].PersonaID == personaID)
                    return m_personae[i];
            }
            return null;
        }

        public Persona GetPersonaByLobbyIndex(int id)
        {
            int personaCount = m_personae.Count;
            for (int i = 0; i < personaCount; ++i)
            {
                // Reads each persona's DAOLobby component and matches on LobbyIndex.
                if (m_personae[i].GetDAO<DAOLobby>().LobbyIndex == id)
                    return m_personae[i];
            }
            return null;
        }

        /// <summary>
        /// Returns the first IsLocal persona in insertion order. NewLeadPersona empties the list
        /// before adding the lead, so the lead comes first when it was created there.
        /// </summary>
        public Persona GetLocalPersona()
        {
            int personaCount = m_personae.Count;
            for (int i = 0; i < personaCount; ++i)
            {
                if (m_personae[i].IsLocal)
                    return m_personae[i];
            }
            return null;
        }
        #endregion

        public void Clean()
        {
            // Input providers are cleared first, while the personas are still in the list to be
            // found.
            ClearLocalInputProviders();

            for (int i = 0; i < NumLobbyGroups; ++i)
            {
                if (m_lobbyGroups[i] != null)
                {
                    // An open lobby is closed before an active one is shut down. Null slots, which
                    // exist before Initialise, are skipped.
                    if (m_lobbyGroups[i].IsOpen)
                    {
                        m_lobbyGroups[i].CloseLobby();
                    }

                    if (m_lobbyGroups[i].IsActive)
                    {
                        m_lobbyGroups[i].ShutdownLobby(null);
                    }
                }
            }

            // Every persona gets OnDestroy before the list is emptied, and the cached lead and
            // host references are then dropped as well.
            for (int i = 0; i < m_personae.Count; i++)
            {
                m_personae[i].OnDestroy();
            }

            m_personae.Clear();

            m_localLeadPersona = null;
            m_networkHostPersona = null;
        }

        public void ClearLocalInputProviders()
        {
            for (int i = 0; i < m_personae.Count; ++i)
            {
                if (m_personae[i].IsLocal && m_personae[i].InputCollector != null)
                {
                    m_personae[i].InputCollector.ClearLocalInputProviders();
                }
            }
        }

        public override void Update()
        {
            base.Update();

            // Personas update before the lobby groups, and the host is cached last so that it
            // reflects this frame's persona and proxy state.
            int count = m_personae.Count;
            for (int i = 0; i < count; i++)
            {
                Persona persona = m_personae[i];
                persona.Update();
            }

            for (int i = 0; i < NumLobbyGroups; ++i)
            {
                if (m_lobbyGroups[i] != null)
                    m_lobbyGroups[i].Update();
            }

            CacheNetworkHost();
        }

        public override void OnApplicationFocus(bool focus)
        {
            m_hasFocus = focus;
        }

        public override void OnApplicationQuit()
        {
        }

        private LobbyGroup GetLobbyGroup(LobbyGroup.ELobbyType lobbyType)
        {
            return m_lobbyGroups[(int) lobbyType];
        }

        /// <summary>
        /// Rebuilt from scratch on each call: the last persona in list order with a network proxy
        /// and IsNetworkHost wins, and the result stays null if none qualifies.
        /// </summary>
        public void CacheNetworkHost()
        {
            m_networkHostPersona = null;

            int count = m_personae.Count;
            for (int i = 0; i < count; i++)
            {
                Persona persona = m_personae[i];
                if (persona.NetworkProxy != null)
                {
                    if (persona.IsNetworkHost)
                    {
                        m_networkHostPersona = persona;
                    }
                }
            }
        }

        public void OnLobbyMemberRemoved(Persona persona)
        {
            // The local lead is never removed through lobby callbacks.
            if (persona.IsLocalLead)
                return;

            bool isInCurrentLobby = false;

            // During mm match or after mmmatch, ensure the frontendlobby doesn't require it.
            if (FrontendLobby.IsActive)
            {
                if (FrontendLobby.GetLobbyMemberInFE(persona.PlatformID) != null)
                    isInCurrentLobby = true;
            }

            // If still the game or the outro, ensure the gamelobby doesn't require it anymore
            if (GameLobby.IsActive || GameLobby.InOutro)
            {
                if (!isInCurrentLobby)
                    isInCurrentLobby = GameLobby.IsPersonaRequiredByGameSession(persona.PlatformID);
            }

            if (!isInCurrentLobby)
                RemovePersona(persona);
        }
        public void OnLobbyMemberAdded(Persona persona)
        {
            int i = 0;
            int personaCount = m_personae.Count;
            // Compares by reference. The loop index reaching the count means the persona was not
            // found, so each Persona object is added at most once.
            for (; i < personaCount; ++i)
            {
                if (m_personae[i] == persona)
                    break;
            }

            if (i >= personaCount)
                AddPersona(persona);
        }

        public Persona NewLeadPersona(PlatformID platformId, InputProvider inputProvider)
        {
            // If any local persona already exists it is returned as is, so nothing below runs and
            // no new lead is made.
            Persona myLeadPersona = GetLocalPersona();

            if (myLeadPersona != null)
                return myLeadPersona;

            // With no local persona present, this wipes all remaining personas and closes and
            // shuts down the lobbies before the new lead is created.
            Clean();

            Persona leadPersona = new Persona(platformId, isLocal: true, npcDescriptionIndex: -1, isNpc: false);
            leadPersona.AddInputProvider(inputProvider, GameInputModule.eInputType.SinglePlayer);
            AddPersona(leadPersona);
            // The lead is flagged and cached only after it has been added to the list, then its
            // cloud and platform loads are started.
            leadPersona.SetLead(true);
            m_localLeadPersona = leadPersona;

            leadPersona.TriggerCloudLoad();
            leadPersona.TriggerPlatformLoad();

            return leadPersona;
        }

        /// <summary>
        /// A local guest player on its own pad: a human, so it counts in LocalPersonaCount and as
        /// "by a local player" in vehicle exclusivity.
        /// </summary>
        public Persona NewLocalPersona(PlatformID platformId, InputProvider inputProvider, int npcDescriptionIndex)
        {
            Persona localPersona = new Persona(platformId, isLocal: true, npcDescriptionIndex: npcDescriptionIndex, isNpc:false);
            // Guests register their provider as Multiplayer input, whereas the lead uses
            // SinglePlayer.
            localPersona.AddInputProvider(inputProvider, GameInputModule.eInputType.Multiplayer);
            AddPersona(localPersona);

            localPersona.TriggerCloudLoad();
            localPersona.TriggerPlatformLoad();

            return localPersona;
        }

        /// <summary>
        /// A computer-controlled player owned by this machine; no input provider is attached.
        /// </summary>
        public Persona NewLocalPersonaNPC(PlatformID platformId, int npcDescriptionIndex)
        {
            Persona localPersona = new Persona(platformId, isLocal: true, npcDescriptionIndex: npcDescriptionIndex, isNpc: true);
            AddPersona(localPersona);

            localPersona.TriggerCloudLoad();
            localPersona.TriggerPlatformLoad();

            return localPersona;
        }

        public Persona NewRemotePersona(PlatformID platformId, int npcDescriptionIndex)
        {
            Persona remotePersona = new Persona(platformId, isLocal: false, npcDescriptionIndex: npcDescriptionIndex, isNpc: false);
            AddPersona(remotePersona);

            remotePersona.TriggerCloudLoad();
            remotePersona.TriggerPlatformLoad();

            return remotePersona;
        }

        public void AddPersona(Persona persona)
        {
            m_personae.Add(persona);
        }

        public void RemoveAllNonLeadPersona()
        {
            int count = m_personae.Count;
            // Iterates backwards because RemovePersona shrinks the list. A forward loop would skip
            // the element that shifts into the removed slot.
            for (int i = count - 1; i >= 0; i--)
            {
                if (m_personae[i].IsLocalLead == false)
                {
                    RemovePersona(m_personae[i]);
                }
            }
        }

        public void RemovePersona(Persona persona)
        {
            // Removes the persona from the list before destroying it. List.Remove does nothing for
            // a persona that is not listed, but OnDestroy still runs on it.
            m_personae.Remove(persona);
            persona.OnDestroy();
        }

        public void SetupInputEffects()
        {
            for (int i = 0; i < m_personae.Count; i++)
            {
                m_personae[i].SetupInputEffects();
            }
        }

        public static PlatformID ConstructLocalLeadPlatformId()
        {
            // Stays "UNDEFINED" unless the Steam client is running, in which case the current
            // Steam user's ID is used as a string.
            string lid = "UNDEFINED";
            if (Steamworks.SteamAPI.IsSteamRunning())
            {
                lid = Steamworks.SteamUser.GetSteamID().ToString();
            }
            return new PlatformID(lid);
        }

        #region Console Commands

        private string ConsoleCommand_MutatePersona(string[] args)
        {
            return "ok";
        }

        #endregion

        #region Class Members (Private)

#pragma warning disable 169, 414

        private List<Persona> m_personae;
        private Persona m_localLeadPersona;
        private Persona m_networkHostPersona;
        /// <summary>
        /// Slots stay null until CreateLobbyGroups fills them.
        /// </summary>
        private LobbyGroup[] m_lobbyGroups = new LobbyGroup[NumLobbyGroups];

        /// <summary>
        /// Starts true and is updated only by OnApplicationFocus.
        /// </summary>
        private bool m_hasFocus = true;

#pragma warning restore 169, 414
        #endregion
    }
}
