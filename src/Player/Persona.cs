using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;
using Engine;
using Engine.DataAccessSystem;
using Multiplayer;

namespace Player
{
    /// <summary>
    /// One player of the game: the local lead, a local guest, a computer-controlled player (NPC) or
    /// a remote player. It owns the player's data (DAOs through its DataAccessManager), its input
    /// and its binding to the network proxy that carries it in a network session. PersonaManager
    /// creates and updates every persona.
    /// </summary>
    public class Persona
    {
        /// <summary>
        /// Message ids of the individual persona updates (see MMNetworkManager): the data shared by
        /// the persona's owner, and the data the host authors.
        /// </summary>
        private const short c_networkSharedUpdateMsg = 57;
        private const short c_networkAuthoredUpdateMsg = 58;

        private static uint s_nextPersonaId = 1;

        public Persona(PlatformID platformId, bool isLocal, int npcDescriptionIndex, bool isNpc)
        {
            m_personaId = s_nextPersonaId++;
            m_platformId = platformId;
            m_isLocal = isLocal;
            m_isNpc = isNpc;
            m_npcDescriptionIndex = npcDescriptionIndex;

            if (m_isLocal)
            {
                m_inputCollector = new InputCollector();
            }

            CreateDataManager(ComputeOwnerType());
        }

        /// <summary>
        /// A copy kept for the results flow, when the network session behind the original has been
        /// shut down: same ids and flags, and a copy of the original's DAO values.
        /// </summary>
        public Persona(Persona source)
        {
            m_personaId = source.m_personaId;
            m_platformId = source.m_platformId;
            m_isLocal = source.m_isLocal;
            m_isNpc = source.m_isNpc;
            m_isLead = source.m_isLead;
            m_npcDescriptionIndex = source.m_npcDescriptionIndex;
            m_networkInstanceId = source.m_networkInstanceId;
            m_playerControllerId = source.m_playerControllerId;
            m_inputCollector = source.m_inputCollector;
            m_cloudLoaded = source.m_cloudLoaded;

            CreateDataManager(DataOwnerType.PersonaClone);

            List<DataAccessObject> sourceDAOs = source.m_dataManager.DataAccessList;
            for (int i = 0; i < sourceDAOs.Count; ++i)
            {
                DataAccessObject copy = m_dataManager.GetDAOFromType(sourceDAOs[i].GetType());
                foreach (FieldInfo field in sourceDAOs[i].FieldInfos)
                {
                    field.SetValue(copy, field.GetValue(sourceDAOs[i]));
                }
            }
        }

        #region Identity
        public uint PersonaID
        {
            get { return m_personaId; }
        }

        public PlatformID PlatformID
        {
            get { return m_platformId; }
        }

        public string GetPlatformId()
        {
            return m_platformId.Value;
        }

        /// <summary>
        /// The index of the computer player description that names an NPC (or a guest), -1 for
        /// none.
        /// </summary>
        public int NpcDescriptionIndex
        {
            get { return m_npcDescriptionIndex; }
        }

        public bool IsLocal
        {
            get { return m_isLocal; }
        }

        public bool IsNPC
        {
            get { return m_isNpc; }
        }

        public bool IsLocalLead
        {
            get { return m_isLocal && m_isLead; }
        }

        /// <summary>
        /// A local human player that is not the lead (signed in on another pad).
        /// </summary>
        public bool IsGuest
        {
            get { return m_isLocal && !m_isLead && !m_isNpc; }
        }

        /// <summary>
        /// The display name, as the lobby data keeps it (shortened past its maximum length).
        /// </summary>
        public string GetName()
        {
            return GetDAO<DAOLobby>().m_truncatedName;
        }

        public int LobbyIndex
        {
            get { return GetDAO<DAOLobby>().LobbyIndex; }
        }

        /// <summary>
        /// The colour of this player's local slot: the UI's local colour for its lobby index, the
        /// last colour for indices past the table.
        /// </summary>
        public Color GetColorFromGameModeProperties()
        {
            Engine.UI.ColorArray colours = global::UI.GameUiModule.Instance().UIProperties.LocalColors;
            int index = Mathf.Clamp(LobbyIndex, 0, colours.Length - 1);
            return colours[index];
        }

        public DateTime LastVoiceDataReceivedTime
        {
            get { return m_lastVoiceDataReceivedTime; }
            set { m_lastVoiceDataReceivedTime = value; }
        }

        public void SetLead(bool isLead)
        {
            if (m_isLead == isLead)
            {
                return;
            }

            m_isLead = isLead;

            // The lead owns the saved (cloud) and server data, so its data manager is built anew
            // with those data objects.
            DataOwnerType ownerType = ComputeOwnerType();
            if (m_dataManager.OwnerType != ownerType)
            {
                m_dataManager.Shutdown();
                CreateDataManager(ownerType);
            }
        }
        #endregion

        #region Data
        public DataAccessManager DataManager
        {
            get { return m_dataManager; }
        }

        public T GetDAO<T>() where T : DataAccessObject, new()
        {
            return m_dataManager.GetDAO<T>();
        }

        /// <summary>
        /// True once the saved data has been read; a persona with no saved data has nothing to wait
        /// for.
        /// </summary>
        public bool CloudLoaded
        {
            get { return m_cloudLoaded || m_dataManager.DataObjectArray[(int)DataObjectTypes.Cloud] == null; }
        }

        /// <summary>
        /// True for a local persona, whose network shared data is its own; for a remote one, once
        /// its network shared data has been read from the session at least once.
        /// </summary>
        public bool NetworkedSharedReadOnce
        {
            get { return m_isLocal || m_networkedSharedReadOnce; }
        }

        public void TriggerCloudLoad()
        {
            m_cloudLoaded = false;
            m_dataManager.Read(DataAccessPropertyFlags.CloudAuthored, false, false, true);
        }

        public void TriggerCloudSave()
        {
            m_dataManager.Write(DataAccessPropertyFlags.CloudAuthored, true);
        }

        /// <summary>
        /// Reads the platform data (name, avatar, achievements). An NPC (or guest) takes them from
        /// its computer player description.
        /// </summary>
        public void TriggerPlatformLoad()
        {
            DOPlatformNPC npcPlatform = m_dataManager.DataObjectArray[(int)DataObjectTypes.Platform] as DOPlatformNPC;
            if (npcPlatform != null)
            {
                npcPlatform.SetCurrentID(m_npcDescriptionIndex);
            }

            m_dataManager.Read(DataAccessPropertyFlags.Platform, true, true, true);
        }

        /// <summary>
        /// Sends the signal data for the given flags when it is out of sync, or always when forced.
        /// </summary>
        public void TriggerSignalSync(DataAccessPropertyFlags flags, bool force)
        {
            if (force || !m_dataManager.ComputeSyncStatus(flags, true))
            {
                m_dataManager.Write(flags, true);
            }
        }

        /// <summary>
        /// Publishes this persona's network data to the session: the data its owner shares, and on
        /// the host the data the host authors.
        /// </summary>
        public void TriggerNetworkSync()
        {
            if (m_networkProxy == null)
            {
                return;
            }

            if (m_isLocal)
            {
                SendNetworkedData(DataAccessPropertyFlags.NetworkShared, DataObjectTypes.NetworkShared, c_networkSharedUpdateMsg);
            }

            if (MMNetworkManager.IsHost)
            {
                SendNetworkedData(DataAccessPropertyFlags.NetworkAuthored, DataObjectTypes.NetworkAuthored, c_networkAuthoredUpdateMsg);
            }
        }

        private void SendNetworkedData(DataAccessPropertyFlags flags, DataObjectTypes dataObjectType, short msgType)
        {
            if (!m_dataManager.ComputeSyncStatus(flags, true))
            {
                m_dataManager.Write(flags, true);
            }

            DONetworked netDao = m_dataManager.DataObjectArray[(int)dataObjectType] as DONetworked;
            if (netDao == null || !netDao.IsNewWriterDifferentThanPreviousWriter())
            {
                return;
            }

            if (NetworkServer.active)
            {
                MMNetworkProxy.SendToAllButHost(msgType, netDao.NetworkDataBlob);
            }
            else if (ClientScene.readyConnection != null)
            {
                ClientScene.readyConnection.Send(msgType, netDao.NetworkDataBlob);
            }

            netDao.ValidateSending();
        }
        #endregion

        #region Network
        public MMNetworkProxy NetworkProxy
        {
            get { return m_networkProxy; }
        }

        public NetworkInstanceId NetworkInstanceId
        {
            get { return m_networkInstanceId; }
        }

        public short PlayerControllerId
        {
            get { return m_playerControllerId; }
        }

        /// <summary>
        /// The host of the session is the persona whose lobby data says so.
        /// </summary>
        public bool IsNetworkHost
        {
            get { return GetDAO<DAOLobby>().IsHost; }
        }

        /// <summary>
        /// True when the network proxy of this persona went away during the session.
        /// </summary>
        public bool LostConnection
        {
            get { return m_lostConnection; }
        }

        public void BindToNetworkProxy(MMNetworkProxy networkProxy)
        {
            m_networkProxy = networkProxy;
            m_networkInstanceId = networkProxy.netId;
            m_playerControllerId = networkProxy.PersonaCreationParams.m_playerControllerId;
            m_lostConnection = false;
            networkProxy.BoundPersona = this;
        }

        /// <summary>
        /// Called by the bound proxy when it is destroyed: the persona has lost its connection.
        /// </summary>
        public void OnNetworkProxyDestroyed(MMNetworkProxy networkProxy)
        {
            if (m_networkProxy != networkProxy)
            {
                return;
            }

            m_networkProxy = null;
            m_networkInstanceId = NetworkInstanceId.Invalid;
            m_lostConnection = true;
        }

        /// <summary>
        /// Forgets the network binding that an ended session left. A persona whose proxy is
        /// spawned in the running session keeps it: a member joins the lobby after its proxy is
        /// bound.
        /// </summary>
        public void ResetConnectionInfo()
        {
            if (m_networkProxy != null && PersonaManager.GetProxyForID(m_networkInstanceId) == m_networkProxy)
            {
                return;
            }

            if (m_networkProxy != null && m_networkProxy.BoundPersona == this)
            {
                m_networkProxy.BoundPersona = null;
            }

            m_networkProxy = null;
            m_networkInstanceId = NetworkInstanceId.Invalid;
            m_playerControllerId = -1;
            m_lostConnection = false;
        }

        /// <summary>
        /// Makes this persona (a remote player who left) a computer player owned by this machine,
        /// under a new platform id and player controller; its data is kept.
        /// </summary>
        public void ConvertPersonaToLocallyOwnedNPC(short playerControllerId, PlatformID newPlatformId, bool netSyncMutation)
        {
            ResetConnectionInfo();

            m_platformId = newPlatformId;
            m_playerControllerId = playerControllerId;
            m_isLocal = true;
            m_isNpc = true;
            m_isLead = false;
            m_dataManager.OwnerType = DataOwnerType.PersonaNPC;

            if (netSyncMutation)
            {
                GetDAO<DAOLobby>().MarkAsDesync(DataAccessPropertyFlags.All);
            }
        }
        #endregion

        #region Input
        public InputCollector InputCollector
        {
            get { return m_inputCollector; }
        }

        /// <summary>
        /// The input this persona used last: the one set from the front end, else the last one its
        /// collector saw.
        /// </summary>
        public InputProvider LastInput
        {
            get { return m_lastValidInput; }
        }

        public void SetLastValidInput(InputProvider inputProvider)
        {
            m_lastValidInput = inputProvider;
        }

        public void SetLastValidInputToNull()
        {
            m_lastValidInput = null;
        }

        /// <summary>
        /// Single player input takes every provider given; multiplayer input only the persona's own
        /// (local) providers.
        /// </summary>
        public void AddInputProvider(InputProvider inputProvider, GameInputModule.eInputType inputType)
        {
            if (inputType == GameInputModule.eInputType.SinglePlayer)
            {
                m_inputCollector.AddInputProvider(inputProvider, false);
            }
            else
            {
                m_inputCollector.AddLocalInputProvider(inputProvider, true);
            }

            if (m_lastValidInput == null)
            {
                m_lastValidInput = inputProvider;
            }
        }

        public void RemoveInputProvider(InputProvider inputProvider, GameInputModule.eInputType inputType)
        {
            if (inputType == GameInputModule.eInputType.SinglePlayer)
            {
                m_inputCollector.RemoveInputProvider(inputProvider);
            }
            else
            {
                m_inputCollector.RemoveLocalInputProvider(inputProvider);
            }

            if (m_lastValidInput == inputProvider)
            {
                m_lastValidInput = null;
            }
        }

        public int GetNumProviders(GameInputModule.eInputType inputType)
        {
            if (inputType == GameInputModule.eInputType.SinglePlayer)
            {
                return m_inputCollector.GetInputProviders().Count;
            }
            return m_inputCollector.GetLocalInputProviders().Count;
        }

        /// <summary>
        /// Gives the persona's pads a rumble player.
        /// </summary>
        public void SetupInputEffects()
        {
            if (m_inputCollector != null && !m_isNpc && m_padRumblePlayer == null)
            {
                m_padRumblePlayer = new Game.PadRumbleEffectPlayer();
                m_inputCollector.SetEffectPlayer(m_padRumblePlayer);
            }
        }

        public void SetPadRumbleActive(bool active)
        {
            if (m_padRumblePlayer != null)
            {
                m_padRumblePlayer.SetActive(active);
            }
        }
        #endregion

        #region Lifetime
        public void Update()
        {
            if (m_inputCollector == null)
            {
                return;
            }

            // The pads map their buttons with the layout the player chose in the options.
            m_inputCollector.SetMappingId(GetDAO<DAOPlayerOptions>().joypadConfigurationID);

            // Single player reads every provider the persona holds, multiplayer only its own.
            bool singlePlayer = GameInputModule.Instance().GetInputType() == GameInputModule.eInputType.SinglePlayer;
            m_inputCollector.Update(singlePlayer);

            // The device last used on the machine becomes this persona's last input when it is one
            // of the persona's own.
            InputProvider lastProvider = GameInputModule.Instance().LastValidInputProvider;
            if (lastProvider != null && lastProvider != m_lastValidInput &&
                (singlePlayer ? m_inputCollector.HasInputProvider(lastProvider) : m_inputCollector.HasLocalInputProvider(lastProvider)))
            {
                m_lastValidInput = lastProvider;
            }
        }

        public void OnDestroy()
        {
            ResetConnectionInfo();
            m_dataManager.Shutdown();
        }

        private DataOwnerType ComputeOwnerType()
        {
            if (m_isNpc)
            {
                return DataOwnerType.PersonaNPC;
            }
            if (!m_isLocal)
            {
                return DataOwnerType.Persona;
            }
            return m_isLead ? DataOwnerType.PersonaLeadPlayer : DataOwnerType.PersonaGuest;
        }

        private void CreateDataManager(DataOwnerType ownerType)
        {
            m_dataManager = new DataAccessManager(ownerType, GetPlatformId, GetNetId, GetAuthority, GetPlatformId);
            m_dataManager.RegisterToEvents(DataObjectTypes.Cloud, OnCloudEvent);
            m_dataManager.RegisterToEvents(DataObjectTypes.NetworkShared, OnNetworkSharedEvent);
            m_dataManager.Initialise();
        }

        private uint GetNetId()
        {
            return m_networkInstanceId.Value;
        }

        /// <summary>
        /// A persona is the authority over its data on the machine that owns it.
        /// </summary>
        private bool GetAuthority()
        {
            return m_isLocal;
        }

        private void OnCloudEvent(DataObject.DataObjectEvent e, bool withSuccess)
        {
            if (e == DataObject.DataObjectEvent.ReadFinish)
            {
                // The saved values are pushed into the DAOs once they have been read.
                if (withSuccess)
                {
                    m_dataManager.Read(DataAccessPropertyFlags.CloudAuthored, true, true, false);
                }
                m_cloudLoaded = true;
            }
        }

        private void OnNetworkSharedEvent(DataObject.DataObjectEvent e, bool withSuccess)
        {
            if (e == DataObject.DataObjectEvent.ReadFinish && withSuccess)
            {
                m_networkedSharedReadOnce = true;
            }
        }
        #endregion

        private uint m_personaId;
        private PlatformID m_platformId;
        private bool m_isLocal;
        private bool m_isNpc;
        private bool m_isLead;
        private int m_npcDescriptionIndex;

        private DataAccessManager m_dataManager;
        private bool m_cloudLoaded;
        private bool m_networkedSharedReadOnce;

        private MMNetworkProxy m_networkProxy;
        private NetworkInstanceId m_networkInstanceId = NetworkInstanceId.Invalid;
        private short m_playerControllerId = -1;
        private bool m_lostConnection;

        private InputCollector m_inputCollector;
        private InputProvider m_lastValidInput;
        private IInputEffectPlayer m_padRumblePlayer;

        private DateTime m_lastVoiceDataReceivedTime;
    }
}
