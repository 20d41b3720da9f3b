using UnityEngine.Networking;
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Engine.DataAccessSystem
{
    /// <summary>
    /// Data object whose properties are sent as one binary blob keyed by DAO type hash.
    /// </summary>
    [System.Serializable]
    public class DONetworked : DataObject
    {
        /// <summary>
        /// Wire format is the net id, a length-prefixed blob, then the writer's cumulative hash.
        /// The receiver keeps that hash as its reader hash.
        /// </summary>
        public class DONetworkedMessage : MessageBase
        {
            /// <summary>
            /// Stays 0 until a message is received, and ComputeSyncStatus treats 0 as nothing to
            /// compare.
            /// </summary>
            public int m_readerCumulativeHash;
            /// <summary>
            /// 0 means no send has been confirmed yet, so the first change check always reports a
            /// change.
            /// </summary>
            public int m_previousWriterCumulativeHash;

            public uint m_netId = NetworkInstanceId.Invalid.Value;

            public NetworkUtils.Writer m_writer = new NetworkUtils.Writer();
            public NetworkUtils.Reader m_reader = new NetworkUtils.Reader();
            public DONetworkedMessage() : base() { }

            public override void Serialize(NetworkWriter networkWriter)
            {
                networkWriter.Write(m_netId);
                networkWriter.WriteBytesFull(m_writer.ToArray());
                networkWriter.Write(WriterCumulativeHash);
    }

    public override void Deserialize(NetworkReader networkReader)
    {
        m_netId = networkReader.ReadUInt32();
        // A null blob leaves m_reader null, which makes Read return without doing anything.
        byte[] bytes = networkReader.ReadBytesAndSize();
        if (bytes != null)
        {
            m_reader = new NetworkUtils.Reader(bytes);
        }
        else
        {
            m_reader = null;
        }
        m_readerCumulativeHash = networkReader.ReadInt32();
    }

    public int WriterCumulativeHash
    {
        get { return m_writer.CumulativeHash; }
    }

    public int ReaderCumulativeHash
    {
        get { return m_readerCumulativeHash; }
    }

    public uint NetId
    {
        get { return m_netId; }
    }
}

DataAccessPropertyFlags m_usedPropertyFlag;

DONetworkedMessage m_networkDataBlob = new DONetworkedMessage();

public DONetworked(DataAccessManager manager, DataAccessPropertyFlags usedPropertyFlag)
    : base(manager)
{
    m_usedPropertyFlag = usedPropertyFlag;
}

public DataAccessPropertyFlags UsedPropertyFlag
{
    get { return m_usedPropertyFlag; }
}

public DONetworkedMessage NetworkDataBlob
{
    get { return m_networkDataBlob; }
}

/// <summary>
/// The blob is a sequence of pairs: an Int32 type hash, then a length-prefixed block of values.
/// Values are decoded in the key order of the local property table, so both ends must hold the same
/// keys in the same order.
/// </summary>
public override void Read()
{
        if (m_networkDataBlob.m_reader == null)
        {
            return;
        }

        // we might have been deleted before doing a write;
        if (m_manager.GetNetId() == NetworkInstanceId.Invalid.Value)
        {
            return;
        }

        OnEventInternal(DataObject.DataObjectEvent.ReadStart, true);

        // always make sure we start with a valid postion, maybe not needed since we dont write it back so we only read it, once.
        m_networkDataBlob.m_reader.SeekZero();

        // we will encounter the same datatype multiple times, to overcome this we use an exception for the reflected datatypes and allow seeing the same data types.
        // for non struct like data we will genreate a less human readable hash value that can be used however.
        while ((ulong)m_networkDataBlob.m_reader.Position < (ulong)m_networkDataBlob.m_reader.Length)
        {
            int typeHashCode = m_networkDataBlob.m_reader.ReadInt32();
            // A type not seen before gets an empty table. With no keys, its block is skipped on
            // this pass, and the DAO is prepared so it can fill keys for a later pass.
            if (m_dataBlob.ContainsKey(typeHashCode) == false)
            {
                // switch on hash code
                m_dataBlob.Add(typeHashCode, new DataBlobProperty());

                Type dao = DataAccessManager.GetDAOTypeFromTypeHashCode(typeHashCode);
                if (dao != null)
                {
                    // prepare the DAO so that it can read the data back next frame - it's too late to read it this frame             
                    DataAccessObject daoInstance = m_manager.GetDAOFromType(dao);
                    daoInstance.Prepare(m_usedPropertyFlag);
                }
            }

            byte[] readBytes = m_networkDataBlob.m_reader.ReadBytesAndSize();
            NetworkUtils.Reader blobReader = new NetworkUtils.Reader(readBytes);
            // Keys are copied first because the loop assigns into the same table while walking its
            // keys.
            List<string> readKeys = new List<string>((Dictionary<string, object>.KeyCollection)(m_dataBlob[typeHashCode]).Keys);
            for (int i = 0; i < readKeys.Count; ++i)
            {
                string readKey = readKeys[i];
                // The stored value supplies the type to decode, so entries holding null are
                // skipped.
                if (m_dataBlob[typeHashCode] != null &&
                    m_dataBlob[typeHashCode][readKey] != null)
                {
                    // use long lived Type object instead of our generic TYPE_T object
                    Type type = m_dataBlob[typeHashCode][readKey].GetType();
                    object readValue = blobReader.ReadObjectWithType(type);
                    if (readValue != null)
                    {
                        // Enums arrive as their underlying number and other values may arrive as a
                        // different type, so both are coerced back to the stored type.
                        if (type.IsEnum == true)
                        {
                            readValue = Enum.ToObject(type, readValue);
                        }
                        else if (readValue.GetType() != type)
                        {
                            readValue = Convert.ChangeType(readValue, type);
                        }

                        m_dataBlob[typeHashCode][readKey] = readValue;
                    }
                }
            }
        }

        OnEventInternal(DataObject.DataObjectEvent.ReadFinish, true);
    }
    public override void Write()
    {
        // we might have been deleted before doing a write;
        if (m_manager.GetNetId() == NetworkInstanceId.Invalid.Value)
        {
            return;
        }

        OnEventInternal(DataObject.DataObjectEvent.WriteStart, true);
                
        // Stamped with the current net id so ComputeSyncStatus can detect a blob written under
        // another id.
        m_networkDataBlob.m_netId = m_manager.GetNetId();
        
        // write all data we recorded
        m_networkDataBlob.m_writer.Clear();
        // Each entry is written as its type hash followed by one length-prefixed block of values
        // in table order, which is the layout Read expects.
        foreach (KeyValuePair<int, DataBlobProperty> entry in m_dataBlob)
        {
            m_networkDataBlob.m_writer.Write(entry.Key);
            NetworkUtils.Writer valueWriter = new NetworkUtils.Writer();
            foreach (KeyValuePair<string, object> entryValue in entry.Value)
            {
                valueWriter.Write(entryValue.Value);
            }

            m_networkDataBlob.m_writer.WriteBytesFull(valueWriter.ToArray());
        }

        OnEventInternal(DataObject.DataObjectEvent.WriteFinish, true);
    }
    /// <summary>
    /// Reports out of sync when the blob was stamped with another net id, or when received data has
    /// a hash that differs from the current writer's.
    /// </summary>
    public override bool ComputeSyncStatus()
    {
        // are we not part of a networked group - thereby no sync required, merging may be needed
        if (m_manager.GetNetId() == NetworkInstanceId.Invalid.Value)
        {
            return true;
        }
        // we can be overwritten by another peer, if this happens we need to invalidate ourselves and merge data
        if (m_manager.GetNetId() != m_networkDataBlob.m_netId)
        {
            return false;
        }

        // is there processed data (sum of both local  - until next event - and remote data) back to is the local data stale and outdated
        if (m_networkDataBlob.ReaderCumulativeHash != 0 && 
            m_networkDataBlob.WriterCumulativeHash != m_networkDataBlob.ReaderCumulativeHash)
        {
            return false;
        }
        
        return true;
    }

    public override void Delete()
    {
            
    }

    /// <summary>
    /// Returns true until ValidateSending has recorded a send, and afterwards whenever the writer
    /// hash differs from the recorded one.
    /// </summary>
    public bool IsNewWriterDifferentThanPreviousWriter()
    {
        // check if we sent yet ?
        if (m_networkDataBlob.m_previousWriterCumulativeHash != 0 &&
            m_networkDataBlob.WriterCumulativeHash == m_networkDataBlob.m_previousWriterCumulativeHash)
        {
            // we changed nothing, nothning changed
            return false;
        }

        return true;
    }

    /// <summary>
    /// Call after a send so the next change check compares against this blob.
    /// </summary>
    public void ValidateSending()
    {
        m_networkDataBlob.m_previousWriterCumulativeHash = m_networkDataBlob.WriterCumulativeHash;        
    }

    public override string DumpToString()
    {
        string should_debug_output = string.Empty;

        // Only NetworkAuthored gets its own label; every other flag is shown as shared.
        if (m_usedPropertyFlag == DataAccessPropertyFlags.NetworkAuthored)
        {
            should_debug_output += "[NetworkAuthoredDataBlob]";
        }
        else
        {
            should_debug_output += "[NetworkSharedDataBlob]";
        }

        should_debug_output += string.Format("m_writer = \n {0} \n", (m_networkDataBlob.m_writer != null ? m_networkDataBlob.m_writer.AsArray().ToString() : "null"));
        should_debug_output += string.Format("m_reader = \n {0} \n", (m_networkDataBlob.m_reader != null ? m_networkDataBlob.m_reader.AsArray().ToString() : "null"));

        return base.DumpToString() + should_debug_output;
    }
}
}
