// Stand-in for the engine's UnityEngine.Networking.MessageBase: a message that writes itself into
// a NetworkWriter and reads itself back from a NetworkReader. A message with nothing to send
// keeps the empty defaults.
namespace UnityEngine.Networking
{
    public abstract class MessageBase
    {
        public virtual void Deserialize(NetworkReader reader)
        {
        }

        public virtual void Serialize(NetworkWriter writer)
        {
        }
    }
}
