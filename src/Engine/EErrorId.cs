/*
 * Error conditions the game can report, numbered 0 to 59 without gaps. They cover save data,
 * connection, matchmaking, groups, leaderboards, controller and profile changes, console platform
 * checks and group management.
 */
namespace Engine
{
    public enum EErrorId : int
    {
        /// <summary>
        /// Invalid is 0, so a zero-initialized EErrorId reads as Invalid, which is distinct from
        /// Unknown (1).
        /// </summary>
        Invalid = 0,
        Unknown = 1,
        CorruptSaveData = 2,
        FailedToFindPlatfom = 3,
        FailedToConnectToPlatformNetwork = 4,
        FailedToConnectToGameNetwork = 5,
        ServerMaintenance = 6,
        NetworkLostConnection = 7,
        HostLeftGame = 8,
        SessionLostConnection = 9,
        NetworkDisconnected = 10,
        InvalidGame = 11,
        PlatformNetworkLost = 12,
        FailedToConnectToMatchmakingServer = 13,
        FailedToCancelMatchmaking = 14,
        FailedToFindMatchWarning = 15,
        FailedToMatchmakeDueToSuspension = 16,
        FailedToCreateFrontendGroupFatal = 17,
        FailedToCreateFrontendGroupRecoverable = 18,
        FailedToJoinFrontendGroup = 19,
        FailedToJoinFrontendGroupFull = 20,
        FailedToCreateGameGroup = 21,
        FailedToJoinGameGroup = 22,
        FailedToEstablishConnectionToGameGroup = 23,
        FailedToFindGroup = 24,
        UnableToAccessGroup = 25,
        UnableToAccessLeaderboards = 26,
        UnableToRetrieveLeaderboardsDueToError = 27,
        UnableToRetrieveLeaderboardsDueToOffline = 28,
        UnableToRetrieveLeaderboardsGeneric = 29,
        LeaveGroupToPressStart = 30,
        LeaveGroupToSkirmish = 31,
        CancelMatchmakingToPressStart = 32,
        PadRemovedLeadPlayer = 33,
        PadRemovedSecondaryPlayer = 34,
        PadRemovedLeadWinPlayer = 35,
        SoloPadRemovedLeadPlayer = 36,
        ProfileSignedOutLeadPlayer = 37,
        ProfileSignedOutSecondaryPlayer = 38,
        ProfileSwitchedLeadPlayer = 39,
        ProfileSwitchedSecondaryPlayer = 40,
        /// <summary>
        /// Values 41 to 43 are prefixed for one console platform and 44 to 50 for another; the
        /// other values carry no platform prefix.
        /// </summary>
        PS4NetworkError = 41,
        PS4PatchAvailable = 42,
        PS4AgeRestricted = 43,
        XB1NoUserAfterAccountPicker = 44,
        XB1MainUserLeftGame = 45,
        XB1UserHasNoMultiplayerPrivilege = 46,
        XB1UserHasNoLivePrivilege = 47,
        XB1UserKickedFromFrontendLobbyGroup = 48,
        XB1SkirmishMultipleControllersOnSameSystemProfile = 49,
        XB1LeftGameDueToSuspension = 50,
        GroupManagementKickPlayer = 51,
        GroupManagementLeft = 52,
        GroupManagementLeave = 53,
        GroupManagementFailedKick = 54,
        GroupManagementDisbanded = 55,
        FailedAddPoints = 56,
        FailedAddPointsConfirm = 57,
        FollowingLeader = 58,
        /// <summary>
        /// AcceptingInvite is 59, the highest value, so any int above it cast to EErrorId has no
        /// name.
        /// </summary>
        AcceptingInvite = 59,
    }
}
