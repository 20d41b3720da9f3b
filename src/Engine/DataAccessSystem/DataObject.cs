/*
 * Abstract base for data objects, each holding a two-level property store: a type-name hash maps
 * to a dictionary from property name to a boxed value. Subclasses implement Read, Write, Delete
 * and ComputeSyncStatus and use WriteProperty and ReadProperty to reach the store. Initialise
 * empties the store through Invalidate. Events raised through OnEventInternal go to whoever
 * subscribed to OnEvent.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Engine.DataAccessSystem
{
	[Serializable]
	public abstract class DataObject
	{

		public enum							DataObjectEvent
		{
			WriteStart,
			WriteFinish,

			ReadStart,
			ReadFinish,

			Delete,
		}

		public delegate void				OnDataObjectDelegate(DataObjectEvent e, bool withSuccess);
		
		/// <summary>
		/// Explicit accessors over the protected m_onEvent field, so subclasses can reach the
		/// delegate directly while outside code can only subscribe or unsubscribe.
		/// </summary>
		public event OnDataObjectDelegate	OnEvent
		{
			add { m_onEvent += value; }
			remove { m_onEvent -= value; }
		}
		
		
		public DataObject(DataAccessManager manager)
		{
			m_manager = manager;
			m_dataBlob = new DataBlob();
		}
		
		public abstract void				Read();
		public abstract void				Write();
		public abstract void                Delete();

		public abstract bool				ComputeSyncStatus();
		
		public void							OnEventInternal(DataObjectEvent e, bool withSuccess)
		{
			// Without this check, raising an event with no subscribers would throw
			// NullReferenceException.
			if (m_onEvent != null)
			{
				m_onEvent(e, withSuccess);
			}
		}

		public virtual void					Initialise()
		{
			Invalidate();
		}

		public virtual void					Shutdown()
		{
		}


		/// <summary>
		/// Creates the inner dictionary for a type hash on first use; a second write to the same
		/// name replaces the value, so each name keeps at most one entry.
		/// </summary>
		public void							WriteProperty(int typeNameHash, string propertyName, object value)
		{
			if (!m_dataBlob.ContainsKey(typeNameHash))
			{
				m_dataBlob.Add(typeNameHash, new DataBlobProperty());
			}

			if (!m_dataBlob[typeNameHash].ContainsKey(propertyName))
			{
				m_dataBlob[typeNameHash].Add(propertyName, value);
			}
			else
			{
				m_dataBlob[typeNameHash][propertyName] = value;
			}
		}

		/// <summary>
		/// Returns null both for a missing key and for a stored null, so callers cannot tell the
		/// two apart.
		/// </summary>
		public object						ReadProperty(int typeNameHash, string propertyName)
		{
			if (m_dataBlob.ContainsKey(typeNameHash) && m_dataBlob[typeNameHash].ContainsKey(propertyName))
			{
				return m_dataBlob[typeNameHash][propertyName];
			}

			return null;
		}

		public virtual void				Invalidate()
		{
			m_dataBlob.Clear();
		}

		/// <summary>
		/// Returns the live key view of the store, so later writes or Invalidate change what a
		/// caller sees.
		/// </summary>
		public Dictionary<int, DataBlobProperty>.KeyCollection GetListOfDataTypeHashes()
		{
			return m_dataBlob.Keys;
		}

		[Serializable]
		public class DataBlobProperty :Dictionary<string, object>
		{
			public DataBlobProperty()
			{
			}

			/// <summary>
			/// Dictionary implements ISerializable, so this constructor is what lets the runtime
			/// rebuild the instance during deserialization.
			/// </summary>
			protected DataBlobProperty(SerializationInfo info, StreamingContext context)
				: base(info, context)
			{
			}
		}

		[Serializable]
		public class DataBlob :Dictionary<int, DataBlobProperty>
		{
			public DataBlob()
				: base()
			{
			}

			protected DataBlob(SerializationInfo info, StreamingContext context)
				: base(info, context)
			{
			}
		}

		/// <summary>
		/// Example output for one entry: "[Type.Name] = ", then " [hash] = ", then " - Rank : 5 ",
		/// each followed by a newline.
		/// </summary>
		public virtual string DumpToString()
		{
			string packageTypeName = this.GetType().FullName;

			string fullString = string.Format("[{0}] = \n", packageTypeName);
			foreach (KeyValuePair<int, DataBlobProperty> subkv in m_dataBlob)
			{
				fullString += string.Format(" [{0}] = \n", subkv.Key);
				foreach (KeyValuePair<string, object> subsubkv in subkv.Value)
				{
					fullString += string.Format(" - {0} : {1} \n", subsubkv.Key, subsubkv.Value);
				}
			}

			return fullString;
		}

		protected DataBlob					m_dataBlob;
		protected DataAccessManager			m_manager;
		protected OnDataObjectDelegate		m_onEvent;
	}
}
