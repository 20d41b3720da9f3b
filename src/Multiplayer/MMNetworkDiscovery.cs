using UnityEngine;
using UnityEngine.Networking;

namespace Multiplayer
{
    /// <summary>
    /// The local network's game discovery, one for the game: a host broadcasts the description
    /// of its game, a searching client hears each broadcast as a game at the sender's address.
    /// </summary>
    public class MMNetworkDiscovery : NetworkDiscovery
    {
        public delegate void OnGameAddedDelegate(string host, string description);

        /// <summary>
        /// Raised for each broadcast heard, with the address it came from and its data.
        /// </summary>
        public event OnGameAddedDelegate OnGameAdded;

        private static MMNetworkDiscovery s_instance;

        public static MMNetworkDiscovery Instance()
        {
            if (s_instance == null)
            {
                GameObject gameObject = new GameObject("MMNetworkDiscovery");
                Object.DontDestroyOnLoad(gameObject);
                s_instance = gameObject.AddComponent<MMNetworkDiscovery>();
            }
            return s_instance;
        }

        /// <summary>
        /// Gets ready and starts at once, broadcasting as a server or listening as a client, as
        /// set before the call.
        /// </summary>
        public new bool Initialize()
        {
            if (!base.Initialize())
            {
                return false;
            }
            if (isServer)
            {
                return StartAsServer();
            }
            if (isClient)
            {
                return StartAsClient();
            }
            return true;
        }

        public override void OnReceivedBroadcast(string fromAddress, string data)
        {
            if (OnGameAdded != null)
            {
                OnGameAdded(fromAddress, data);
            }
        }
    }
}
