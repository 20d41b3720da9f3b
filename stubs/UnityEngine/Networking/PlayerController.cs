// Stand-in for the engine's UnityEngine.Networking.PlayerController: a player object that a
// connection added, with the id its client gave it.
namespace UnityEngine.Networking
{
    public class PlayerController
    {
        public short playerControllerId = -1;
        public NetworkIdentity unetView;
        public GameObject gameObject;

        public PlayerController()
        {
        }

        internal PlayerController(GameObject go, short playerControllerId)
        {
            gameObject = go;
            unetView = go == null ? null : go.GetComponent<NetworkIdentity>();
            this.playerControllerId = playerControllerId;
        }

        public bool IsValid
        {
            get { return playerControllerId != -1; }
        }

        public override string ToString()
        {
            return string.Format("ID={0} NetworkIdentity NetID={1} Player={2}", playerControllerId,
                unetView != null ? unetView.netId.ToString() : "null",
                gameObject != null ? gameObject.name : "null");
        }
    }
}
