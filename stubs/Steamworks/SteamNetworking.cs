// Stand-in for the Steamworks SteamNetworking: peer-to-peer packets between store accounts. No
// store client runs here, so no session opens, no packet is sent and none arrives.
namespace Steamworks
{
    public enum EP2PSend
    {
        k_EP2PSendUnreliable = 0,
        k_EP2PSendReliable = 2
    }

    public static class SteamNetworking
    {
        public static bool SendP2PPacket(CSteamID steamIDRemote, byte[] pubData, uint cubData, EP2PSend eP2PSendType, int nChannel)
        {
            return false;
        }

        public static bool IsP2PPacketAvailable(out uint pcubMsgSize, int nChannel)
        {
            pcubMsgSize = 0;
            return false;
        }

        public static bool ReadP2PPacket(byte[] pubDest, uint cubDest, out uint pcubMsgSize, out CSteamID psteamIDRemote, int nChannel)
        {
            pcubMsgSize = 0;
            psteamIDRemote = CSteamID.Nil;
            return false;
        }

        public static bool AcceptP2PSessionWithUser(CSteamID steamIDRemote)
        {
            return false;
        }

        public static bool CloseP2PSessionWithUser(CSteamID steamIDRemote)
        {
            return false;
        }
    }
}
