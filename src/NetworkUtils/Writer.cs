using System;
using System.Collections;
using System.Reflection;
using System.Text;
using UnityEngine;
using Engine;
using Engine.DataAccessSystem;
using GameDesign;
using Gameplay.Progression;

namespace NetworkUtils
{
    /// <summary>
    /// Writes the payload of a game network message into a reusable byte buffer, in the byte layout
    /// of the engine's NetworkWriter (little-endian, packed integers seven bits a byte, strings and
    /// byte blocks behind a ushort length), so the bytes travel inside the engine's messages and
    /// read back through a Reader in the same order. The position can be moved back to fill in a
    /// header once the rest is known, and a running hash of the bytes written since the last reset
    /// tells whether a serialization changed.
    /// </summary>
    public class Writer
    {
        /// <summary>
        /// Packed floats are kept to a thousandth (a millimetre for positions), as a zigzag packed
        /// integer, so small values take one to three bytes instead of four.
        /// </summary>
        public const float c_packedFloatScale = 1000.0f;

        private const int c_initialSize = 256;
        private const int c_maxStringLength = 1024 * 32;
        private static readonly UTF8Encoding s_encoding = new UTF8Encoding();

        private byte[] m_buffer;
        private int m_position;
        private uint m_cumulativeHash;

        public Writer()
        {
            m_buffer = new byte[c_initialSize];
        }

        /// <summary>
        /// Where the next byte goes. The bytes before it are the message; moving it back and
        /// writing again overwrites, moving it forward leaves room to fill in later.
        /// </summary>
        public uint Position
        {
            get { return (uint)m_position; }
            set
            {
                Reserve((int)value - m_position);
                m_position = (int)value;
            }
        }

        /// <summary>
        /// The length of the message: the bytes up to the position.
        /// </summary>
        public uint Size
        {
            get { return (uint)m_position; }
        }

        /// <summary>
        /// SDBM hash of the bytes written since the last Clear or ResetCumulativeHash.
        /// </summary>
        public int CumulativeHash
        {
            get { return (int)m_cumulativeHash; }
        }

        public void ResetCumulativeHash()
        {
            m_cumulativeHash = 0;
        }

        /// <summary>
        /// Starts a new message in the same buffer.
        /// </summary>
        public void Clear()
        {
            m_position = 0;
            m_cumulativeHash = 0;
        }

        /// <summary>
        /// The writer's own buffer; only the first Size bytes are the message.
        /// </summary>
        public byte[] AsArray()
        {
            return m_buffer;
        }

        /// <summary>
        /// A copy of the message bytes.
        /// </summary>
        public byte[] ToArray()
        {
            byte[] bytes = new byte[m_position];
            Buffer.BlockCopy(m_buffer, 0, bytes, 0, m_position);
            return bytes;
        }

        public void Write(byte value)
        {
            Reserve(1);
            m_buffer[m_position++] = value;
            m_cumulativeHash = unchecked(value + (m_cumulativeHash << 6) + (m_cumulativeHash << 16) - m_cumulativeHash);
        }

        public void Write(bool value)
        {
            Write(value ? (byte)1 : (byte)0);
        }

        public void Write(short value)
        {
            WriteLittleEndian((ushort)value, 2);
        }

        public void Write(ushort value)
        {
            WriteLittleEndian(value, 2);
        }

        public void Write(int value)
        {
            WriteLittleEndian((uint)value, 4);
        }

        public void Write(uint value)
        {
            WriteLittleEndian(value, 4);
        }

        public void Write(float value)
        {
            WriteLittleEndian((uint)BitConverter.SingleToInt32Bits(value), 4);
        }

        public void Write(double value)
        {
            WriteLittleEndian((ulong)BitConverter.DoubleToInt64Bits(value), 8);
        }

        /// <summary>
        /// The UTF-8 byte count as a ushort, then the bytes; null writes as empty.
        /// </summary>
        public void Write(string value)
        {
            if (value == null)
            {
                Write((ushort)0);
                return;
            }
            byte[] bytes = s_encoding.GetBytes(value);
            if (bytes.Length >= c_maxStringLength)
            {
                throw new IndexOutOfRangeException("Writer.Write(string): too long (" + bytes.Length + " bytes)");
            }
            Write((ushort)bytes.Length);
            WriteBytes(bytes, 0, bytes.Length);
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

        public void Write(GenericTransform value)
        {
            Write(value.Position);
            Write(value.Rotation);
            Write(value.Scale);
        }

        public void Write(VehicleChoiceSerialized value)
        {
            Write(value.m_vehicleIndex);
            Write(value.m_vehicleSkinIndex);
            Write(value.m_vehicleKillmarkerIndex);
            Write(value.m_vehicleKillscreenIndex);
            Write(value.m_vehicleEmoteIndex);
        }

        /// <summary>
        /// An object travels as its registry id; null as 0.
        /// </summary>
        public void Write(GDObject value)
        {
            Write(GDObjectRegistry.GetUniqueID(value));
        }

        /// <summary>
        /// A design element (state, action, weapon, emote...) travels as its registry id; null as 0.
        /// </summary>
        public void Write(GDElement value)
        {
            Write(GDElementRegistry.GetUniqueID(value));
        }

        /// <summary>
        /// Callbacks are design elements (the actions that deal damage or heal) and travel as their
        /// element id.
        /// </summary>
        public void Write(IGDCallback value)
        {
            Write(GDElementRegistry.GetUniqueID(value as GDElement));
        }

        /// <summary>
        /// Appends the message of another writer, with no length before it: the reader goes on
        /// reading it as part of this message.
        /// </summary>
        public void Write(Writer value)
        {
            WriteBytes(value.m_buffer, 0, value.m_position);
        }

        /// <summary>
        /// Writes a value by its runtime type: numbers, bools and strings as themselves, an enum as
        /// its underlying number, an ObfuscatedInt as its int, a list as its count then its items,
        /// and any other struct or class as its public fields in order. Null writes nothing, as a
        /// null value is not read back (Reader.ReadObjectWithType takes the type from a value).
        /// </summary>
        public void Write(object value)
        {
            if (value == null)
            {
                return;
            }

            Type type = value.GetType();
            if (type.IsEnum)
            {
                value = Convert.ChangeType(value, Enum.GetUnderlyingType(type));
                type = value.GetType();
            }

            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Boolean: Write((bool)value); return;
                case TypeCode.Byte: Write((byte)value); return;
                case TypeCode.SByte: Write((byte)(sbyte)value); return;
                case TypeCode.Int16: Write((short)value); return;
                case TypeCode.UInt16: Write((ushort)value); return;
                case TypeCode.Int32: Write((int)value); return;
                case TypeCode.UInt32: Write((uint)value); return;
                case TypeCode.Int64: WriteLittleEndian((ulong)(long)value, 8); return;
                case TypeCode.UInt64: WriteLittleEndian((ulong)value, 8); return;
                case TypeCode.Single: Write((float)value); return;
                case TypeCode.Double: Write((double)value); return;
                case TypeCode.String: Write((string)value); return;
            }

            if (value is ObfuscatedInt)
            {
                Write(((ObfuscatedInt)value).Value);
            }
            else if (value is IList)
            {
                IList list = (IList)value;
                Type itemType = Reader.GetItemType(type);
                WritePackedUInt32((uint)list.Count);
                for (int i = 0; i < list.Count; ++i)
                {
                    WriteItem(list[i], itemType);
                }
            }
            else
            {
                FieldInfo[] fields = type.GetFields(BindingFlags.Public | BindingFlags.Instance);
                for (int i = 0; i < fields.Length; ++i)
                {
                    WriteItem(fields[i].GetValue(value), fields[i].FieldType);
                }
            }
        }

        /// <summary>
        /// Seven bits a byte, low first; the top bit says another byte follows.
        /// </summary>
        public void WritePackedUInt32(uint value)
        {
            WritePackedUInt64(value);
        }

        /// <summary>
        /// To a thousandth, zigzag-packed: see c_packedFloatScale.
        /// </summary>
        public void WritePackedFloat(float value)
        {
            long scaled = (long)Math.Round((double)value * c_packedFloatScale);
            WritePackedUInt64((ulong)((scaled << 1) ^ (scaled >> 63)));
        }

        public void WritePackedVector3(Vector3 value)
        {
            WritePackedFloat(value.x);
            WritePackedFloat(value.y);
            WritePackedFloat(value.z);
        }

        /// <summary>
        /// The bit array's bytes, with no length: the reader's array has the same length.
        /// </summary>
        public void WriteBitArray(Engine.BitArray value)
        {
            byte[] bytes = new byte[value.ByteArraySize];
            value.CopyTo(bytes, 0);
            WriteBytes(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// The byte count as a ushort, then the bytes; null writes as empty.
        /// </summary>
        public void WriteBytesFull(byte[] buffer)
        {
            int count = buffer == null ? 0 : buffer.Length;
            if (count > ushort.MaxValue)
            {
                throw new IndexOutOfRangeException("Writer.WriteBytesFull: " + count + " bytes, the most is 64K");
            }
            Write((ushort)count);
            WriteBytes(buffer, 0, count);
        }

        /// <summary>
        /// An item of a list or a field: a nullable item (a string or a class) has a presence flag
        /// before it, as the reader cannot take its type from a missing value.
        /// </summary>
        private void WriteItem(object value, Type type)
        {
            if (!type.IsValueType)
            {
                Write(value != null);
            }
            Write(value);
        }

        private void WritePackedUInt64(ulong value)
        {
            while (value >= 0x80)
            {
                Write((byte)((value & 0x7F) | 0x80));
                value >>= 7;
            }
            Write((byte)value);
        }

        private void WriteLittleEndian(ulong value, int byteCount)
        {
            for (int i = 0; i < byteCount; ++i)
            {
                Write((byte)(value & 0xFF));
                value >>= 8;
            }
        }

        private void WriteBytes(byte[] bytes, int offset, int count)
        {
            for (int i = 0; i < count; ++i)
            {
                Write(bytes[offset + i]);
            }
        }

        private void Reserve(int count)
        {
            int needed = m_position + count;
            if (needed <= m_buffer.Length)
            {
                return;
            }
            int size = m_buffer.Length * 2;
            while (size < needed)
            {
                size *= 2;
            }
            Array.Resize(ref m_buffer, size);
        }
    }
}
