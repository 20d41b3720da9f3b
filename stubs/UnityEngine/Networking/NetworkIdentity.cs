// Stand-in for the engine's UnityEngine.Networking.NetworkIdentity: marks a GameObject as
// networked. It carries the netId the server gave it, the asset id its prefab is known by, the
// scene id of a scene-placed object, whether it runs on the server and/or client, and which
// connection owns it; it starts its NetworkBehaviours as the object is spawned.
using System;
using System.Text;

namespace UnityEngine.Networking
{
    public sealed class NetworkIdentity : MonoBehaviour
    {
        [SerializeField] private NetworkSceneId m_SceneId;
        [SerializeField] internal NetworkHash128 m_AssetId;

        private NetworkInstanceId m_NetId;
        private bool m_IsClient;
        private bool m_IsServer;
        private bool m_IsLocalPlayer;
        internal NetworkConnection m_ConnectionToClient;
        internal byte[] m_SpawnData;

        public bool isClient
        {
            get { return m_IsClient; }
        }

        public bool isServer
        {
            get { return m_IsServer; }
        }

        public bool isLocalPlayer
        {
            get { return m_IsLocalPlayer; }
        }

        public NetworkInstanceId netId
        {
            get { return m_NetId; }
        }

        public NetworkHash128 assetId
        {
            get { return m_AssetId; }
        }

        public NetworkConnection connectionToClient
        {
            get { return m_ConnectionToClient; }
        }

        public void ForceSceneId(int newSceneId)
        {
            m_SceneId = new NetworkSceneId((uint)newSceneId);
        }

        internal void SetNetworkInstanceId(NetworkInstanceId newNetId)
        {
            m_NetId = newNetId;
        }

        /// <summary>
        /// The editor gives a prefab its asset id; here a prefab without one gets an id made from
        /// its name, the same on every peer.
        /// </summary>
        internal NetworkHash128 EnsureAssetId()
        {
            if (!m_AssetId.IsValid())
            {
                byte[] nameBytes = Encoding.UTF8.GetBytes(gameObject.name);
                byte[] digest = System.Security.Cryptography.MD5.HashData(nameBytes);
                m_AssetId.m_low = BitConverter.ToUInt64(digest, 0);
                m_AssetId.m_high = BitConverter.ToUInt64(digest, 8);
            }
            return m_AssetId;
        }

        private NetworkBehaviour[] Behaviours()
        {
            return GetComponents<NetworkBehaviour>();
        }

        internal void OnStartServer()
        {
            m_IsServer = true;
        }

        internal void OnStopServer()
        {
            m_IsServer = false;
        }

        internal void OnStartClient()
        {
            if (m_IsClient)
                return;
            m_IsClient = true;
            foreach (NetworkBehaviour behaviour in Behaviours())
                behaviour.OnStartClient();
        }

        internal void SetLocalPlayer()
        {
            m_IsLocalPlayer = true;
        }

        internal void OnNetworkDestroy()
        {
            foreach (NetworkBehaviour behaviour in Behaviours())
                behaviour.OnNetworkDestroy();
        }

        /// <summary>What the object's behaviours write of their state, each with its length.</summary>
        internal byte[] SerializeState(bool initialState)
        {
            NetworkWriter writer = new NetworkWriter();
            NetworkWriter part = new NetworkWriter();
            foreach (NetworkBehaviour behaviour in Behaviours())
            {
                part.SeekZero();
                behaviour.OnSerialize(part, initialState);
                writer.WriteBytesAndSize(part.ToArray(), part.Position);
            }
            return writer.ToArray();
        }

        internal void DeserializeState(byte[] state, bool initialState)
        {
            if (state == null || state.Length == 0)
                return;
            NetworkReader reader = new NetworkReader(state);
            foreach (NetworkBehaviour behaviour in Behaviours())
            {
                if (reader.Position >= reader.Length)
                    return;
                byte[] part = reader.ReadBytesAndSize();
                if (part.Length > 0)
                    behaviour.OnDeserialize(new NetworkReader(part), initialState);
            }
        }

        private void OnDestroy()
        {
            if (m_IsServer && NetworkServer.active)
                NetworkServer.OnObjectDestroyed(this);
            if (m_IsClient)
                ClientScene.OnObjectDestroyed(this);
        }
    }
}
