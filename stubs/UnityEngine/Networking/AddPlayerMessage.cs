// Part of the UnityEngine.Networking stand-in: the system message by which a client asks the
// server for a player object with this id, with extra data for the NetworkManager.
namespace UnityEngine.Networking
{
    internal class AddPlayerMessage : MessageBase
    {
        public short playerControllerId;
        public byte[] msgData;

        public override void Deserialize(NetworkReader reader)
        {
            playerControllerId = reader.ReadInt16();
            msgData = reader.ReadBytesAndSize();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(playerControllerId);
            writer.WriteBytesAndSize(msgData, msgData == null ? 0 : msgData.Length);
        }
    }
}
