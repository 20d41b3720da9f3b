// Stand-in for the engine's UnityEngine.Networking.ConnectionConfig and QosType: the channels a
// connection carries (each with its quality of service) and the packet size. The in-process
// transport keeps them and holds each message to the packet size.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public enum QosType
    {
        Unreliable = 0,
        UnreliableFragmented = 1,
        UnreliableSequenced = 2,
        Reliable = 3,
        ReliableFragmented = 4,
        ReliableSequenced = 5,
        StateUpdate = 6,
        ReliableStateUpdate = 7,
        AllCostDelivery = 8,
        UnreliableFragmentedSequenced = 9,
        ReliableFragmentedSequenced = 10
    }

    public class ChannelQOS
    {
        private readonly QosType m_Type;

        public ChannelQOS(QosType value)
        {
            m_Type = value;
        }
    }

    public class ConnectionConfig
    {
        private readonly List<ChannelQOS> m_Channels = new List<ChannelQOS>();

        public ConnectionConfig()
        {
            PacketSize = 1440;
        }

        public ushort PacketSize { get; set; }

        public bool UsePlatformSpecificProtocols { get; set; }

        public int ChannelCount
        {
            get { return m_Channels.Count; }
        }

        /// <summary>Adds a channel; returns its id (its index).</summary>
        public byte AddChannel(QosType value)
        {
            if (m_Channels.Count > 255)
                throw new System.ArgumentOutOfRangeException("Channels Count should be less than 256");
            m_Channels.Add(new ChannelQOS(value));
            return (byte)(m_Channels.Count - 1);
        }
    }
}
