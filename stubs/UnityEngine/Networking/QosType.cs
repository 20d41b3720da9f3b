// Stand-in for the engine's UnityEngine.Networking.QosType: the quality of service of a channel.
namespace UnityEngine.Networking
{
    public enum QosType
    {
        Unreliable = 0,
        ReliableSequenced = 5
    }
}
