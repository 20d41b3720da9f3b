// Stand-in for the engine's UnityEngine.Networking.NetworkBehaviour: a script on a networked
// object. It answers from the object's NetworkIdentity and is told when the object starts on the
// server, on a client and as the local player.
namespace UnityEngine.Networking
{
    [RequireComponent(typeof(NetworkIdentity))]
    public class NetworkBehaviour : MonoBehaviour
    {
        private NetworkIdentity m_MyView;

        private NetworkIdentity myView
        {
            get
            {
                if (m_MyView == null)
                    m_MyView = GetComponent<NetworkIdentity>();
                return m_MyView;
            }
        }

        public bool isLocalPlayer
        {
            get { return myView != null && myView.isLocalPlayer; }
        }

        public NetworkInstanceId netId
        {
            get { return myView == null ? NetworkInstanceId.Invalid : myView.netId; }
        }

        public NetworkConnection connectionToClient
        {
            get { return myView == null ? null : myView.connectionToClient; }
        }

        public virtual void OnStartServer()
        {
        }

        public virtual void OnStartClient()
        {
        }

        public virtual void OnStartLocalPlayer()
        {
        }

        public virtual void OnStartAuthority()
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
