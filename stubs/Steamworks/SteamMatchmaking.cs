// Stand-in for the Steamworks SteamMatchmaking: the store's lobbies. No store client runs here:
// no lobby can be made or joined, so every lobby is empty and has no owner or data.
namespace Steamworks
{
    public static class SteamMatchmaking
    {
        public static SteamAPICall_t CreateLobby(ELobbyType eLobbyType, int cMaxMembers)
        {
            return SteamAPICall_t.Invalid;
        }

        public static SteamAPICall_t JoinLobby(CSteamID steamIDLobby)
        {
            return SteamAPICall_t.Invalid;
        }

        public static void LeaveLobby(CSteamID steamIDLobby)
        {
        }

        public static CSteamID GetLobbyOwner(CSteamID steamIDLobby)
        {
            return CSteamID.Nil;
        }

        public static bool SetLobbyOwner(CSteamID steamIDLobby, CSteamID steamIDNewOwner)
        {
            return false;
        }

        public static int GetNumLobbyMembers(CSteamID steamIDLobby)
        {
            return 0;
        }

        public static CSteamID GetLobbyMemberByIndex(CSteamID steamIDLobby, int iMember)
        {
            return CSteamID.Nil;
        }

        public static string GetLobbyData(CSteamID steamIDLobby, string pchKey)
        {
            return string.Empty;
        }

        public static bool SetLobbyData(CSteamID steamIDLobby, string pchKey, string pchValue)
        {
            return false;
        }
    }
}
