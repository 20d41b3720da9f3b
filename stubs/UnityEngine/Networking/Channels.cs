// Stand-in for the engine's UnityEngine.Networking.Channels: the ids of the default channels.
namespace UnityEngine.Networking
{
    public class Channels
    {
        public const int DefaultReliable = 0;
        public const int DefaultUnreliable = 1;
    }
}
