// Stand-in for the engine's UnityEngine.Networking.ConnectionConfig and QosType: the channels a
// connection carries (each with its quality of service) and the packet size. The in-process
// transport keeps them and holds each message to the packet size.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public enum QosType
    {
        Unreliable = 0,
        ReliableSequenced = 5
    }

    public class ConnectionConfig
    {
        private readonly List<QosType> m_Channels = new List<QosType>();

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
            m_Channels.Add(value);
            return (byte)(m_Channels.Count - 1);
        }
    }
}
