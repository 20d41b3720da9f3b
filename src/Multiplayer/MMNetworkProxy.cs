using UnityEngine.Networking;
using Player;

namespace Multiplayer
{
    /// <summary>
    /// The network player object of one persona in a network session. The owner of the persona adds
    /// it with ClientScene.AddPlayer and its creation parameters; the server reads them in
    /// ServerInitialise and every peer gets them with the object, so each peer can bind the proxy to
    /// the matching persona (GameLobbyGroup.OnNewNetworkProxy).
    /// </summary>
    public class MMNetworkProxy : NetworkBehaviour
    {
        /// <summary>
        /// Who the proxy stands for: the persona's platform id (and the one it had before a
        /// mutation), the lead of the machine that owns it, its computer player description (-1 for
        /// a human) and its player controller on that machine.
        /// </summary>
        public class CreationParams : MessageBase
        {
            public string m_newPlatformId;
            public string m_oldPlatformId;
            public string m_parentPlatformId;
            public int m_npcDescriptionIndex = -1;
            public short m_playerControllerId = -1;

            public override void Serialize(NetworkWriter writer)
            {
                writer.Write(m_newPlatformId ?? string.Empty);
                writer.Write(m_oldPlatformId ?? string.Empty);
                writer.Write(m_parentPlatformId ?? string.Empty);
                writer.Write(m_npcDescriptionIndex);
                writer.Write(m_playerControllerId);
            }

            public override void Deserialize(NetworkReader reader)
            {
                m_newPlatformId = reader.ReadString();
                m_oldPlatformId = reader.ReadString();
                m_parentPlatformId = reader.ReadString();
                m_npcDescriptionIndex = reader.ReadInt32();
                m_playerControllerId = reader.ReadInt16();
            }
        }

        private CreationParams m_creationParams = new CreationParams();
        private Persona m_boundPersona;

        /// <summary>
        /// The creation message for the persona's proxy. originalPlatformId names the persona's
        /// platform id before a mutation, null when it has not changed.
        /// </summary>
        public static CreationParams GetCreationMessageToSend(Persona persona, short playerControllerId, PlatformID originalPlatformId = null)
        {
            CreationParams creationParams = new CreationParams();
            creationParams.m_newPlatformId = persona.PlatformID.Value;
            creationParams.m_oldPlatformId = (originalPlatformId != null) ? originalPlatformId.Value : persona.PlatformID.Value;
            creationParams.m_parentPlatformId = PersonaManager.Instance().LocalLeadPersona.PlatformID.Value;
            creationParams.m_npcDescriptionIndex = persona.IsNPC ? persona.NpcDescriptionIndex : -1;
            creationParams.m_playerControllerId = playerControllerId;
            return creationParams;
        }

        /// <summary>
        /// Sends the message from the server to every client but the host's own.
        /// </summary>
        public static void SendToAllButHost(short msgType, MessageBase msg)
        {
            NetworkConnection localConnection = (NetworkServer.localConnections.Count > 0) ? NetworkServer.localConnections[0] : null;
            int numConnections = NetworkServer.connections.Count;
            for (int i = 0; i < numConnections; ++i)
            {
                NetworkConnection conn = NetworkServer.connections[i];
                if (conn != null && conn != localConnection)
                {
                    conn.Send(msgType, msg);
                }
            }
        }

        public CreationParams PersonaCreationParams
        {
            get { return m_creationParams; }
        }

        public Persona BoundPersona
        {
            get { return m_boundPersona; }
            set { m_boundPersona = value; }
        }

        public int NpcDescriptionIndex
        {
            get { return m_creationParams.m_npcDescriptionIndex; }
        }

        public string ParentPlatformID
        {
            get { return m_creationParams.m_parentPlatformId; }
        }

        /// <summary>
        /// Reads the creation parameters sent with AddPlayer, on the server.
        /// </summary>
        public void ServerInitialise(short playerControllerId, NetworkReader extraMessageReader)
        {
            m_creationParams.Deserialize(extraMessageReader);
            m_creationParams.m_playerControllerId = playerControllerId;
        }

        public override bool OnSerialize(NetworkWriter writer, bool initialState)
        {
            if (initialState)
            {
                m_creationParams.Serialize(writer);
            }
            return initialState;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            if (initialState)
            {
                m_creationParams.Deserialize(reader);
            }
        }

        /// <summary>
        /// Each peer hands the new proxy to the game lobby, which binds it to its persona.
        /// </summary>
        public override void OnStartClient()
        {
            PersonaManager personaManager = PersonaManager.Instance();
            if (personaManager != null && personaManager.GameLobby != null)
            {
                personaManager.GameLobby.OnNewNetworkProxy(this);
            }
        }

        public override void OnNetworkDestroy()
        {
            if (m_boundPersona != null)
            {
                m_boundPersona.OnNetworkProxyDestroyed(this);
                m_boundPersona = null;
            }
        }
    }
}
