namespace Multiplayer {

    /// <summary>
    /// Contains the list of serialised message type identifiers that allow us to determine what type a particular sequence of bytes represents
    /// Change these id's with caution - they MUST be unique!
    /// </summary>
    public enum MessageType
    {
        /// <summary>
        /// The values start at 50 and run consecutively to 62. New types must take a value not
        /// already used here, because both ends read the number from the byte stream.
        /// </summary>
        GameSubsystemMessage = 50,

        GDObjectMessage = 51,
        GDDeployableSpawnMessage = 52,
        GDDeployableDespawnMessage = 53,

        ClientFinishedLoading = 54,
        ServerSaysGo = 55,
        ServerLobbyUpdated = 56,
        ClientPersonaUpdated_NetShared = 57,
        ClientPersonaUpdated_NetAuthored = 58,
        GameLobbyRoster_NetShared = 59,
        GameLobbyRoster_NetAuthored = 60,

        /// <summary>
        /// KeepAlive has its own channels, defined in KeepAliveChannelType.
        /// </summary>
        KeepAlive = 61,
        NetworkFlooder = 62,
    }
}
