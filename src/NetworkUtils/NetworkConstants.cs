namespace NetworkUtils
{
    public static class NetworkConstants
    {
        /// <summary>
        /// The channel of game messages that must arrive: the engine's default reliable channel.
        /// </summary>
        public const int k_DefaultChannel = UnityEngine.Networking.Channels.DefaultReliable;
    }
}
