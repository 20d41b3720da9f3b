// Stand-in for the engine's UnityEngine.Networking.NetworkSystem.StringMessage: a message carrying one string.
namespace UnityEngine.Networking.NetworkSystem
{
    public class StringMessage : MessageBase
    {
        public string value;

        public StringMessage(string v)
        {
            value = v;
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(value);
        }
    }
}
