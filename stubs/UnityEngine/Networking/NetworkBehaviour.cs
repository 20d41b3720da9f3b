// Stand-in for the engine's UnityEngine.Networking.NetworkBehaviour: a script on a networked
// object. It answers from the object's NetworkIdentity and is told when the object starts on a
// client and when it goes.
namespace UnityEngine.Networking
{
    [RequireComponent(typeof(NetworkIdentity))]
    public class NetworkBehaviour : MonoBehaviour
    {
        private NetworkIdentity m_identity;

        private NetworkIdentity Identity
        {
            get
            {
                if (m_identity == null)
                    m_identity = GetComponent<NetworkIdentity>();
                return m_identity;
            }
        }

        public bool isLocalPlayer
        {
            get { return Identity != null && Identity.isLocalPlayer; }
        }

        public NetworkInstanceId netId
        {
            get { return Identity == null ? NetworkInstanceId.Invalid : Identity.netId; }
        }

        public NetworkConnection connectionToClient
        {
            get { return Identity == null ? null : Identity.connectionToClient; }
        }

        public virtual void OnStartClient()
        {
        }

        public virtual void OnNetworkDestroy()
        {
        }

        /// <summary>Writes the state to send; true when it wrote anything.</summary>
        public virtual bool OnSerialize(NetworkWriter writer, bool initialState)
        {
            return false;
        }

        public virtual void OnDeserialize(NetworkReader reader, bool initialState)
        {
        }
    }
}
