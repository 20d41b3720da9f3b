namespace Multiplayer
{
    /// <summary>
    /// Represents the various types of situations in which the lobby might need to be refreshed.
    /// </summary>
    public enum LobbyRefreshReason
    {
        /// <summary>
        /// The device/platform stack has decided that something drastic has happened, and a complete refresh and reset is needed. All the member lists should be scrapped entirely and remade.
        /// </summary>
        AuthoritativeUpdate,

        /// <summary>
        /// All members are represented, but the data for one or more of them has changed.
        /// </summary>
        DataUpdate
    }
}
