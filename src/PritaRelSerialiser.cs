/*
 * Writes .NET values into a tagged binary stream. Each value is a four-character ASCII tag
 * followed by its payload, with numbers and length prefixes written by BitConverter in the
 * machine's byte order. Encode takes the first matching type in a fixed order. It recurses into
 * dictionary values, list elements, other enumerables and enums, so nested structures come out
 * depth-first. Nulls are omitted entirely, and count prefixes count only non-null items.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using System.Linq;
using System.Collections;
using System.Net.Sockets;

public static class PritaRelSerialiser
{

    static void WriteFourCC(Stream stream, string s)
    {
        byte[] bytes = Encoding.ASCII.GetBytes(s);
        stream.Write(bytes, 0, bytes.Length);
    }

    static void WriteBytes(Stream stream, byte[] array)
    {
        stream.Write(array, 0, array.Length);
    }

    /// <summary>
    /// A null value writes nothing at all, not even a tag, so null elements inside a list are
    /// left out of the list count.
    /// </summary>
    public static void Encode(Stream stream, object obj)
    {
        if (obj == null)
            return;

        Type objType = obj.GetType();

        // The check order matters: string, byte[] and Dictionary<string, object> are all
        // IEnumerable and would otherwise fall into the generic list branch below.
        if (obj is bool)
        {
            WriteFourCC(stream, "bool");
            stream.WriteByte((bool)obj ? (byte)1 : (byte)0);
        }
        else if (obj is DateTime)
        {
            DateTime dateTime = (DateTime)obj;
            // Subtraction ignores DateTimeKind, so the value is measured as if it were UTC. For
            // example, one day and 30.9 seconds after the epoch gives 86430, with the fraction
            // truncated.
            TimeSpan timeSpan = dateTime - new DateTime(1970, 1, 1);
            uint seconds = (uint)timeSpan.TotalSeconds;

            WriteFourCC(stream, "tutc");
            WriteBytes(stream, BitConverter.GetBytes(seconds));
        }
        else if (obj is DateTimeOffset)
        {
            DateTimeOffset dateTimeOffset = (DateTimeOffset)obj;
            // The epoch is given with a zero offset, so the span is measured from UTC midnight;
            // the result is truncated to whole seconds just as above.
            TimeSpan timeSpan = dateTimeOffset - new DateTimeOffset(1970, 1, 1, 0, 0, 0, TimeSpan.Zero);
            uint seconds = (uint)timeSpan.TotalSeconds;

            WriteFourCC(stream, "tutc");
            WriteBytes(stream, BitConverter.GetBytes(seconds));
        }
        else if (obj is byte[])
        {
            WriteFourCC(stream, "blob");
            // A blob carries a four-byte length before the raw bytes, so an empty array writes
            // only the tag and a zero length.
            WriteBytes(stream, BitConverter.GetBytes((uint)((byte[])obj).Length));
            WriteBytes(stream, (byte[])obj);
        }
        else if (objType.IsSubclassOf(typeof(Stream)))
        {
            // Only the bytes from the stream's current position onward are sent, and reading
            // advances that position.
            long lengthLeftToWrite = ((Stream)obj).Length - ((Stream)obj).Position;

            WriteFourCC(stream, "blob");
            WriteBytes(stream, BitConverter.GetBytes((uint)lengthLeftToWrite));
            
            byte[] subBytes = new byte[4096];
            
            while (lengthLeftToWrite > 0)
            {
                int bytesRead = ((Stream)obj).Read(subBytes, 0, subBytes.Length);

                if (bytesRead <= 0)
                    break;

                stream.Write(subBytes, 0, bytesRead);
                lengthLeftToWrite -= bytesRead;
            }
        }
        else if (obj is byte)
        {
            WriteFourCC(stream, "ui08");
            stream.WriteByte((byte)obj);
        }
        else if (obj is UInt16)
        {
            WriteFourCC(stream, "ui16");
            WriteBytes(stream, BitConverter.GetBytes((UInt16)obj));
        }
        else if (obj is UInt32)
        {
            WriteFourCC(stream, "ui32");
            WriteBytes(stream, BitConverter.GetBytes((UInt32)obj));
        }
        else if (obj is UInt64)
        {
            WriteFourCC(stream, "ui64");
            WriteBytes(stream, BitConverter.GetBytes((UInt64)obj));
        }
        else if (obj is sbyte)
        {
            WriteFourCC(stream, "si08");
            // The cast keeps the two's-complement bit pattern, so -1 is written as 0xFF.
            stream.WriteByte((byte)(sbyte)obj);
        }
        else if (obj is Int16)
        {
            WriteFourCC(stream, "si16");
            WriteBytes(stream, BitConverter.GetBytes((Int16)obj));
        }
        else if (obj is Int32)
        {
            WriteFourCC(stream, "si32");
            WriteBytes(stream, BitConverter.GetBytes((Int32)obj));
        }
        else if (obj is Int64)
        {
            WriteFourCC(stream, "si64");
            WriteBytes(stream, BitConverter.GetBytes((Int64)obj));
        }
        else if (obj is float)
        {
            WriteFourCC(stream, "fp32");
            WriteBytes(stream, BitConverter.GetBytes((float)obj));
        }
        else if (obj is double)
        {
            WriteFourCC(stream, "fp64");
            WriteBytes(stream, BitConverter.GetBytes((double)obj));
        }
        else if (obj is string)
        {
            string str = (string)obj;
            // The length prefix counts UTF-8 bytes, not characters, so "é" is written with length
            // 2.
            byte[] bytes = UTF8Encoding.UTF8.GetBytes(str);

            WriteFourCC(stream, "dstr");
            WriteBytes(stream, BitConverter.GetBytes((UInt32)bytes.Length));
            WriteBytes(stream, bytes);
        }
        else if (obj is Dictionary<string, object>)
        {
            Dictionary<string, object> dic = (Dictionary<string, object>)obj;

            WriteFourCC(stream, "vdic");

            // Non-null values are counted first because the count precedes the entries. For
            // example, A=1 and B=null writes count 1 and only A.
            int accepted = 0;
            foreach (var pair in dic)
            {
                if (pair.Value != null)
                    accepted++;
            }

            WriteBytes(stream, BitConverter.GetBytes((UInt32)accepted));

            foreach (var pair in dic)
            {
                if (pair.Value == null)
                    continue;

                // Keys carry a one-byte length prefix and no tag. For example, key "Name" is
                // written as 4 followed by its four bytes.
                stream.WriteByte((byte) UTF8Encoding.UTF8.GetBytes(pair.Key).Length);
                WriteBytes(stream, UTF8Encoding.UTF8.GetBytes(pair.Key));
                Encode(stream, pair.Value);
            }
        }
        else if (obj is List<object>)
        {
            List<object> list = (List<object>)obj;
            WriteFourCC(stream, "vvtr");

            // Null elements are left out of the count and write nothing in the loop below, so the
            // count matches the elements actually written.
            WriteBytes(stream, BitConverter.GetBytes((UInt32)list.Count(v => v != null)));

            foreach (var val in list)
            {
                Encode(stream, val);
            }
        }
        else if (obj is IEnumerable)
        {
            // Arrays and other collections are copied into a List<object> so they share the vvtr
            // encoding. An int[] of 2 and 3 becomes vvtr, count 2, then two si32 values.
            List<object> list = new List<object>();
            foreach (var val in ((IEnumerable)obj))
            {
                list.Add(val);
            }

            Encode(stream, list);
        }
        else if (objType.IsEnum)
        {
            Type underlyingType = Enum.GetUnderlyingType(objType);
            // Enums are written as their underlying integer, so an int-based member with value 2
            // becomes si32 2, with no tag naming the enum.
            object enumValue = Convert.ChangeType(obj, underlyingType);
            Encode(stream, enumValue);
        }
        else
        {
            // Types with no branch, such as decimal or char, throw. This can happen inside a
            // nested value after earlier bytes were already written.
            throw new ArgumentException(string.Format("Cannot serialize object type: {0}", objType.FullName));
        }
    }
}
