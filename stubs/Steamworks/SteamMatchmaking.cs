// Stand-in for the Steamworks SteamMatchmaking: the store's lobbies, kept by the in-process client
// (StoreClient) while a test runs it. The creator owns and enters its lobby; the results come as
// the game's callbacks. With no client running, no lobby can be made or joined.
namespace Steamworks
{
    public static class SteamMatchmaking
    {
        /// <summary>
        /// The lobby type is ignored here; Steamworks makes the lobby of the type asked for.
        /// </summary>
        public static SteamAPICall_t CreateLobby(ELobbyType eLobbyType, int cMaxMembers)
        {
            if (!StoreClient.IsRunning)
            {
                return SteamAPICall_t.Invalid;
            }
            return StoreClient.CreateLobby(StoreClient.User, cMaxMembers);
        }

        public static SteamAPICall_t JoinLobby(CSteamID steamIDLobby)
        {
            if (!StoreClient.IsRunning)
            {
                return SteamAPICall_t.Invalid;
            }
            return StoreClient.JoinLobby(StoreClient.User, steamIDLobby);
        }

        public static void LeaveLobby(CSteamID steamIDLobby)
        {
            if (StoreClient.IsRunning)
            {
                StoreClient.LeaveLobby(StoreClient.User, steamIDLobby);
            }
        }

        public static CSteamID GetLobbyOwner(CSteamID steamIDLobby)
        {
            StoreClient.Lobby lobby = StoreClient.GetLobbyOfMember(StoreClient.User, steamIDLobby);
            return lobby != null ? lobby.Owner : CSteamID.Nil;
        }

        public static bool SetLobbyOwner(CSteamID steamIDLobby, CSteamID steamIDNewOwner)
        {
            return StoreClient.IsRunning && StoreClient.SetLobbyOwner(StoreClient.User, steamIDLobby, steamIDNewOwner);
        }

        public static int GetNumLobbyMembers(CSteamID steamIDLobby)
        {
            StoreClient.Lobby lobby = StoreClient.GetLobbyOfMember(StoreClient.User, steamIDLobby);
            return lobby != null ? lobby.Members.Count : 0;
        }

        public static CSteamID GetLobbyMemberByIndex(CSteamID steamIDLobby, int iMember)
        {
            StoreClient.Lobby lobby = StoreClient.GetLobbyOfMember(StoreClient.User, steamIDLobby);
            return lobby != null && iMember >= 0 && iMember < lobby.Members.Count ? lobby.Members[iMember] : CSteamID.Nil;
        }

        public static string GetLobbyData(CSteamID steamIDLobby, string pchKey)
        {
            StoreClient.Lobby lobby = StoreClient.GetLobby(steamIDLobby);
            string value;
            return lobby != null && lobby.Data.TryGetValue(pchKey, out value) ? value : string.Empty;
        }

        public static bool SetLobbyData(CSteamID steamIDLobby, string pchKey, string pchValue)
        {
            return StoreClient.IsRunning && StoreClient.SetLobbyData(StoreClient.User, steamIDLobby, pchKey, pchValue);
        }
    }
}
