// Part of the UnityEngine.Networking stand-in: the system message by which a client drops its
// player object with this id.
namespace UnityEngine.Networking
{
    internal class RemovePlayerMessage : MessageBase
    {
        public short playerControllerId;

        public override void Deserialize(NetworkReader reader)
        {
            playerControllerId = reader.ReadInt16();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(playerControllerId);
        }
    }
}
