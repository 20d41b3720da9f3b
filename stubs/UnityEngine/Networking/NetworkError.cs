// Stand-in for the engine's UnityEngine.Networking.NetworkError: the transport's error codes that the code sends and reads.
namespace UnityEngine.Networking
{
    public enum NetworkError
    {
        Ok = 0,
        WrongConnection = 2,
        NoResources = 4,
        Timeout = 6
    }
}
