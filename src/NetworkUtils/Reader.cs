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
    /// Reads back, in order, the values a Writer wrote. One reader is reused for every message:
    /// Replace points it at the next message's bytes.
    /// </summary>
    public class Reader
    {
        /// <summary>
        /// The default UTF8Encoding replaces invalid bytes with U+FFFD rather than throwing.
        /// </summary>
        private static readonly UTF8Encoding s_encoding = new UTF8Encoding();

        private byte[] m_buffer;
        private int m_length;
        private int m_position;

        public Reader()
        {
            // An empty buffer, so any read throws until Replace is called.
            m_buffer = new byte[0];
        }

        public Reader(byte[] buffer)
        {
            Replace(buffer);
        }

        public uint Position
        {
            get { return (uint)m_position; }
        }

        public int Length
        {
            get { return m_length; }
        }

        public byte[] AsArray()
        {
            // This is the whole underlying array, which can be longer than Length after
            // ReplaceDataWithWriter.
            return m_buffer;
        }

        public void SeekZero()
        {
            m_position = 0;
        }

        /// <summary>
        /// Reads these bytes from now on, from their start.
        /// </summary>
        public void Replace(byte[] buffer)
        {
            // The array is not copied, so later changes to it are seen by the reader; a null array
            // throws here.
            m_buffer = buffer;
            m_length = buffer.Length;
            m_position = 0;
        }

        /// <summary>
        /// Reads what the writer has written so far, from its start.
        /// </summary>
        public void ReplaceDataWithWriter(Writer writer)
        {
            m_buffer = writer.AsArray();
            // The writer's array can be longer than what it wrote; Length limits reads to the
            // written size.
            m_length = (int)writer.Size;
            m_position = 0;
        }

        public byte ReadByte()
        {
            // Reading past Length throws, even when the array has more bytes beyond it.
            if (m_position >= m_length)
            {
                throw new IndexOutOfRangeException("Reader.ReadByte: out of range at " + m_position + " of " + m_length);
            }
            return m_buffer[m_position++];
        }

        public bool ReadBoolean()
        {
            return ReadByte() != 0;
        }

        public short ReadInt16()
        {
            // Least significant byte first: 0x34 then 0x12 reads as 0x1234.
            return (short)ReadLittleEndian(2);
        }

        public ushort ReadUInt16()
        {
            return (ushort)ReadLittleEndian(2);
        }

        public int ReadInt32()
        {
            return (int)ReadLittleEndian(4);
        }

        public uint ReadUInt32()
        {
            return (uint)ReadLittleEndian(4);
        }

        public float ReadSingle()
        {
            // The four bytes are reinterpreted as float bits, not converted from an integer value.
            return BitConverter.Int32BitsToSingle((int)ReadLittleEndian(4));
        }

        public double ReadDouble()
        {
            return BitConverter.Int64BitsToDouble((long)ReadLittleEndian(8));
        }

        public string ReadString()
        {
            // The prefix is a UTF-8 byte count, not a character count, so at most 65535 bytes.
            ushort count = ReadUInt16();
            if (count == 0)
            {
                // Null and empty strings both come back as empty.
                return string.Empty;
            }
            CheckAvailable(count);
            string value = s_encoding.GetString(m_buffer, m_position, count);
            m_position += count;
            return value;
        }

        public Vector3 ReadVector3()
        {
            return new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
        }

        public Quaternion ReadQuaternion()
        {
            return new Quaternion(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
        }

        public GenericTransform ReadGenericTransform()
        {
            Vector3 position = ReadVector3();
            Quaternion rotation = ReadQuaternion();
            Vector3 scale = ReadVector3();
            return new GenericTransform(position, rotation, scale);
        }

        public VehicleChoiceSerialized ReadVehicleChoiceSerialized()
        {
            VehicleChoiceSerialized value = new VehicleChoiceSerialized();
            value.m_vehicleIndex = ReadByte();
            value.m_vehicleSkinIndex = ReadUInt16();
            value.m_vehicleKillmarkerIndex = ReadUInt16();
            value.m_vehicleKillscreenIndex = ReadUInt16();
            value.m_vehicleEmoteIndex = ReadUInt16();
            return value;
        }

        /// <summary>
        /// Null for 0 or an object this peer does not know.
        /// </summary>
        public GDObject ReadGDObject()
        {
            return GDObjectRegistry.GetObject(ReadInt32());
        }

        public GDElement ReadGDElement()
        {
            return GDElementRegistry.GetElement(ReadInt32());
        }

        public IGDCallback ReadIGDCallback()
        {
            return GDElementRegistry.GetElement(ReadInt32()) as IGDCallback;
        }

        public uint ReadPackedUInt32()
        {
            // A value above uint.MaxValue throws, after its bytes are already consumed.
            ulong value = ReadPackedUInt64();
            if (value > uint.MaxValue)
            {
                throw new IndexOutOfRangeException("Reader.ReadPackedUInt32: value too large");
            }
            return (uint)value;
        }

        public float ReadPackedSingle()
        {
            ulong zigzag = ReadPackedUInt64();
            // Zigzag decoding: 0→0, 1→-1, 2→1, 3→-2, 5→-3. The result is then divided by
            // Writer.c_packedFloatScale.
            long scaled = (long)(zigzag >> 1) ^ -(long)(zigzag & 1);
            return (float)(scaled / (double)Writer.c_packedFloatScale);
        }

        public Vector3 ReadPackedVector3()
        {
            return new Vector3(ReadPackedSingle(), ReadPackedSingle(), ReadPackedSingle());
        }

        /// <summary>
        /// Fills the bit array from as many bytes as it holds.
        /// </summary>
        public void ReadBitArray(Engine.BitArray value)
        {
            // The bit array's full byte size must be available; the position then advances by what
            // CopyFrom reports.
            CheckAvailable(value.ByteArraySize);
            m_position += value.CopyFrom(m_buffer, m_position);
        }

        public byte[] ReadBytesAndSize()
        {
            ushort count = ReadUInt16();
            // A zero count returns an empty array.
            CheckAvailable(count);
            byte[] bytes = new byte[count];
            Buffer.BlockCopy(m_buffer, m_position, bytes, 0, count);
            m_position += count;
            return bytes;
        }

        /// <summary>
        /// Reads a value that Writer.Write(object) wrote, of the given type. An enum comes back as
        /// its underlying number.
        /// </summary>
        public object ReadObjectWithType(Type type)
        {
            if (type.IsEnum)
            {
                // Read as the underlying number; ReadItem turns it back into the enum.
                type = Enum.GetUnderlyingType(type);
            }

            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Boolean: return ReadBoolean();
                case TypeCode.Byte: return ReadByte();
                case TypeCode.SByte: return (sbyte)ReadByte();
                case TypeCode.Int16: return ReadInt16();
                case TypeCode.UInt16: return ReadUInt16();
                case TypeCode.Int32: return ReadInt32();
                case TypeCode.UInt32: return ReadUInt32();
                // 64-bit integers are the raw eight bytes, reinterpreted for the signed case.
                case TypeCode.Int64: return (long)ReadLittleEndian(8);
                case TypeCode.UInt64: return ReadLittleEndian(8);
                case TypeCode.Single: return ReadSingle();
                case TypeCode.Double: return ReadDouble();
                case TypeCode.String: return ReadString();
            }

            if (type == typeof(ObfuscatedInt))
            {
                return new ObfuscatedInt(ReadInt32());
            }

            if (typeof(IList).IsAssignableFrom(type))
            {
                Type itemType = GetItemType(type);
                // Lists are a packed count followed by each item.
                int count = (int)ReadPackedUInt32();
                IList list;
                if (type.IsArray)
                {
                    // Arrays are made at exactly the count.
                    list = Array.CreateInstance(itemType, count);
                    for (int i = 0; i < count; ++i)
                    {
                        list[i] = ReadItem(itemType);
                    }
                }
                else
                {
                    // Other lists are made through their parameterless constructor.
                    list = (IList)Activator.CreateInstance(type);
                    for (int i = 0; i < count; ++i)
                    {
                        list.Add(ReadItem(itemType));
                    }
                }
                return list;
            }

            // Any other type is built with its parameterless constructor, then its public instance
            // fields are read in the order GetFields gives them. That order must match the order
            // the Writer used.
            object value = Activator.CreateInstance(type);
            FieldInfo[] fields = type.GetFields(BindingFlags.Public | BindingFlags.Instance);
            for (int i = 0; i < fields.Length; ++i)
            {
                fields[i].SetValue(value, ReadItem(fields[i].FieldType));
            }
            return value;
        }

        /// <summary>
        /// The item type of an array or a generic list.
        /// </summary>
        internal static Type GetItemType(Type listType)
        {
            if (listType.IsArray)
            {
                return listType.GetElementType();
            }
            // For a generic list, its first type argument is the item type.
            return listType.GetGenericArguments()[0];
        }

        private object ReadItem(Type type)
        {
            // A reference-type item starts with a presence flag, and false means null; value-type
            // items have no flag.
            if (!type.IsValueType && !ReadBoolean())
            {
                return null;
            }
            object value = ReadObjectWithType(type);
            if (type.IsEnum)
            {
                value = Enum.ToObject(type, value);
            }
            return value;
        }

        private ulong ReadPackedUInt64()
        {
            ulong value = 0;
            // Seven bits per byte, low bits first, with the high bit meaning more bytes follow:
            // 0xAC 0x02 gives 300. A tenth byte with the high bit set throws.
            for (int shift = 0; shift < 64; shift += 7)
            {
                byte b = ReadByte();
                value |= (ulong)(b & 0x7F) << shift;
                if ((b & 0x80) == 0)
                {
                    return value;
                }
            }
            throw new IndexOutOfRangeException("Reader.ReadPackedUInt64: too many bytes");
        }

        private ulong ReadLittleEndian(int byteCount)
        {
            // The bounds are checked before anything is consumed, so a failed read leaves the
            // position unchanged.
            CheckAvailable(byteCount);
            ulong value = 0;
            for (int i = 0; i < byteCount; ++i)
            {
                value |= (ulong)m_buffer[m_position++] << (8 * i);
            }
            return value;
        }

        private void CheckAvailable(int count)
        {
            if (m_position + count > m_length)
            {
                throw new IndexOutOfRangeException("Reader: " + count + " bytes asked at " + m_position + " of " + m_length);
            }
        }
    }
}
