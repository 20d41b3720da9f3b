using UnityEngine.Networking;

namespace Multiplayer
{
    /// <summary>
    /// Represents a function that can be performed on a NetworkConnection
    /// </summary>
    /// <param name="connection">The connection object of the NetworkConnection to be used by this delegate</param>
    public delegate void ConnectionCallback(NetworkConnection connection);
}
