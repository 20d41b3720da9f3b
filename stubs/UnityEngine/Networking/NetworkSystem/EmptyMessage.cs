// Stand-in for the engine's UnityEngine.Networking.NetworkSystem.EmptyMessage: a message without content.
namespace UnityEngine.Networking.NetworkSystem
{
    public class EmptyMessage : MessageBase
    {
    }
}
