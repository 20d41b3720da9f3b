namespace Multiplayer
{
    /// <summary>
    /// Represents group membership status for a local client
    /// </summary>
    public enum GroupState
    {
        /// <summary>
        /// This client is not currently in a group.
        /// </summary>
        NotInGroup,
        /// <summary>
        /// This client is in a group, but is not the group leader.
        /// </summary>
        Member,
        /// <summary>
        /// This client is in a group, and is group leader.
        /// </summary>
        Leader
    }
}
