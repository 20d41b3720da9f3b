namespace Multiplayer.KeepAlive
{
    /// <summary>
    /// Defines the Channels that are going to be used to send data and constants containing their indices.
    /// </summary>
    public enum KeepAliveChannelType
    {
        /// <summary>
        /// Each value is a channel index, so the order must match the order in which the channels
        /// are configured.
        /// </summary>
        GameReliable = 0,
        SignalReliable
    }
}
