// Part of the UnityEngine.Networking stand-in: the system message by which the server tells a
// client that a networked object is gone.
namespace UnityEngine.Networking
{
    internal class ObjectDestroyMessage : MessageBase
    {
        public NetworkInstanceId netId;

        public override void Deserialize(NetworkReader reader)
        {
            netId = reader.ReadNetworkId();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(netId);
        }
    }
}
