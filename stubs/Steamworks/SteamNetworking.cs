// Stand-in for the Steamworks SteamNetworking: peer-to-peer packets between store accounts, kept
// by the in-process client (StoreClient) while a test runs it, per channel: to oneself, or to
// another member of a lobby the sender is in. Every packet arrives, in order, whatever the send
// type. Sessions need no accepting here. With no client running, nothing is sent or arrives.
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
            return StoreClient.Send(StoreClient.User, steamIDRemote, pubData, cubData, nChannel);
        }

        public static bool IsP2PPacketAvailable(out uint pcubMsgSize, int nChannel)
        {
            StoreClient.Packet packet = StoreClient.Peek(StoreClient.User, nChannel);
            pcubMsgSize = packet != null ? (uint)packet.Data.Length : 0;
            return packet != null;
        }

        /// <summary>Takes the next packet of the channel; a buffer too small for it gets what fits.</summary>
        public static bool ReadP2PPacket(byte[] pubDest, uint cubDest, out uint pcubMsgSize, out CSteamID psteamIDRemote, int nChannel)
        {
            StoreClient.Packet packet = StoreClient.Read(StoreClient.User, nChannel);
            pcubMsgSize = 0;
            psteamIDRemote = CSteamID.Nil;
            if (packet == null)
            {
                return false;
            }
            pcubMsgSize = System.Math.Min(cubDest, (uint)packet.Data.Length);
            System.Array.Copy(packet.Data, pubDest, pcubMsgSize);
            psteamIDRemote = packet.Sender;
            return true;
        }

        /// <summary>False: there is no session here to accept or close.</summary>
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
