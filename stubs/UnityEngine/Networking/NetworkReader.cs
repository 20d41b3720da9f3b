// Stand-in for the engine's UnityEngine.Networking.NetworkReader: reads back, in order, the values
// a NetworkWriter wrote.
using System;
using System.Text;

namespace UnityEngine.Networking
{
    public class NetworkReader
    {
        private static readonly UTF8Encoding s_Encoding = new UTF8Encoding();

        private byte[] m_Buffer;
        private int m_Length;
        private int m_Position;

        public NetworkReader(byte[] buffer)
        {
            m_Buffer = buffer;
            m_Length = buffer.Length;
        }

        internal NetworkReader(byte[] buffer, int offset, int count)
        {
            m_Buffer = new byte[count];
            Array.Copy(buffer, offset, m_Buffer, 0, count);
            m_Length = count;
        }

        public uint Position
        {
            get { return (uint)m_Position; }
        }

        public int Length
        {
            get { return m_Length; }
        }

        private void Need(int count)
        {
            if (m_Position + count > m_Length)
                throw new IndexOutOfRangeException("NetworkReader: " + count + " bytes more asked for at " + m_Position + " of " + m_Length);
        }

        private ulong ReadRaw(int byteCount)
        {
            Need(byteCount);
            ulong value = 0;
            for (int i = 0; i < byteCount; i++)
                value |= (ulong)m_Buffer[m_Position++] << (8 * i);
            return value;
        }

        /// <summary>
        /// Reads groups of seven bits, lowest group first, until a byte without its top bit. The
        /// engine packs these values in another format, so its bytes do not read back correctly
        /// here.
        /// </summary>
        public uint ReadPackedUInt32()
        {
            uint value = 0;
            int shift = 0;
            while (true)
            {
                byte b = ReadByte();
                value |= (uint)(b & 0x7F) << shift;
                if ((b & 0x80) == 0)
                    return value;
                shift += 7;
            }
        }

        public NetworkInstanceId ReadNetworkId()
        {
            return new NetworkInstanceId(ReadPackedUInt32());
        }

        public byte ReadByte()
        {
            Need(1);
            return m_Buffer[m_Position++];
        }

        public short ReadInt16()
        {
            return (short)ReadRaw(2);
        }

        public ushort ReadUInt16()
        {
            return (ushort)ReadRaw(2);
        }

        public int ReadInt32()
        {
            return (int)ReadRaw(4);
        }

        public uint ReadUInt32()
        {
            return (uint)ReadRaw(4);
        }

        public long ReadInt64()
        {
            return (long)ReadRaw(8);
        }

        public ulong ReadUInt64()
        {
            return ReadRaw(8);
        }

        public float ReadSingle()
        {
            return BitConverter.UInt32BitsToSingle((uint)ReadRaw(4));
        }

        public double ReadDouble()
        {
            return BitConverter.UInt64BitsToDouble(ReadRaw(8));
        }

        public string ReadString()
        {
            ushort count = ReadUInt16();
            if (count == 0)
                return string.Empty;
            // There is no upper limit on length here. The engine's reader throws for strings of
            // 32768 bytes or more.
            Need(count);
            string value = s_Encoding.GetString(m_Buffer, m_Position, count);
            m_Position += count;
            return value;
        }

        public bool ReadBoolean()
        {
            return ReadByte() == 1;
        }

        public byte[] ReadBytes(int count)
        {
            byte[] bytes = new byte[count];
            ReadBytes(bytes, count);
            return bytes;
        }

        /// <summary>Reads count bytes into the start of buffer.</summary>
        public void ReadBytes(byte[] buffer, int count)
        {
            Need(count);
            Array.Copy(m_Buffer, m_Position, buffer, 0, count);
            m_Position += count;
        }

        public byte[] ReadBytesAndSize()
        {
            ushort count = ReadUInt16();
            if (count == 0)
                return new byte[0];
            return ReadBytes(count);
        }

        public Vector3 ReadVector3()
        {
            return new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
        }

        public Quaternion ReadQuaternion()
        {
            return new Quaternion(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
        }

        public NetworkHash128 ReadNetworkHash128()
        {
            NetworkHash128 hash = new NetworkHash128();
            hash.m_low = ReadUInt64();
            hash.m_high = ReadUInt64();
            return hash;
        }
    }
}
