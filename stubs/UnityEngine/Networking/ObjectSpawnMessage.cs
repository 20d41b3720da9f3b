// Part of the UnityEngine.Networking stand-in: the system message by which the server tells a
// client to make its copy of a networked object (asset id, place, spawn data, state).
namespace UnityEngine.Networking
{
    internal class ObjectSpawnMessage : MessageBase
    {
        public NetworkInstanceId netId;
        public NetworkHash128 assetId;
        public Vector3 position;
        public Quaternion rotation;
        public byte[] spawnData;
        public byte[] payload;

        public override void Deserialize(NetworkReader reader)
        {
            netId = reader.ReadNetworkId();
            assetId = reader.ReadNetworkHash128();
            position = reader.ReadVector3();
            rotation = reader.ReadQuaternion();
            spawnData = reader.ReadBytesAndSize();
            payload = reader.ReadBytesAndSize();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(netId);
            writer.Write(assetId);
            writer.Write(position);
            writer.Write(rotation);
            writer.WriteBytesFull(spawnData);
            writer.WriteBytesFull(payload);
        }
    }
}
