using UnityEngine.Networking;

namespace Multiplayer
{
    public class CommonNetworkConnection : NetworkConnection
    {
    }
}
