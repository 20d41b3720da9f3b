/*
 * Gives vehicles and deployables the same networking interface as GDObjectNetworking, without
 * needing a UNET NetworkIdentity. The component finds its GDObject in Awake and wraps it in
 * GDObjectDetachedNetworkingInternal. The spawning code must then call
 * InitialiseSpawnedDeployableNetworking with the network ID, which also gets the owner entrant
 * back from the object. Per-frame sync, incoming commands and all outgoing messages are forwarded
 * to the internal object.
 */
using Engine;
using UnityEngine;
using UnityEngine.Networking;

namespace GameDesign
{
    /// <summary>
    /// This class coordinates the replication of attributes and messages.
    /// </summary>
    public class GDVehicleAndDeployableNetworking : MonoBehaviour, IGDObjectNetworking
    {
        /// <summary>
        /// Serialized for setting in the inspector, and exposed read-only as SynchronizeCollisions.
        /// </summary>
        [SerializeField]
        private bool m_synchronizeCollisions;

        /// <summary>
        /// Stays null unless InitialiseSpawnedDeployableNetworking runs while the network is active
        /// and a GDObject was found.
        /// </summary>
        private GDEntrantObject m_ownerEntrant;

        private GDObject m_object;

        private GDObjectDetachedNetworkingInternal m_netorkingInternal;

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
                // Returns 0 until InitialiseSpawnedDeployableNetworking sets the ID.
                return m_netorkingInternal.NetworkID;
            }
        }

        public void Awake()
        {
            m_object = GetComponent<GDObject>();

            if (m_object == null)
            {
                // Hack: Wheel objects attach via child objects but don't get network IDs
                m_object = gameObject.transform.parent.GetComponent<GDObject>();
            }

            // Kept as the detached type so that SetNetID is reachable; the ID is supplied later
            // rather than read from an identity.
            m_netorkingInternal = new GDObjectDetachedNetworkingInternal(m_object);
        }

        public void LateUpdate()
        {
            // Runs from the first frame, even before the network ID is set; syncing only starts
            // once the network is active and the object is locally controlled.
            m_netorkingInternal.LateUpdate();
        }

        public void InitialiseSpawnedDeployableNetworking(int netID)
        {
            // The ID is stored whether or not the network is active; only the owner lookup below
            // depends on the network state.
            m_netorkingInternal.SetNetID(netID);

            if (IsNetworkActive && m_object != null)
            {
                    m_object.OnNetworkInitialise(this, out m_ownerEntrant);
            }
        }

        public void OnReceiveMessage(uint commandID, NetworkUtils.Reader reader)
        {
            // commandID is the sync, object message or component message value chosen by the
            // sender.
            m_netorkingInternal.OnReceiveMessage(commandID, reader);
        }

        #region IGDObjectNetworking Interface

        /// <summary>
        /// Every interface member forwards unchanged; the internal object checks the network state
        /// and ownership before sending.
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

        /// <summary>
        /// Uses the same 0, 1 and 2 command values as the internal class.
        /// </summary>
        private enum ENetObjectCommand : uint
        {
            ObjectSync,
            ObjectMessage,
            ComponentMessage
        }
    }
}
