// Stand-in for the engine's UnityEngine.Networking.NetworkSystem messages: a message without
// content and one carrying a string.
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

    public class StringMessage : MessageBase
    {
        public string value;

        public StringMessage(string v)
        {
            value = v;
        }

        public override void Deserialize(NetworkReader reader)
        {
            value = reader.ReadString();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(value);
        }
    }
}
