// Stand-in for the engine's UnityEngine.Networking constants: the default channels, the transport
// error codes, and the ids of the system messages.
namespace UnityEngine.Networking
{
    public class Channels
    {
        public const int DefaultReliable = 0;
        public const int DefaultUnreliable = 1;
    }

    public enum NetworkError
    {
        Ok = 0,
        WrongConnection = 2,
        NoResources = 4,
        Timeout = 6
    }

    public class MsgType
    {
        public const short ObjectDestroy = 1;
        public const short ObjectSpawn = 3;
        public const short Owner = 4;
        public const short Connect = 32;
        public const short Disconnect = 33;
        public const short Ready = 35;
        public const short NotReady = 36;
        public const short AddPlayer = 37;
        public const short RemovePlayer = 38;
        public const short Scene = 39;
    }
}
