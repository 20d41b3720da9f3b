/*
 * Implements per-object replication shared by both network front ends. On the controlling machine,
 * LateUpdate calls DoObjectSync. For each of four channels, it packs a bit map plus the serialized
 * object and synchronised components whose data changed and whose send interval has elapsed, then
 * sends this to all other peers. Receivers unpack it in OnReceiveObjectSync in the same order.
 * Separate object and component messages are started with StartObjectMessage or
 * StartComponentMessage, filled in by the caller, sent to everyone or to the owner, and dispatched
 * on arrival by OnReceiveMessage. The synchronised component list and the bit map are built lazily
 * on the first sync or first receipt and then kept.
 */
using Engine;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace GameDesign
{
    /// <summary>
    /// This class coordinates the replication of attributes and messages.
    /// </summary>
    public abstract class GDObjectNetworkingInternal
    {
        private GDObject m_object;

        /// <summary>
        /// Bit 0 flags the object's own data and bit i+1 flags m_synchronisedComponents[i]; the
        /// same map is reused for every channel and every received sync.
        /// </summary>
        private BitArray m_dataMap;
        /// <summary>
        /// Snapshot of the components that had serialization enabled when it was first built;
        /// components that change that setting later are not added or removed.
        /// </summary>
        private GDComponent[] m_synchronisedComponents;

        /// <summary>
        /// Static scratch list shared by all instances; it is cleared before and after each use so
        /// no entries linger between objects.
        /// </summary>
        private static List<GDComponent> s_componentScratchList = new List<GDComponent>(32);

        public abstract int NetworkID
        {
            get;
        }

        public GDObjectNetworkingInternal(GDObject obj)
        {
            m_object = obj;
        }

        public bool IsNetworkActive
        {
            get
            {
                return UnityEngine.Networking.NetworkManager.singleton != null && UnityEngine.Networking.NetworkManager.singleton.isNetworkActive;
            }
        }

        public void LateUpdate()
        {
            // Only the locally controlled copy sends syncs; the other copies just receive them.
            if (IsNetworkActive && m_object.IsValid && m_object.IsLocallyControlled)
            {
                DoObjectSync();
            }
        }

        private void DoObjectSync()
        {
            if (m_dataMap == null)
            {
                InitialiseDataStructures();
            }

            // Builds one separate sync message per channel, 0 to 3, and each carries only the
            // parts assigned to that channel.
            for (int channelID = 0; channelID < 4; ++channelID)
            {
                NetworkUtils.Writer writer = GDNetworkSubsystem.Instance().StartGDObjectMessage();
                bool isPopulated = false;

                m_dataMap.Clear();

                uint dataMapPos = writer.Position;
                // Leaves a gap for the bit map, which can only be written once it is known which
                // parts were included; the gap is filled in below.
                writer.Position += (uint)m_dataMap.ByteArraySize;

                if (WriteObject(writer, channelID))
                {
                    m_dataMap[0] = true;
                    isPopulated = true;
                }

                for (int i = 0, count = m_synchronisedComponents.Length; i < count; ++i)
                {
                    if (WriteComponent(writer, m_synchronisedComponents[i], channelID))
                    {
                        m_dataMap[i + 1] = true;
                        isPopulated = true;
                    }
                }

                // If nothing on this channel changed, the started writer is not sent.
                if (isPopulated)
                {
                    uint syncEndPos = writer.Position;

                    // Jumps back to fill the reserved gap, then restores the end position so the
                    // message covers all the written data. For example, with two synchronised
                    // components where only the second changed, bits 0 and 1 are clear and bit 2
                    // is set, and the body holds just that component's data.
                    writer.Position = dataMapPos;
                    writer.WriteBitArray(m_dataMap);
                    writer.Position = syncEndPos;

                    GDNetworkSubsystem.Instance().SendGDObjectMessageToAllOthers(m_object, writer, (uint)ENetObjectCommand.ObjectSync, channelID);
                }
            }
        }

        private bool WriteObject(NetworkUtils.Writer writer, int channelId)
        {
            if (m_object.IsNetworkSerializationEnabled())
            {
                double time = Engine.GameTime.Time;
                bool isPopulated = false;
                uint restorePos = writer.Position;

                // Serializes only on the object's own channel, and only once its interval has
                // passed. For example, with an interval of 0.1 and the last send at 5.0, a call at
                // 5.05 writes nothing.
                if (m_object.NetworkSendChannel() == channelId && time >= m_object.LastNetworkSendTime + m_object.GetNetworkSendInterval())
                {
                    // The hash covers only what OnNetworkSerialize writes, so it can be compared
                    // with the hash from the previous send.
                    writer.ResetCumulativeHash();
                    m_object.OnNetworkSerialize(writer);

                    int dataHash = writer.CumulativeHash;
                    if (dataHash != m_object.NetworkSerializedDataHash)
                    {
                        // When the stored hash is 0, the new hash is recorded but the data is not
                        // sent; later differing hashes are sent.
                        if (m_object.NetworkSerializedDataHash == 0)
                        {
                            isPopulated = false;
                        }
                        else
                        {
                            isPopulated = true;
                        }
                        // Send time and hash are updated only when the data changed, so unchanged
                        // data is checked again on every call once the interval has passed.
                        m_object.LastNetworkSendTime = time;
                        m_object.NetworkSerializedDataHash = dataHash;
                    }
                }

                if (!isPopulated)
                {
                    // Rewinds so that skipped data does not remain in the message between the
                    // other parts.
                    writer.Position = restorePos;
                }

                return isPopulated;
            }
            return false;
        }

        /// <summary>
        /// Must read exactly what OnNetworkSerialize wrote; a mismatch shifts every later read in
        /// the same sync.
        /// </summary>
        private void ReadObject(NetworkUtils.Reader reader)
        {
            m_object.OnNetworkDeserialize(reader);
        }

        /// <summary>
        /// Applies the same rules as WriteObject to a single component, using that component's own
        /// channel, interval, send time and hash.
        /// </summary>
        private bool WriteComponent(NetworkUtils.Writer writer, GDComponent component, int channelId)
        {
            if (component.IsNetworkSerializationEnabled())
            {
                double time = Engine.GameTime.Time;
                bool isPopulated = false;
                uint restorePos = writer.Position;

                if (component.NetworkSendChannel() == channelId && time >= component.LastNetworkSendTime + component.GetNetworkSendInterval())
                {
                    writer.ResetCumulativeHash();
                    component.OnNetworkSerialize(writer);

                    int dataHash = writer.CumulativeHash;
                    if (dataHash != component.NetworkSerializedDataHash)
                    {
                        if (component.NetworkSerializedDataHash == 0)
                        {
                            isPopulated = false;
                        }
                        else
                        {
                            isPopulated = true;
                        }
                        component.LastNetworkSendTime = time;
                        component.NetworkSerializedDataHash = dataHash;
                    }
                }

                if (!isPopulated)
                {
                    writer.Position = restorePos;
                }

                return isPopulated;
            }
            return false;
        }

        private void ReadComponent(NetworkUtils.Reader reader, GDComponent component)
        {
            component.OnNetworkDeserialize(reader);
        }

        public void OnReceiveMessage(uint commandID, NetworkUtils.Reader reader)
        {
            // Messages for an object that is no longer valid are dropped unread.
            if(m_object.IsValid)
            {
                ENetObjectCommand command = (ENetObjectCommand)commandID;

                switch (command)
                {
                    case ENetObjectCommand.ObjectSync:
                        OnReceiveObjectSync(reader);
                        break;

                    case ENetObjectCommand.ObjectMessage:
                        OnReceiveObjectMessage(reader);
                        break;

                    case ENetObjectCommand.ComponentMessage:
                        OnReceiveComponentMessage(reader);
                        break;

                    // Unknown command IDs are ignored.
                    default:
                        break;
                }
            }
        }

        private void OnReceiveObjectSync(NetworkUtils.Reader reader)
        {
            if (m_dataMap == null)
            {
                InitialiseDataStructures();
            }

            // Bits and data are matched by position, so both sides must have the same
            // serialization-enabled components in the same GameplayComponents order.
            reader.ReadBitArray(m_dataMap);

            if (m_dataMap[0])
            {
                ReadObject(reader);
            }

            // Read order mirrors DoObjectSync: the object first, then the components by index.
            for (int i = 0, count = m_synchronisedComponents.Length; i < count; ++i)
            {
                if (m_dataMap[i + 1])
                {
                    ReadComponent(reader, m_synchronisedComponents[i]);
                }
            }
        }

        private void OnReceiveObjectMessage(NetworkUtils.Reader reader)
        {
            uint messageType = reader.ReadPackedUInt32();
            m_object.OnNetworkReceiveMessage(messageType, reader);
        }

        private void OnReceiveComponentMessage(NetworkUtils.Reader reader)
        {
            // Field order mirrors StartComponentMessage: the component ID first, then the packed
            // message type.
            int componentID = reader.ReadInt32();
            uint messageType = reader.ReadPackedUInt32();

            // Linear search by UniqueID; if no component matches, the message body is left unread
            // and dropped.
            for (int i = 0, count = m_object.GameplayComponents.Length; i < count; ++i)
            {
                GDComponent component = m_object.GameplayComponents[i];
                if (component.UniqueID == componentID)
                {
                    component.OnNetworkReceiveMessage(messageType, reader);
                    break;
                }
            }
        }

        #region Interface for netorking proxies

        public NetworkUtils.Writer StartComponentMessage(GDComponent component, uint messageType)
        {
            // After this header, the caller writes the payload and then passes the writer to a
            // SendToComponent or SendToComponentOwner overload.
            NetworkUtils.Writer writer = GDNetworkSubsystem.Instance().StartGDObjectMessage();
            writer.Write(component.UniqueID);
            writer.WritePackedUInt32(messageType);
            return writer;
        }

        public void SendToComponent(NetworkUtils.Writer writer, int channelId = Channels.DefaultReliable)
        {
            // When offline, the message is built but never sent.
            if (IsNetworkActive)
            {
                GDNetworkSubsystem.Instance().SendGDObjectMessageToAllOthers(m_object, writer, (uint)ENetObjectCommand.ComponentMessage, channelId);
            }
        }

        public void SendToComponent(GDComponent component, uint messageType, int channelId = Channels.DefaultReliable)
        {
            NetworkUtils.Writer writer = StartComponentMessage(component, messageType);
            SendToComponent(writer, channelId);
        }


        public void SendToComponentOwner(NetworkUtils.Writer writer, int channelId = Channels.DefaultReliable)
        {
            // The owner never sends to itself; only copies that are not locally controlled reach
            // the owner.
            if (IsNetworkActive && !m_object.IsLocallyControlled)
            {
                GDNetworkSubsystem.Instance().SendGDObjectMessageToOwner(m_object, writer, (uint)ENetObjectCommand.ComponentMessage, channelId);
            }
        }

        public void SendToComponentOwner(GDComponent component, uint messageType, int channelId = Channels.DefaultReliable)
        {
            NetworkUtils.Writer writer = StartComponentMessage(component, messageType);
            SendToComponentOwner(writer, channelId);
        }

        public NetworkUtils.Writer StartObjectMessage(uint messageType)
        {
            NetworkUtils.Writer writer = GDNetworkSubsystem.Instance().StartGDObjectMessage();
            // Object messages carry only the packed type as a header; OnReceiveObjectMessage reads
            // it back before the body.
            writer.WritePackedUInt32(messageType);
            return writer;
        }

        public void SendToObject(NetworkUtils.Writer writer, int channelId = Channels.DefaultReliable)
        {
            if (IsNetworkActive)
            {
                GDNetworkSubsystem.Instance().SendGDObjectMessageToAllOthers(m_object, writer, (uint)ENetObjectCommand.ObjectMessage, channelId);
            }
        }

        public void SendToObject(uint messageType, int channelId = Channels.DefaultReliable)
        {
            NetworkUtils.Writer writer = StartObjectMessage(messageType);
            SendToObject(writer, channelId);
        }

        public void SendToObjectOwner(NetworkUtils.Writer writer, int channelId = Channels.DefaultReliable)
        {
            if (IsNetworkActive && !m_object.IsLocallyControlled)
            {
                GDNetworkSubsystem.Instance().SendGDObjectMessageToOwner(m_object, writer, (uint)ENetObjectCommand.ObjectMessage, channelId);
            }
        }

        public void SendToObjectOwner(uint messageType, int channelId = Channels.DefaultReliable)
        {
            NetworkUtils.Writer writer = StartObjectMessage(messageType);
            SendToObjectOwner(writer, channelId);
        }
        #endregion

        /// <summary>
        /// The bit map is one larger than the component count, so an object with no synchronised
        /// components still has bit 0 for its own data.
        /// </summary>
        private void InitialiseDataStructures()
        {
            s_componentScratchList.Clear();
            for (int i = 0, count = m_object.GameplayComponents.Length; i < count; ++i)
            {
                GDComponent component = m_object.GameplayComponents[i];
                if (component.IsNetworkSerializationEnabled())
                {
                    s_componentScratchList.Add(component);
                }
            }

            m_synchronisedComponents = s_componentScratchList.ToArray();
            m_dataMap = new BitArray(m_synchronisedComponents.Length + 1);

            s_componentScratchList.Clear();
        }

        /// <summary>
        /// Values 0, 1 and 2 are the commandIDs passed to the send calls and switched on in
        /// OnReceiveMessage.
        /// </summary>
        private enum ENetObjectCommand : uint
        {
            ObjectSync,
            ObjectMessage,
            ComponentMessage
        }
    }
}
