/*
 * Connects game objects to Unity's UNET networking in two ways. GDObjectNetworking is a
 * NetworkBehaviour on an object with a NetworkIdentity, and wraps it in
 * GDObjectAttachedNetworkingInternal, whose network ID is read from that identity.
 * GDObjectDetachedNetworkingInternal instead holds an ID that is set by hand. The behaviour finds
 * its GDObject in Awake, runs the shared per-frame sync from LateUpdate and gets the owner entrant
 * back in OnStartClient. Incoming commands and every outgoing message call are forwarded to the
 * internal object, which does the encoding and sending.
 */
using Engine;
using UnityEngine;
using UnityEngine.Networking;

namespace GameDesign
{
    /// <summary>
    /// Networking core for objects that carry their own NetworkIdentity; the ID is read live from
    /// that identity on each access rather than cached.
    /// </summary>
    public class GDObjectAttachedNetworkingInternal : GDObjectNetworkingInternal
    {
        UnityEngine.Networking.NetworkIdentity m_networkIdentity;

        public GDObjectAttachedNetworkingInternal(GDObject obj, UnityEngine.Networking.NetworkIdentity identity) : base(obj)
        {
            m_networkIdentity = identity;
        }

        override public int NetworkID
        {
            get
            {
                // netId.Value is unsigned, and the cast to int keeps the same bits, so values
                // above int.MaxValue come out negative.
                return (int)m_networkIdentity.netId.Value;
            }
        }

        private enum ENetObjectCommand : uint
        {
            ObjectSync,
            ObjectMessage,
            ComponentMessage
        }
    }

    /// <summary>
    /// Networking core for objects with no NetworkIdentity of their own; NetworkID stays 0 until
    /// SetNetID is called.
    /// </summary>
    public class GDObjectDetachedNetworkingInternal : GDObjectNetworkingInternal
    {
        private int m_netID;

        public GDObjectDetachedNetworkingInternal(GDObject obj) : base(obj)
        {
        }

        override public int NetworkID
        {
            get
            {
                return m_netID;
            }
        }

        public void SetNetID(int netId)
        {
            m_netID = netId;
        }

        private enum ENetObjectCommand : uint
        {
            ObjectSync,
            ObjectMessage,
            ComponentMessage
        }
    }

    /// <summary>
    /// This class coordinates the replication of attributes and messages.
    /// </summary>
    [RequireComponent(typeof(UnityEngine.Networking.NetworkIdentity))]
    public class GDObjectNetworking : UnityEngine.Networking.NetworkBehaviour, IGDObjectNetworking
    {
        /// <summary>
        /// Serialized so it can be set per prefab in the inspector, and exposed read-only as
        /// SynchronizeCollisions.
        /// </summary>
        [SerializeField]
        private bool m_synchronizeCollisions;

        private GDObject m_object;
        /// <summary>
        /// Filled by GDObject.OnNetworkInitialise in OnStartClient; it is null before that, or when
        /// no GDObject was found.
        /// </summary>
        private GDEntrantObject m_ownerEntrant;

        private GDObjectNetworkingInternal m_netorkingInternal;

        public GDEntrantObject OwnerEntrant
        {
            get
            {
                return m_ownerEntrant;
            }
        }

        public bool IsNetworkActive
        {
            get
            {
                // Is false when no NetworkManager exists yet, so callers can check this offline
                // without hitting a null reference.
                return UnityEngine.Networking.NetworkManager.singleton != null && UnityEngine.Networking.NetworkManager.singleton.isNetworkActive;
            }
        }

        public bool SynchronizeCollisions
        {
            get
            {
                return m_synchronizeCollisions;
            }
        }

        public int NetworkID
        {
            get
            {
                return m_netorkingInternal.NetworkID;
            }
        }

        public void Awake()
        {
            // RequireComponent on the class guarantees the identity is present on this GameObject.
            NetworkIdentity identity = GetComponent<NetworkIdentity>();
            m_object = GetComponent<GDObject>();

            if (m_object == null)
            {
                // Hack: Wheel objects attach via child objects but don't get network IDs
                m_object = gameObject.transform.parent.GetComponent<GDObject>();
            }

            // Created in Awake, so every forwarding member below depends on Awake having already
            // run.
            m_netorkingInternal = new GDObjectAttachedNetworkingInternal(m_object, identity);
        }

        public void LateUpdate()
        {
            m_netorkingInternal.LateUpdate();
        }

        /// <summary>
        /// Called on all clients when this object spawns
        /// </summary>
        public override void OnStartClient()
        {
            base.OnStartClient();

            // The object can be null if neither this GameObject nor its parent has a GDObject; in
            // that case no owner entrant is assigned.
            if (m_object != null)
            {
                m_object.OnNetworkInitialise(this, out m_ownerEntrant);
            }
        }

        /// <summary>
        /// Entry point for commands routed to this object; commandID selects sync, object message
        /// or component message inside the internal handler.
        /// </summary>
        public void OnReceiveMessage(uint commandID, NetworkUtils.Reader reader)
        {
            m_netorkingInternal.OnReceiveMessage(commandID, reader);
        }

        #region IGDObjectNetworking Interface

        /// <summary>
        /// Each interface member forwards unchanged; the internal object checks the network state
        /// and ownership before anything is sent.
        /// </summary>
        public NetworkUtils.Writer StartComponentMessage(GDComponent component, uint messageType)
        {
            return m_netorkingInternal.StartComponentMessage(component, messageType);
        }

        public void SendToComponent(NetworkUtils.Writer writer, int channelId = Channels.DefaultReliable)
        {
            m_netorkingInternal.SendToComponent(writer, channelId);
        }

        public void SendToComponent(GDComponent component, uint messageType, int channelId = Channels.DefaultReliable)
        {
            m_netorkingInternal.SendToComponent(component, messageType, channelId);
        }

        public void SendToComponentOwner(NetworkUtils.Writer writer, int channelId = Channels.DefaultReliable)
        {
            m_netorkingInternal.SendToComponentOwner(writer, channelId);
        }

        public void SendToComponentOwner(GDComponent component, uint messageType, int channelId = Channels.DefaultReliable)
        {
            m_netorkingInternal.SendToComponentOwner(component, messageType, channelId);
        }

        public NetworkUtils.Writer StartObjectMessage(uint messageType)
        {
            return m_netorkingInternal.StartObjectMessage(messageType);
        }

        public void SendToObject(NetworkUtils.Writer writer, int channelId = Channels.DefaultReliable)
        {
            m_netorkingInternal.SendToObject(writer, channelId);
        }

        public void SendToObject(uint messageType, int channelId = Channels.DefaultReliable)
        {
            m_netorkingInternal.SendToObject(messageType, channelId);
        }

        public void SendToObjectOwner(NetworkUtils.Writer writer, int channelId = Channels.DefaultReliable)
        {
            m_netorkingInternal.SendToObjectOwner(writer, channelId);
        }

        public void SendToObjectOwner(uint messageType, int channelId = Channels.DefaultReliable)
        {
            m_netorkingInternal.SendToObjectOwner(messageType, channelId);
        }

        #endregion


        private void UNetVersion()
        {

        }

        /// <summary>
        /// Returning false tells UNET that nothing was written, so no state travels through UNET's
        /// own serialization; all replication goes through the GD messages instead.
        /// </summary>
        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            return false;
        }

        /// <summary>
        /// Matches OnSerialize: there is no UNET payload to read.
        /// </summary>
        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
        }

        private enum ENetObjectCommand : uint
        {
            ObjectSync,
            ObjectMessage,
            ComponentMessage
        }
    }
}
