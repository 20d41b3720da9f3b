/*
 * A ScriptableObject whose fields tagged with DataAccessPropertyAttribute mirror properties held
 * by the manager's data objects, found through cached reflection. Each property is addressed by
 * the hash of this DAO's full type name plus the field name, so the same key recurs in Read,
 * Write, Prepare and the sync checks. Reset fills fields from attribute defaults, Read pulls DO
 * values into fields, Write and Prepare push field values out, and a desync flag set records which
 * property categories are known to differ. initialise must come first, since every call through
 * m_manager needs it.
 */
using System;
using System.Security.Cryptography;
using System.Reflection;
using UnityEngine;
using Engine.DataAccessSystem;

namespace Engine.DataAccessSystem
{
	[DebugLogOptions((DebugMessageType.Data | DebugMessageType.Online), typeof(DataAccessObject), ShowTimeStamp=false, ShowHierarchyIndicator = false, ShowLog = DebugEntryManager.ShowLogMode.On, ShowPropertyLayout = true)]
	public class DataAccessObject : ScriptableObject
	{
		public DataAccessObject()
		{
		}
		
		public DataAccessManager DataManager
		{
			get	{ return m_manager; }
		}
		
		public DataAccessPropertyFlags FlagsDesync
		{
			get { return m_flagsDesync; }
		}

		public void MarkAsDesync(DataAccessPropertyFlags flags = DataAccessPropertyFlags.All)
		{
			m_flagsDesync |= flags;
		}
		
		public bool IsSync(DataAccessPropertyFlags flags)
		{
			return (m_flagsDesync & flags) == 0;
		}
		
		private void MarkAsSync(DataAccessPropertyFlags flags)
		{
			m_flagsDesync = m_flagsDesync & ~(flags);
		}


		/// <summary>
		/// Fetched once per instance; includes non-public instance fields declared on this type.
		/// </summary>
		public FieldInfo[] FieldInfos
		{
			get
			{
				if (m_fieldInfos == null)
				{
					BindingFlags bindingFlags = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy;
					m_fieldInfos = GetType().GetFields(bindingFlags);
				}
				
				return m_fieldInfos;
			}
		}

		/// <summary>
		/// Union of the flags of every tagged field, computed once. Reset, Read, Write, Prepare and
		/// ComputeSyncStatus use it to skip the field walk when no field is concerned; fields
		/// tagged CloudAuthored and NetworkShared give CloudAuthored|NetworkShared.
		/// </summary>
		public DataAccessPropertyFlags FieldsFlags
		{
			get
			{
				if (!m_fieldFlagsInitialised)
				{
					m_fieldsFlags = DataAccessPropertyFlags.None;
					foreach (FieldInfo @field in FieldInfos)
					{
						object[] attributes = @field.GetCustomAttributes(typeof(DataAccessPropertyAttribute), true);
						if (attributes.Length > 0) 
						{
							DataAccessPropertyAttribute dataAccessAttr = (DataAccessPropertyAttribute)attributes[0];
							m_fieldsFlags |= dataAccessAttr.Flags;
						}
					}

					m_fieldFlagsInitialised = true;
				}

				return m_fieldsFlags;
			}
		}
		
		/// <summary>
		/// Names the asset after the type and owner id, e.g. a DAOPlayerStats for id "7" becomes
		/// DAOPlayerStats_7.
		/// </summary>
		public void initialise(DataAccessManager manager)
		{
			// Keep the link with the source
			m_manager = manager;
			name = GetType().Name + "_" + manager.GetId();
		}
		
		/**
		 * Return a data access object to its base values, no IO involved
		 */
		public virtual void Reset(DataAccessPropertyFlags flags)
		{			
			// With no tagged field in the request, the flags are still cleared from the desync
			// set.
			if ((flags & FieldsFlags) == 0)
			{
				MarkAsSync(flags);

				return;
			}

			foreach (FieldInfo field in FieldInfos)
			{
				object[] attributes = field.GetCustomAttributes(typeof(DataAccessPropertyAttribute), true);
				if (attributes.Length > 0) 
				{
					DataAccessPropertyAttribute dataAccessAttr = (DataAccessPropertyAttribute)attributes[0];
					if ((dataAccessAttr.Flags & flags) == 0) // Means the field is not targeted by the current reset
					{
						continue;
					}

					if (dataAccessAttr.IgnoreDefaultReset)
					{
						continue;
					}

					// A null default is resolved by type: strings become empty, arrays become
					// empty arrays of the same rank (int[,] gets 0 by 0), and other types get a
					// new instance, which is the zero value for value types and needs a public
					// parameterless constructor for classes.
					if (dataAccessAttr.DefaultValue == null)
					{
						if (field.FieldType == typeof(string))
						{
							field.SetValue(this, string.Empty);
						}
						else if (field.FieldType.IsArray)
						{
							field.SetValue(this, Array.CreateInstance(field.FieldType.GetElementType(), new int[field.FieldType.GetArrayRank()]));
						}
						else
						{
							field.SetValue(this, Activator.CreateInstance(field.FieldType));
						}
					}
					else
					{
						field.SetValue(this, dataAccessAttr.DefaultValue);
					}	
				}
			}

			MarkAsSync(flags);
		}
		
		/// <summary>
		/// Returns false only when the request and the field share ServerShared or NetworkShared
		/// and this side has authority, so the authority keeps its own shared value. E.g. for
		/// request NetworkShared on a NetworkShared field, a non-authority copies the DO value and
		/// the authority keeps its field.
		/// </summary>
		public bool ShouldOverride(DataAccessPropertyFlags requestFlags, DataAccessPropertyFlags fileFlags)
		{
			// Shared data (network or server) is not overridden when we are the authority
			DataAccessPropertyFlags authrorityFlags = requestFlags & fileFlags;
			if ((authrorityFlags & (DataAccessPropertyFlags.ServerShared| DataAccessPropertyFlags.NetworkShared)) != 0)
			{
				if (!m_manager.GetAuthority())
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			
			return true;
		}

		/**
		 * Fill the DAO with read values
		 */
		public virtual void Read(DataAccessPropertyFlags flags)
		{
			if ((flags & FieldsFlags) != 0)
			{
				int typeNameHash = HashUtils.HashString(GetType().FullName);

				foreach (FieldInfo field in FieldInfos)
				{
					object[] attributes = field.GetCustomAttributes(typeof(DataAccessPropertyAttribute), true);
					if (attributes.Length > 0) 
					{
						DataAccessPropertyAttribute dataAccessAttr = (DataAccessPropertyAttribute)attributes[0];
						DataAccessPropertyFlags wantedFlags = dataAccessAttr.Flags & flags;
						if (wantedFlags != 0 ) // We request this property
						{						
							// wantedFlags narrows the lookup to the DO types both requested and
							// tagged on the field.
							object affectation = m_manager.ReadProperty(wantedFlags, typeNameHash, field.Name);
							// A null from the DO, a forbidden override or a value of an unrelated
							// type leaves the field untouched.
							if (affectation != null && ShouldOverride(flags, dataAccessAttr.Flags) && GenericUtils.IsSameOrSubclass(field.FieldType, affectation.GetType()))
							{
								field.SetValue(this, affectation);
							}
						}
					}
				}
			}

			// Called even when nothing was read, so Read always clears the requested desync bits.
			MarkAsSync(flags);
		}

		/**
		 * Collect the data from DAO
		 */
		public virtual void Write(DataAccessPropertyFlags flags)
		{
			if ((flags & FieldsFlags) != 0)
			{
				int typeNameHash = HashUtils.HashString(GetType().FullName);

				foreach (FieldInfo field in FieldInfos)
				{
					object[] attributes = field.GetCustomAttributes(typeof(DataAccessPropertyAttribute), true);
					if (attributes.Length > 0) 
					{
						DataAccessPropertyAttribute dataAccessAttr = (DataAccessPropertyAttribute)attributes[0];
						DataAccessPropertyFlags wantedFlags = dataAccessAttr.Flags & flags;
						if (wantedFlags != 0 ) // We want to write this property
						{							
							// Each field value goes to every matched DO through the manager.
							m_manager.WriteProperty(wantedFlags, typeNameHash, field.Name, field.GetValue(this));
						}
					}
				}
			}

			MarkAsSync(flags);
		}

		public void Prepare(DataAccessPropertyFlags flags)
		{
			if ((flags & FieldsFlags) == 0)
			{
				return;
			}

			int typeNameHash = HashUtils.HashString(GetType().FullName);
			
			foreach (FieldInfo field in FieldInfos)
			{
				object[] attributes = field.GetCustomAttributes(typeof(DataAccessPropertyAttribute), true);
				if (attributes.Length > 0) 
				{
					DataAccessPropertyAttribute dataAccessAttr = (DataAccessPropertyAttribute)attributes[0];
					DataAccessPropertyFlags wantedFlags = dataAccessAttr.Flags & flags;
					// A null read covers both an absent property and one stored as null, and
					// either gets the current field value.
					if (wantedFlags != 0 ) // Write the property only if the DO does not hold it yet
					{
						object value = m_manager.ReadProperty(wantedFlags, typeNameHash, field.Name);
						if (value == null)
						{
							m_manager.WriteProperty(wantedFlags, typeNameHash, field.Name, field.GetValue(this));
						}
					}
				}
			}
		}
		
		/**
		 * Computes if the dao is sync'ed, i.e. its value matches the DO data
		 */
		public bool ComputeSyncStatus(DataAccessPropertyFlags flags, bool inDepth)
		{
			// A category already flagged as desynced answers false without reading any DO.
			if (!IsSync(flags)) // Avoid opening cloud data etc...
			{
				return false;
			}

			if (inDepth)
			{
				if ((flags & FieldsFlags) == 0)
				{
					return true;
				}

				foreach (FieldInfo field in FieldInfos)
				{
					if (!ComputeSyncStatusForField(field, flags))
					{
						return false;
					}
				}

				// if it was false, MarkAsDesync has been called
			}
			
			return true;
		}

		public bool ComputeSyncStatusForField(FieldInfo field, DataAccessPropertyFlags flags)
		{
			int typeNameHash = HashUtils.HashString(GetType().FullName);
			
			object[] attributes = field.GetCustomAttributes(typeof(DataAccessPropertyAttribute), true);
			if (attributes.Length > 0) 
			{
				DataAccessPropertyAttribute dataAccessAttr = (DataAccessPropertyAttribute)attributes[0];
				DataAccessPropertyFlags wantedFlags = dataAccessAttr.Flags & flags;
				if (wantedFlags != 0 ) // We want to check this property
				{
					object value = field.GetValue(this);
					
					// Null fields and reference-type fields other than string always count as in
					// sync; only value types and strings are compared.
					if (value != null)
					{
						Type type = value.GetType();
						
						// Reference types other than strings are not compared
						if (value != null && type.IsClass && type != typeof(string))
						{
							return true;
						}

						object affectation = m_manager.ReadProperty(wantedFlags, typeNameHash, field.Name);
						if (value != null)
						{							
							// Equals on boxed values also compares runtime types, so an int 3 in
							// the field against a long 3 in the DO counts as a mismatch.
							bool writeSuccess = value.Equals(affectation);
							if (writeSuccess) // Success, no writing involved
							{
								return true;
							}
							else // we have an unsynched data, wake up this category flags
							{
								// Flags the mismatched categories so later IsSync calls fail until
								// Reset, Read or Write clears them.
								MarkAsDesync(wantedFlags);
								return false;
							}
						}
					}
				}
			}

			return true;
		}
		
		// Dump
		public string DumpToString()
		{
			int typeNameHash = HashUtils.HashString(GetType().FullName);
			string str = string.Format("[{0}] = \n", name);

			foreach (FieldInfo field in FieldInfos)
			{
				object[] attributes = field.GetCustomAttributes(typeof(DataAccessPropertyAttribute), true);
				if (attributes.Length > 0) 
				{
					DataAccessPropertyAttribute dataAccessAttr = (DataAccessPropertyAttribute)attributes[0];
					DataAccessPropertyFlags wantedFlags = dataAccessAttr.Flags;
					object value = field.GetValue(this);
					// Shows each field value beside the DO value in parentheses; the lookup uses
					// all the field's flags, in restricted mode.
					object valueDO = m_manager.ReadProperty(wantedFlags, typeNameHash, field.Name);
					str += string.Format(" - {0} : {1} ({2})\n", field.Name, value, valueDO);
				}
			}
			
			return str;
		}
		
		// Private members
		private DataAccessManager m_manager;
		
		/// <summary>
		/// A set bit means that category is known to differ from the DOs; MarkAsSync clears it.
		/// </summary>
		private DataAccessPropertyFlags m_flagsDesync;
		
		// Cache reflection info
		private FieldInfo[] m_fieldInfos = null;
		
		private DataAccessPropertyFlags m_fieldsFlags = DataAccessPropertyFlags.None;
		private bool m_fieldFlagsInitialised = false;
	}
}
