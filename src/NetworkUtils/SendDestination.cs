namespace NetworkUtils
{
    /// <summary>
    /// Whom an object message goes to. Senders pass it where a channel id is taken, so each value
    /// is also the channel it goes on: every player on the default reliable channel.
    /// </summary>
    public enum SendDestination
    {
        AllPlayers = UnityEngine.Networking.Channels.DefaultReliable,
    }
}
