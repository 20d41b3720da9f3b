// Stand-in for the engine's UnityEngine.Networking.PlayerController: a player object that a
// connection added, with the id its client gave it.
namespace UnityEngine.Networking
{
    public class PlayerController
    {
        public short playerControllerId = -1;
        public GameObject gameObject;

        public PlayerController()
        {
        }

        internal PlayerController(GameObject go, short playerControllerId)
        {
            gameObject = go;
            this.playerControllerId = playerControllerId;
        }

        public bool IsValid
        {
            get { return playerControllerId != -1; }
        }
    }
}
