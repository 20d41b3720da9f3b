/*
 * Creates one entrant object per game-lobby member and tracks the live entrants and the local lead
 * entrant. Initialise must run first: it clears teams, caches the common vehicle properties,
 * registers the entrant prefab with spawn handlers, and creates the reusable network writer and
 * reader. With no network active, StartEntrantSpawning spawns entrants directly. On a network
 * server it also serialises an EntrantSpawnData for NetworkServer.Spawn, and clients rebuild the
 * entrant from those bytes in OnEntrantSpawn. UpdateEntrantSpawningStatus raises
 * OnAllEntrantsSpawned once the entrant count matches the lobby.
 */
using Engine;
using GameDesign;
using Player;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Gameplay
{
    /// <summary>
    /// The data a receiver needs to rebuild an entrant: the owner's platform ID, used to find the
    /// persona, and the team when teams are enabled.
    /// </summary>
    public struct EntrantSpawnData
    {
        public string PlatformId
        {
            get { return m_platformId; }
            set { m_platformId = value; }
        }

        public bool TeamsEnabled
        {
            get { return m_teamsEnabled; }
            set { m_teamsEnabled = value; }
        }

        public TeamManager.TeamID TeamId
        {
            get { return m_teamId; }
            set { m_teamId = value; }
        }

        /// <summary>
        /// The field order is the wire format, and Deserialise reads the same three fields in the
        /// same order. The team id is written even when teams are disabled, as whatever value it
        /// holds.
        /// </summary>
        public void Serialise(NetworkUtils.Writer writer)
        {
            writer.Write(m_teamsEnabled);
            writer.WritePackedUInt32((uint)m_teamId);
            writer.Write(m_platformId);
        }

        public void Deserialise(NetworkUtils.Reader reader)
        {
            m_teamsEnabled = reader.ReadBoolean();
            m_teamId = (TeamManager.TeamID)reader.ReadPackedUInt32();
            m_platformId = reader.ReadString();
        }

        private string m_platformId;
        private bool m_teamsEnabled;
        private TeamManager.TeamID m_teamId;
    }

    public class EntrantSystem : GameSubsystem
    {
        public delegate void OnAllEntrantsSpawnedDelegate();

        /// <summary>
        /// Sets the singleton and restarts the name counter; Initialise is still needed before
        /// spawning.
        /// </summary>
        public EntrantSystem()
        { 
            s_instance = this;
            m_entrantUID = 0;
        }

        public event OnAllEntrantsSpawnedDelegate OnAllEntrantsSpawned
        {
            add { m_onAllEntrantsSpawnedDelegate += value; }
            remove { m_onAllEntrantsSpawnedDelegate -= value; }
        }
        
        public static EntrantSystem Instance() { return s_instance; }
        /// <summary>
        /// Destroys the entrant objects and drops the list, so GetEntrantCount then reports 0. Also
        /// unregisters the prefab that Initialise registered.
        /// </summary>
        public override void OnDestroy() 
        {
            DestroyAllGameEntrants();
            m_entrants = null;
            s_instance = null;
	        ClientScene.UnregisterPrefab(m_properties.EntrantPrefab);
        }

        public GDEntrantObject LocalLeadEntrant
        { 
            get { return m_localLeadEntrant; }
        }

        public int GetEntrantCount()
        {
            return m_entrants != null ? m_entrants.Count : 0;
        }

        /// <summary>
        /// Returns null only when the list is missing; the index range is not checked.
        /// </summary>
        public GDEntrantObject GetEntrant(int i)
        {
            return m_entrants != null ? m_entrants[i] : null;
        }

        public GDEntrantObject GetEntrantForPersona(Player.Persona persona)
        {
            for(int i = 0; i < m_entrants.Count; ++i)
            {
                if(m_entrants[i].Persona == persona)
                {
                    return m_entrants[i];
                }
            }

            return null;
        }

        public GDEntrantObject GetLeadEntrant()
        { 
            return m_localLeadEntrant;
        }
        
        /// <summary>
        /// On a client of an active network this loop spawns nothing; its entrants arrive through
        /// OnEntrantSpawn instead.
        /// </summary>
        public void StartEntrantSpawning()
        {
            bool isNetworkActive = NetworkManager.singleton.isNetworkActive;

            bool bTeamGame = LevelLoadingContext.Instance().TeamsEnabled;

            PersonaManager personaManager = PersonaManager.Instance();
            GameLobbyGroup lobbyGroup = personaManager.GameLobby;

            int playerCount = lobbyGroup.MemberCount;
            for (int iCurrPlayer = 0; iCurrPlayer < playerCount; ++iCurrPlayer)
            {
                Persona lobbyMemberPersona = lobbyGroup.GetMemberByArrayIndex(iCurrPlayer);

                DAOLobby lobbyDao = lobbyMemberPersona.GetDAO<DAOLobby>();

                EntrantSpawnData spawnData = new EntrantSpawnData();
                spawnData.PlatformId = lobbyMemberPersona.PlatformID.ToString();
                spawnData.TeamsEnabled = bTeamGame;
                if (bTeamGame)
                {
                    spawnData.TeamId = lobbyDao.TeamChoice;
                }

                if (isNetworkActive)
                {
                    if (NetworkServer.active)
                    {
                        GDEntrantObject entrant = SpawnEntrantWithSpawnData(ref spawnData);

                        // The writer is shared, so it is cleared before each entrant's bytes are
                        // written.
                        m_writer.Clear();
                        spawnData.Serialise(m_writer);
                        byte[] spawnDataBytes = m_writer.ToArray();

                        // tells any client to spawn it; if a client has joined later, it will receive the spawn info to spawn it themselves
                        NetworkServer.Spawn(entrant.GameObject, spawnDataBytes);
                    }
                }
                else
                {
                    SpawnEntrantWithSpawnData(ref spawnData);
                }
            }
        }
        

        /// <summary>
        /// Fires the event on the first call where the entrant count exactly equals the lobby
        /// member count. Later calls do nothing because the flag stays set.
        /// </summary>
        public void UpdateEntrantSpawningStatus()
        {
            if (m_areAllEntrantsSpawned == false)
            {
                PersonaManager personaManager = PersonaManager.Instance();

                GameLobbyGroup lobbyGroup = personaManager.GameLobby;

                int desiredCount = lobbyGroup.MemberCount;
                if (m_entrants.Count == desiredCount)
                {
                    if (m_onAllEntrantsSpawnedDelegate != null)
                    {
                        m_onAllEntrantsSpawnedDelegate();
                    }
                    m_areAllEntrantsSpawned = true;
                }
            }
        }

        public bool AreAllEntrantsSpawned()
        {
            return m_areAllEntrantsSpawned;
        }

        public override void Initialise()
        {
            if (m_entrants == null)
            {
                m_entrants = new List<GDEntrantObject>();
            }

            TeamManager teamManager = TeamManager.Instance();

            teamManager.ClearTeams();

            m_localLeadEntrant = null;

            m_properties = VehicleLoaderModule.Instance().CommonVehiclePropertiesCache;
            ClientScene.RegisterPrefab(m_properties.EntrantPrefab, OnEntrantSpawn, OnEntrantDespawn);

            m_writer = new NetworkUtils.Writer();
            m_reader = new NetworkUtils.Reader();
        }

        /// <summary>
        /// Names carry a running counter: the first entrant for a persona named X becomes "Entrant0
        /// (X)". The entrant is added to the list and to its team, and recorded as lead if its
        /// persona is the local lead; a later local-lead persona replaces an earlier one.
        /// </summary>
        private GDEntrantObject SpawnEntrant(GameObject rootPrefab, Persona persona, Team team)
        {
            string entrantName = String.Format("Entrant{0} ({1})", m_entrantUID++, persona.GetName());
            GameObject entrantObject = CreateEntrantObject(entrantName, rootPrefab);
            GDEntrantObject entrant = entrantObject.GetComponent<GDEntrantObject>();
            entrant.Initialise(persona, team);
            m_entrants.Add(entrant);

            if (team != null)
            {
                team.Add(entrant);
            }

            if (persona.IsLocalLead)
            {
                m_localLeadEntrant = entrant;
            }

            return entrant;
        }

        public void DestroyAllGameEntrants()
        {
            for (int iCurEntrant = 0; iCurEntrant < m_entrants.Count; ++iCurEntrant)
            {
                // The bool test on the component is false for entries already destroyed, so only
                // live objects are destroyed. Each slot is nulled before the list is cleared.
                if (m_entrants[iCurEntrant])
                {
                    UnityEngine.Object.Destroy(m_entrants[iCurEntrant].GameObject);
                }

                m_entrants[iCurEntrant] = null;
            }

            m_entrants.Clear();
        }

        /// <summary>
        /// Instantiation is bracketed by the level manager's begin and end calls, and places the
        /// object at the origin with no rotation.
        /// </summary>
        public GameObject CreateEntrantObject(string entrantName, GameObject rootPrefab)
        {
            LevelManager levelManager = LevelManager.Instance();
            levelManager.BeginAddGameObjectsToLevel();

            //Instantiate the object into existance, this will include all firstpass gameplay components but will not initialise them yet
            ///////////////////////////////////////////////////////////////////
            GameObject gameObject = (GameObject)UnityEngine.Object.Instantiate(rootPrefab, Vector3.zero, Quaternion.identity);
            gameObject.name = entrantName;
            ///////////////////////////////////////////////////////////////////

            levelManager.EndAddGameObjectsToLevel();

            return gameObject;
        }

        /// <summary>
        /// Client-side spawn handler. It ignores the position and asset id, decodes the server's
        /// bytes with the shared reader, and builds the entrant the same way the server does.
        /// </summary>
        private GameObject OnEntrantSpawn(Vector3 position, NetworkHash128 assetId, byte[] spawnDataBytes)
        {
            EntrantSpawnData spawnData = new EntrantSpawnData();
            
            m_reader.Replace(spawnDataBytes);
            spawnData.Deserialise(m_reader);
            GDEntrantObject entrant = SpawnEntrantWithSpawnData(ref spawnData);
            return entrant.GameObject;
        }

        /// <summary>
        /// Despawn does nothing here, so a despawned entrant stays in m_entrants until
        /// DestroyAllGameEntrants.
        /// </summary>
        private void OnEntrantDespawn(GameObject spawned) 
        {
        }

        /// <summary>
        /// Resolves the persona by platform ID, and the team only when teams are enabled, so an
        /// entrant without teams gets a null team.
        /// </summary>
        private GDEntrantObject SpawnEntrantWithSpawnData(ref EntrantSpawnData spawnData)
        {
            PersonaManager personaManager = PersonaManager.Instance();

            Persona persona = personaManager.GetPersonaFromPlatformId(spawnData.PlatformId);

            Team team = null;
            if (spawnData.TeamsEnabled)
            {
                team = TeamManager.Instance().GetTeam(spawnData.TeamId);
            }
            
            GDEntrantObject entrant = SpawnEntrant(m_properties.EntrantPrefab, persona, team);
            
            return entrant;
        }

        private static EntrantSystem s_instance;

        private CommonVehicleProperties m_properties;
        /// <summary>
        /// Stays true once UpdateEntrantSpawningStatus sets it.
        /// </summary>
        private bool m_areAllEntrantsSpawned = false;

        private List<GDEntrantObject> m_entrants;
        private GDEntrantObject m_localLeadEntrant;
        private int m_entrantUID;

        private OnAllEntrantsSpawnedDelegate m_onAllEntrantsSpawnedDelegate;

        private NetworkUtils.Writer m_writer;
        private NetworkUtils.Reader m_reader;
    }
}
