using Multiplayer;

namespace Steam
{
    public class SteamNetworkConnection : CommonNetworkConnection
    {
    }
}
