// Stand-in for the engine's UnityEngine.Networking.NetworkSystem.EmptyMessage: a message without content.
namespace UnityEngine.Networking.NetworkSystem
{
    public class EmptyMessage : MessageBase
    {
        public override void Deserialize(NetworkReader reader)
        {
        }

        public override void Serialize(NetworkWriter writer)
        {
        }
    }
}
