// Stand-in for the Steamworks callback structures that src/ handles: what the store client
// reports about DLC, the overlay, personas, stats, tickets, lobbies and peer sessions. The
// in-process client (StoreClient) reports those of tickets, stats and lobbies.
namespace Steamworks
{
    public struct DlcInstalled_t
    {
    }

    public struct GameOverlayActivated_t
    {
        public byte m_bActive;
    }

    public struct PersonaStateChange_t
    {
        public ulong m_ulSteamID;
        public EPersonaChange m_nChangeFlags;
    }

    public struct UserStatsReceived_t
    {
        public CSteamID m_steamIDUser;
    }

    public struct UserStatsStored_t
    {
    }

    public struct EncryptedAppTicketResponse_t
    {
        public EResult m_eResult;
    }

    public struct LobbyCreated_t
    {
        public EResult m_eResult;
        public ulong m_ulSteamIDLobby;
    }

    public struct LobbyEnter_t
    {
        public ulong m_ulSteamIDLobby;
        public uint m_EChatRoomEnterResponse;
    }

    public struct LobbyChatUpdate_t
    {
        public ulong m_ulSteamIDLobby;
        public ulong m_ulSteamIDUserChanged;
        public uint m_rgfChatMemberStateChange;
    }

    public struct LobbyDataUpdate_t
    {
        public ulong m_ulSteamIDLobby;
        public ulong m_ulSteamIDMember;
    }

    public struct LobbyKicked_t
    {
        public ulong m_ulSteamIDLobby;
    }

    public struct P2PSessionRequest_t
    {
        public CSteamID m_steamIDRemote;
    }
}
