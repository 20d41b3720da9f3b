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
        WrongHost = 1,
        WrongConnection = 2,
        WrongChannel = 3,
        NoResources = 4,
        BadMessage = 5,
        Timeout = 6,
        MessageToLong = 7,
        WrongOperation = 8,
        VersionMismatch = 9,
        CRCMismatch = 10,
        DNSFailure = 11,
        UsageError = 12
    }

    public class MsgType
    {
        public const short ObjectDestroy = 1;
        public const short ObjectSpawn = 3;
        public const short Owner = 4;
        public const short Connect = 32;
        public const short Disconnect = 33;
        public const short Error = 34;
        public const short Ready = 35;
        public const short NotReady = 36;
        public const short AddPlayer = 37;
        public const short RemovePlayer = 38;
        public const short Scene = 39;
    }
}
