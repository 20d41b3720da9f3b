// Stand-in for the engine's UnityEngine.Networking.NetworkReader: reads back, in order, the values
// a NetworkWriter wrote.
using System;
using System.Text;

namespace UnityEngine.Networking
{
    public class NetworkReader
    {
        private const int c_MaxStringLength = 1024 * 32;
        private static readonly UTF8Encoding s_Encoding = new UTF8Encoding();

        private byte[] m_Buffer;
        private int m_Length;
        private int m_Position;

        public NetworkReader(NetworkWriter writer)
        {
            m_Buffer = writer.ToArray();
            m_Length = m_Buffer.Length;
        }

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

        private void Need(int count, string what)
        {
            if (m_Position + count > m_Length)
                throw new IndexOutOfRangeException("NetworkReader:" + what + " out of range:" + ToString());
        }

        private ulong ReadRaw(int byteCount, string what)
        {
            Need(byteCount, what);
            ulong value = 0;
            for (int i = 0; i < byteCount; i++)
                value |= (ulong)m_Buffer[m_Position++] << (8 * i);
            return value;
        }

        public uint ReadPackedUInt32()
        {
            ulong value = ReadPackedUInt64();
            if (value > uint.MaxValue)
                throw new IndexOutOfRangeException("ReadPackedUInt32() failure: " + value);
            return (uint)value;
        }

        public ulong ReadPackedUInt64()
        {
            ulong value = 0;
            int shift = 0;
            while (true)
            {
                byte b = ReadByte();
                value |= (ulong)(b & 0x7F) << shift;
                if ((b & 0x80) == 0)
                    return value;
                shift += 7;
                if (shift >= 64)
                    throw new IndexOutOfRangeException("ReadPackedUInt64() failure: too many bytes");
            }
        }

        public NetworkInstanceId ReadNetworkId()
        {
            return new NetworkInstanceId(ReadPackedUInt32());
        }

        public byte ReadByte()
        {
            Need(1, "ReadByte");
            return m_Buffer[m_Position++];
        }

        public short ReadInt16()
        {
            return (short)ReadRaw(2, "ReadInt16");
        }

        public ushort ReadUInt16()
        {
            return (ushort)ReadRaw(2, "ReadUInt16");
        }

        public int ReadInt32()
        {
            return (int)ReadRaw(4, "ReadInt32");
        }

        public uint ReadUInt32()
        {
            return (uint)ReadRaw(4, "ReadUInt32");
        }

        public long ReadInt64()
        {
            return (long)ReadRaw(8, "ReadInt64");
        }

        public ulong ReadUInt64()
        {
            return ReadRaw(8, "ReadUInt64");
        }

        public float ReadSingle()
        {
            return BitConverter.UInt32BitsToSingle((uint)ReadRaw(4, "ReadSingle"));
        }

        public double ReadDouble()
        {
            return BitConverter.UInt64BitsToDouble(ReadRaw(8, "ReadDouble"));
        }

        public string ReadString()
        {
            ushort count = ReadUInt16();
            if (count == 0)
                return string.Empty;
            if (count >= c_MaxStringLength)
                throw new IndexOutOfRangeException("ReadString() too long: " + count);
            Need(count, "ReadString");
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
            if (count < 0)
                throw new IndexOutOfRangeException("NetworkReader ReadBytes " + count);
            byte[] bytes = new byte[count];
            ReadBytes(bytes, count);
            return bytes;
        }

        /// <summary>Reads count bytes into the start of buffer.</summary>
        public void ReadBytes(byte[] buffer, int count)
        {
            Need(count, "ReadBytes");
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
            for (int i = 0; i < 16; i++)
                hash[i] = ReadByte();
            return hash;
        }

        public override string ToString()
        {
            return "NetBuf sz:" + m_Length + " pos:" + m_Position;
        }
    }
}
