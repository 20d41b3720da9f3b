// Stand-in for the Steamworks SteamFriends: names, avatars and the overlay of the store's
// friends. No store client runs here: no one is known, no request is made, no overlay opens.
namespace Steamworks
{
    public static class SteamFriends
    {
        public static string GetPersonaName()
        {
            return string.Empty;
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
            return string.Empty;
        }

        /// <summary>0: the user has no avatar that could be fetched.</summary>
        public static int GetMediumFriendAvatar(CSteamID steamIDFriend)
        {
            return 0;
        }

        /// <summary>False: no information is being requested.</summary>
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
