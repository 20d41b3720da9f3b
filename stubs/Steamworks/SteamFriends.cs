// Stand-in for the Steamworks SteamFriends: names, avatars and the overlay of the store's
// friends. The in-process client (StoreClient), while a test runs it, knows the names of its
// accounts at once, so no request is made; no account is a friend or has an avatar, and no
// overlay opens. With no client running, no one is known.
namespace Steamworks
{
    public static class SteamFriends
    {
        public static string GetPersonaName()
        {
            return GetFriendPersonaName(SteamUser.GetSteamID());
        }

        public static int GetFriendCount(EFriendFlags iFriendFlags)
        {
            return 0;
        }

        public static CSteamID GetFriendByIndex(int iFriend, EFriendFlags iFriendFlags)
        {
            return CSteamID.Nil;
        }

        public static string GetFriendPersonaName(CSteamID steamIDFriend)
        {
            StoreClient.Account account = StoreClient.GetAccount(steamIDFriend);
            return account != null ? account.Name : string.Empty;
        }

        /// <summary>0: the user has no avatar that could be fetched.</summary>
        public static int GetMediumFriendAvatar(CSteamID steamIDFriend)
        {
            return 0;
        }

        /// <summary>False: no information is being requested, what is known is at hand.</summary>
        public static bool RequestUserInformation(CSteamID steamIDUser, bool bRequireNameOnly)
        {
            return false;
        }

        public static bool IsUserInSource(CSteamID steamIDUser, CSteamID steamIDSource)
        {
            return false;
        }

        public static void ActivateGameOverlayInviteDialog(CSteamID steamIDLobby)
        {
        }

        public static void ActivateGameOverlayToUser(string pchDialog, CSteamID steamID)
        {
        }

        public static void SetInGameVoiceSpeaking(CSteamID steamIDUser, bool bSpeaking)
        {
        }
    }
}
