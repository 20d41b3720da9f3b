// Stand-in for the engine's UnityEngine.Networking.NetworkSystem messages: a message without
// content, one carrying a string, and the error a client's Error handler reads.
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

    public class ErrorMessage : MessageBase
    {
        public int errorCode;

        public override void Deserialize(NetworkReader reader)
        {
            errorCode = reader.ReadUInt16();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write((ushort)errorCode);
        }
    }
}
