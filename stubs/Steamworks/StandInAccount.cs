// Stand-in only, for tests: another user's store client on this machine, an account of the
// in-process client (StoreClient), so that a test can join the game's lobbies and send and read
// its peer-to-peer packets as that user would.
namespace Steamworks
{
    public sealed class StandInAccount
    {
        private readonly StoreClient.Account m_account;

        public StandInAccount(string name)
        {
            m_account = StoreClient.NewAccount(name);
        }

        public CSteamID SteamID
        {
            get { return m_account.Id; }
        }

        /// <summary>True when the account is in the lobby once the call is made.</summary>
        public bool JoinLobby(CSteamID lobby)
        {
            StoreClient.JoinLobby(m_account, lobby);
            return StoreClient.GetLobbyOfMember(m_account, lobby) != null;
        }

        public bool SendP2PPacket(CSteamID remote, byte[] data, int channel)
        {
            return StoreClient.Send(m_account, remote, data, (uint)data.Length, channel);
        }

        /// <summary>The next packet for this account on the channel, and its sender; null when none waits.</summary>
        public byte[] ReadP2PPacket(int channel, out CSteamID sender)
        {
            StoreClient.Packet packet = StoreClient.Read(m_account, channel);
            sender = packet != null ? packet.Sender : CSteamID.Nil;
            return packet != null ? packet.Data : null;
        }
    }
}
