namespace Steam
{
    public class SteamNetworkConnectionPool
    {
    public delegate void SteamConnectionCallback();
    }
}
