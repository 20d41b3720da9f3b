// Stand-in for the engine's UnityEngine.Networking.NetworkWriter: writes values into a growing
// byte buffer, little-endian; NetworkReader reads the same bytes back in the same order.
using System;
using System.Text;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Values go out little-endian into a buffer that starts at 64 bytes and at least doubles
    /// whenever a write would pass its end; StartMessage and FinishMessage frame a message with a
    /// two-byte body size and a two-byte type.
    /// </summary>
    public class NetworkWriter
    {
        private static readonly UTF8Encoding s_Encoding = new UTF8Encoding();

        private byte[] m_Buffer;
        private int m_Position;

        public NetworkWriter()
        {
            m_Buffer = new byte[64];
        }

        /// <summary>Where the next value goes; the bytes before it are the ones written.</summary>
        public short Position
        {
            get { return (short)m_Position; }
        }

        /// <summary>A copy of the bytes written.</summary>
        public byte[] ToArray()
        {
            byte[] bytes = new byte[m_Position];
            Array.Copy(m_Buffer, bytes, m_Position);
            return bytes;
        }

        public void SeekZero()
        {
            m_Position = 0;
        }

        private void Reserve(int count)
        {
            int needed = m_Position + count;
            if (needed <= m_Buffer.Length)
                return;
            int size = Math.Max(m_Buffer.Length * 2, 64);
            while (size < needed)
                size *= 2;
            Array.Resize(ref m_Buffer, size);
        }

        private void WriteRaw(byte value)
        {
            Reserve(1);
            m_Buffer[m_Position++] = value;
        }

        private void WriteRaw(ulong value, int byteCount)
        {
            Reserve(byteCount);
            for (int i = 0; i < byteCount; i++)
            {
                m_Buffer[m_Position++] = (byte)(value & 0xFF);
                value >>= 8;
            }
        }

        /// <summary>Seven bits a byte, low first; the top bit says another byte follows.</summary>
        public void WritePackedUInt32(uint value)
        {
            // This seven-bit encoding differs from Unity's, which writes values up to 240 in one
            // byte and larger ones behind a marker byte, so these bytes are not the engine's wire
            // format.
            while (value >= 0x80)
            {
                WriteRaw((byte)((value & 0x7F) | 0x80));
                value >>= 7;
            }
            WriteRaw((byte)value);
        }

        public void Write(NetworkInstanceId value)
        {
            WritePackedUInt32(value.Value);
        }

        public void Write(byte value)
        {
            WriteRaw(value);
        }

        public void Write(short value)
        {
            WriteRaw((ushort)value, 2);
        }

        public void Write(ushort value)
        {
            WriteRaw(value, 2);
        }

        public void Write(int value)
        {
            WriteRaw((uint)value, 4);
        }

        public void Write(uint value)
        {
            WriteRaw(value, 4);
        }

        public void Write(long value)
        {
            WriteRaw((ulong)value, 8);
        }

        public void Write(ulong value)
        {
            WriteRaw(value, 8);
        }

        public void Write(float value)
        {
            WriteRaw(BitConverter.SingleToUInt32Bits(value), 4);
        }

        public void Write(double value)
        {
            WriteRaw(BitConverter.DoubleToUInt64Bits(value), 8);
        }

        /// <summary>The UTF-8 byte count as a ushort, then the bytes; null writes as empty.</summary>
        public void Write(string value)
        {
            if (value == null)
            {
                Write((ushort)0);
                return;
            }
            byte[] bytes = s_Encoding.GetBytes(value);
            // This stub takes strings of up to 65535 bytes; Unity's writer throws for strings over
            // 32768 bytes.
            if (bytes.Length > ushort.MaxValue)
                throw new ArgumentException("NetworkWriter: a string of " + bytes.Length + " bytes is longer than its length field counts");
            Write((ushort)bytes.Length);
            Write(bytes, 0, bytes.Length);
        }

        public void Write(bool value)
        {
            WriteRaw(value ? (byte)1 : (byte)0);
        }

        public void Write(byte[] buffer, int count)
        {
            Write(buffer, 0, count);
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            if (count <= 0)
                return;
            Reserve(count);
            Array.Copy(buffer, offset, m_Buffer, m_Position, count);
            m_Position += count;
        }

        /// <summary>The count as a ushort, then that many bytes; null writes as empty.</summary>
        public void WriteBytesAndSize(byte[] buffer, int count)
        {
            if (buffer == null || count == 0)
            {
                Write((ushort)0);
                return;
            }
            if (count > ushort.MaxValue)
                throw new ArgumentException("NetworkWriter: " + count + " bytes are more than their size field counts");
            Write((ushort)count);
            Write(buffer, 0, count);
        }

        public void WriteBytesFull(byte[] buffer)
        {
            WriteBytesAndSize(buffer, buffer == null ? 0 : buffer.Length);
        }

        public void Write(Vector3 value)
        {
            Write(value.x);
            Write(value.y);
            Write(value.z);
        }

        public void Write(Quaternion value)
        {
            Write(value.x);
            Write(value.y);
            Write(value.z);
            Write(value.w);
        }

        public void Write(NetworkHash128 value)
        {
            Write(value.m_low);
            Write(value.m_high);
        }

        /// <summary>Starts a framed message: room for its size, then its type.</summary>
        public void StartMessage(short msgType)
        {
            SeekZero();
            Write((ushort)0);
            Write(msgType);
        }

        /// <summary>Writes the size of the message body into the room StartMessage left.</summary>
        public void FinishMessage()
        {
            ushort size = (ushort)(m_Position - 4);
            m_Buffer[0] = (byte)(size & 0xFF);
            m_Buffer[1] = (byte)(size >> 8);
        }
    }
}
