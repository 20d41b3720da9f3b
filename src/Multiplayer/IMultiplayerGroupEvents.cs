namespace Multiplayer
{
    /// <summary>
    /// The callbacks a platform group (IMultiplayerGroupInfo) raises towards the lobbies.
    /// </summary>
    public interface IMultiplayerGroupEvents
    {
        /// <summary>
        /// Called when creating, joining or leaving a group has finished; error is null on success.
        /// </summary>
        public delegate void OnCompletionDelegate(string error, IMultiplayerGroupInfo groupInfo);

        /// <summary>
        /// Called when the list of the members of the group changes.
        /// </summary>
        public delegate void OnGroupMembersChangedDelegate();
    }
}
