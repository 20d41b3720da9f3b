/*
 * Owns the storage layers for one data owner, the data objects kept one per DataObjectTypes slot,
 * and the typed views over them, the data access objects, and moves property values between the
 * two. Property flags are turned into a bit mask of DO slots by ComputeTypeFlagsFromPropertyFlags,
 * and the flag-driven operations walk the slots whose bit is set and skip empty ones. Read loads
 * the DOs, then Prepare creates DAOs for the data found and seeds missing values, then each DAO
 * pulls its fields. Write runs the other way: DAOs push their fields, then the DOs persist. Nearly
 * every member does nothing until Initialise has been called.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Engine.DataAccessSystem;

namespace Engine.DataAccessSystem
{
	public class DataAccessManager
	{
		/// <summary>
		/// The owner type fixes, once, which DO slots are filled; slots left out stay null and
		/// every loop below skips them, so PersonaClone ends up with no storage at all. The four
		/// delegates are stored before the switch because the DO factories already call back into
		/// this manager; for example, DOClouded.GetPlatformDataObject calls GetAuthority and GetId.
		/// </summary>
		public DataAccessManager(DataOwnerType ownerType, Func<string> getIdDelegate, Func<uint> getNetIdDelegate, Func<bool> getAuthorityDelegate, Func<string> getPlatformIdDelegate)
		{
			// Make sure the DAO are registered first
			RegisterDAOS();
			GetIdDelegate = getIdDelegate;
			GetNetIdDelegate = getNetIdDelegate;
			GetAuthorityDelegate = getAuthorityDelegate;
			GetPlatformIdDelegate = getPlatformIdDelegate;

			m_ownerType = ownerType;
			// Sized to the enum member count so a DataObjectTypes value can be used directly as an
			// index.
			m_dataObjectArray = new DataObject[(int)EnumUtils.Count<DataObjectTypes>()];

			switch (m_ownerType)
			{
				case DataOwnerType.Config:
				{
					// Machine-wide settings: playerIndependant is true, so the factory builds a
					// file-backed DO whatever the authority.
					m_dataObjectArray[(int)DataObjectTypes.Cloud] = DOClouded.GetPlatformDataObject(this, true, false);
					break;
				}

				case DataOwnerType.LevelLoadingContext:
				{
					m_dataObjectArray[(int)DataObjectTypes.NetworkAuthored] = new DONetworked(this, DataAccessPropertyFlags.NetworkAuthored);
					break;
				}

				case DataOwnerType.Lobby:
				{
					m_dataObjectArray[(int)DataObjectTypes.NetworkAuthored] = new DONetworked(this, DataAccessPropertyFlags.NetworkAuthored);
					break;
				}

				case DataOwnerType.PersonaGuest:
				{
					m_dataObjectArray[(int)DataObjectTypes.NetworkShared] = new DONetworked(this, DataAccessPropertyFlags.NetworkShared);
					m_dataObjectArray[(int)DataObjectTypes.NetworkAuthored] = new DONetworked(this, DataAccessPropertyFlags.NetworkAuthored);
					m_dataObjectArray[(int)DataObjectTypes.NetworkSignal_VehicleSelection] = new DONetworkSignal(this, new VehicleSelectionSignal(), Player.LobbyGroup.ELobbyType.GameLobby);
					m_dataObjectArray[(int)DataObjectTypes.NetworkSignal_SyncPoints] =  new DONetworkSignal(this, new SyncPointsSignal(), Player.LobbyGroup.ELobbyType.GameLobby);
					m_dataObjectArray[(int)DataObjectTypes.NetworkSignal_DataChecksum] =  new DONetworkSignal(this, new DataChecksumSignal(), Player.LobbyGroup.ELobbyType.GameLobby);
					// The guest passes isPlayer true to DOPlatform's factory, unlike Persona and
					// PersonaLeadPlayer.
					m_dataObjectArray[(int)DataObjectTypes.Platform] = DOPlatform.GetPlatformDataObject(this, false, true);
					break;
				}

				case DataOwnerType.Persona:
				{
					m_dataObjectArray[(int)DataObjectTypes.NetworkShared] = new DONetworked(this, DataAccessPropertyFlags.NetworkShared);
					m_dataObjectArray[(int)DataObjectTypes.NetworkAuthored] = new DONetworked(this, DataAccessPropertyFlags.NetworkAuthored);
					m_dataObjectArray[(int)DataObjectTypes.NetworkSignal_VehicleSelection] = new DONetworkSignal(this, new VehicleSelectionSignal(), Player.LobbyGroup.ELobbyType.GameLobby);
					m_dataObjectArray[(int)DataObjectTypes.NetworkSignal_SyncPoints] =  new DONetworkSignal(this, new SyncPointsSignal(), Player.LobbyGroup.ELobbyType.GameLobby);
					m_dataObjectArray[(int)DataObjectTypes.NetworkSignal_DataChecksum] =  new DONetworkSignal(this, new DataChecksumSignal(), Player.LobbyGroup.ELobbyType.GameLobby);
					m_dataObjectArray[(int)DataObjectTypes.NetworkSignal_FrontEndInfo] =  new DONetworkSignal(this, new FrontEndInfoSignal(), Player.LobbyGroup.ELobbyType.FrontendLobby);
					m_dataObjectArray[(int)DataObjectTypes.Platform] = DOPlatform.GetPlatformDataObject(this, false, false);
					break;
				}
				
				case DataOwnerType.PersonaNPC:
				{
					m_dataObjectArray[(int)DataObjectTypes.NetworkShared] = new DONetworked(this, DataAccessPropertyFlags.NetworkShared);
					m_dataObjectArray[(int)DataObjectTypes.NetworkAuthored] = new DONetworked(this, DataAccessPropertyFlags.NetworkAuthored);
					m_dataObjectArray[(int)DataObjectTypes.NetworkSignal_VehicleSelection] = new DONetworkSignal(this, new VehicleSelectionSignal(), Player.LobbyGroup.ELobbyType.GameLobby);
					// Platform DO needs to be registered with this type as gets public data
					m_dataObjectArray[(int)DataObjectTypes.Platform] = DOPlatform.GetPlatformDataObject(this, true, false);
					break;
				}

				case DataOwnerType.PersonaLeadPlayer:
				{
					// The cloud DO is built only when this side has authority; otherwise the
					// factory returns null and the Cloud slot stays empty.
					m_dataObjectArray[(int)DataObjectTypes.Cloud] = DOClouded.GetPlatformDataObject(this, false, true);
					m_dataObjectArray[(int)DataObjectTypes.Server] = new DOServerAuthored(this);
					m_dataObjectArray[(int)DataObjectTypes.NetworkShared] = new DONetworked(this, DataAccessPropertyFlags.NetworkShared);
					m_dataObjectArray[(int)DataObjectTypes.NetworkAuthored] = new DONetworked(this, DataAccessPropertyFlags.NetworkAuthored);
					m_dataObjectArray[(int)DataObjectTypes.NetworkSignal_VehicleSelection] = new DONetworkSignal(this, new VehicleSelectionSignal(), Player.LobbyGroup.ELobbyType.GameLobby);
					m_dataObjectArray[(int)DataObjectTypes.NetworkSignal_SyncPoints] =  new DONetworkSignal(this, new SyncPointsSignal(), Player.LobbyGroup.ELobbyType.GameLobby);
					m_dataObjectArray[(int)DataObjectTypes.NetworkSignal_DataChecksum] =  new DONetworkSignal(this, new DataChecksumSignal(), Player.LobbyGroup.ELobbyType.GameLobby);
					m_dataObjectArray[(int)DataObjectTypes.NetworkSignal_FrontEndInfo] =  new DONetworkSignal(this, new FrontEndInfoSignal(), Player.LobbyGroup.ELobbyType.FrontendLobby);
					m_dataObjectArray[(int)DataObjectTypes.Platform] = DOPlatform.GetPlatformDataObject(this, false, false);
					break;
				}				
				
				case DataOwnerType.PersonaClone:
				{
					break;
				}
			}

			m_dataAccessList = new List<DataAccessObject>();
		}

		/// <summary>
		/// Shared by all managers and keyed by HashUtils.HashString of the DAO type's full name,
		/// the same hash DAOs use as the property type key, which lets Prepare map DO contents back
		/// to a DAO type.
		/// </summary>
		static Dictionary<int, Type> m_daoDictionary = new Dictionary<int, Type>();
		/// <summary>
		/// Called from every constructor; repeats are harmless because RegisterDAO skips keys
		/// already present.
		/// </summary>
		public static void RegisterDAOS()
		{
			RegisterDAO(typeof(DAOConfig));
			RegisterDAO(typeof(Player.DAOLobby));
			RegisterDAO(typeof(Player.DAOPlayerCustomisation));
			RegisterDAO(typeof(Player.DAOPlayerOptions));
			RegisterDAO(typeof(Player.DAOPlayerProgression));
			RegisterDAO(typeof(Player.DAOPlayerSeason));
			RegisterDAO(typeof(Player.DAOPlayerStats));
			RegisterDAO(typeof(Player.DAOPlayerUnlocks));
			RegisterDAO(typeof(Player.DAOSyncPoint));
			RegisterDAO(typeof(Gameplay.DAOLevelLoading));
			RegisterDAO(typeof(Engine.Achievements.DAOAchievements));
		}

		public static void RegisterDAO(Type daoType)
		{
			string codedName = daoType.FullName;
			int key = HashUtils.HashString(codedName);
			// A second type whose name hashes to a key already taken is dropped, so the first
			// registration wins.
			if (!m_daoDictionary.ContainsKey(key))
			{
				m_daoDictionary.Add(key, daoType);
			}
		}
		
		public static Type GetDAOTypeFromTypeHashCode(int typeNameHash)
		{
			Type daoType;
			// TryGetValue leaves daoType null for an unknown hash, so callers get null rather than
			// an exception.
			m_daoDictionary.TryGetValue(typeNameHash, out daoType);
			return daoType;
		}


		#region Callback management
		/// <summary>
		/// Supplied by the owner; GetId, GetNetId, GetAuthority and PlatformId invoke these
		/// directly, so a null delegate throws there.
		/// </summary>
		public Func<string> GetPlatformIdDelegate;
		public Func<string> GetIdDelegate;
		public Func<uint> GetNetIdDelegate;
		public Func<bool> GetAuthorityDelegate;
		public Func<bool> OnCloudLoadedDelegate;
		
		public string GetId()
		{
			return GetIdDelegate();
		}

		public uint GetNetId()
		{
			return GetNetIdDelegate();
		}

		public bool GetAuthority()
		{
			return GetAuthorityDelegate();
		}
		public string PlatformId
		{
			get
			{
				return GetPlatformIdDelegate();
			}
		}
		#endregion

		#region Properties
		public DataOwnerType OwnerType
		{
			get	{ return m_ownerType; }
			// Changing the owner type later does not rebuild the DO array, which stays as the
			// constructor built it.
			set	{ m_ownerType = value; }
		}
		
		public DataObject[] DataObjectArray
		{
			get { return m_dataObjectArray; }
		}
		
		public List<DataAccessObject> DataAccessList
		{
			get { return m_dataAccessList; }
		}
		#endregion

		#region External events
		public void RegisterToEvents(DataObjectTypes DOType, DataObject.OnDataObjectDelegate del)
		{
			// An empty slot for this type makes the subscription a silent no-op.
			DataObject dataObject = m_dataObjectArray[(uint)DOType];
			if (dataObject != null)
			{
				dataObject.OnEvent += del;
			}
		}

		public void UnregisterToEvents(DataObjectTypes DOType, DataObject.OnDataObjectDelegate del)
		{
			DataObject dataObject = m_dataObjectArray[(uint)DOType];
			if (dataObject != null)
			{
				dataObject.OnEvent -= del;
			}
		}
		#endregion

		#region Trough lifecycle
		/// <summary>
		/// Sets the flag before initialising each non-null DO; until then Delete, Reset, Read,
		/// Write, Prepare and the property calls return at once.
		/// </summary>
		public void Initialise()
		{
			m_initialised = true;

			for (int i=0, c=(int)EnumUtils.Count<DataObjectTypes>(); i<c; ++i)
			{
				if (m_dataObjectArray[i] != null)
				{
					m_dataObjectArray[i].Initialise();
				}
			}
		}

		/// <summary>
		/// Forwards to each non-null DO but leaves m_initialised set.
		/// </summary>
		public void Shutdown()
		{
			for (int i=0, c=(int)EnumUtils.Count<DataObjectTypes>(); i<c; ++i)
			{
				if (m_dataObjectArray[i] != null)
				{
					m_dataObjectArray[i].Shutdown();
				}
			}
		}

		/// <summary>
		/// Each matched DO is invalidated and then asked to delete its backing store; DAO fields
		/// keep their current values, which Reset handles instead.
		/// </summary>
		public void Delete(DataAccessPropertyFlags flags)
		{
			if (!m_initialised)
			{
				return;
			}

			uint objectTypeFlags = ComputeTypeFlagsFromPropertyFlags(flags, false); // Not considering restricted mode here, don't want to wipe access data !
			int tlcCount = (int)EnumUtils.Count<DataObjectTypes>();
			for (int i=0; i<tlcCount; ++i)
			{
				// << binds tighter than &, so this tests bit i of the mask; e.g. a mask holding
				// only the Cloud bit skips every slot except DataObjectTypes.Cloud.
				if ((1 << i & objectTypeFlags) == 0)
				{
					continue;
				}

				if (m_dataObjectArray[i] != null)
				{
					m_dataObjectArray[i].Invalidate();
					m_dataObjectArray[i].Delete();
				}
			}
		}

		/// <summary>
		/// Touches only the DAOs, returning their tagged fields to defaults; no DO is read or
		/// written.
		/// </summary>
		public void Reset(DataAccessPropertyFlags flags)
		{
			if (!m_initialised)
			{
				return;
			}

			for (int i=0, c=m_dataAccessList.Count; i<c; ++i)
			{
				m_dataAccessList[i].Reset(flags);
			}
		}

		public void SetDisconnected()
		{

		}

		/// <summary>
		/// Marks matched DOs invalid without touching storage or the DAOs.
		/// </summary>
		public void Invalidate(DataAccessPropertyFlags flags)
		{
			if (!m_initialised)
			{
				return;
			}
			
			// First invalidate the DO
			uint objectTypeFlags = ComputeTypeFlagsFromPropertyFlags(flags, false); // Not considering restricted mode here
			int tlcCount = (int)EnumUtils.Count<DataObjectTypes>();
			for (int i=0; i<tlcCount; ++i)
			{
				if ((1 << i & objectTypeFlags) == 0)
				{
					continue;
				}
				
				if (m_dataObjectArray[i] != null)
				{
					m_dataObjectArray[i].Invalidate();
				}
			}
		}

		/// <summary>
		/// Order matters: DOs load first so Prepare sees what storage holds and creates DAOs for
		/// it, and DAOs pull values last so they copy the freshly loaded data. With readDOs false,
		/// loading is skipped and DAOs are only refreshed from what the DOs already hold.
		/// </summary>
		public void Read(DataAccessPropertyFlags flags, bool andPropagate = true, bool andCreateNewDAO = true, bool readDOs = true)
		{
			if (!m_initialised)
			{
				return;
			}

			if (readDOs)
			{
				uint objectTypeFlags = ComputeTypeFlagsFromPropertyFlags(flags, false); // Not considering restricted mode here, if there's anything new to read, copy it into the DAO
				int tlcCount = (int)EnumUtils.Count<DataObjectTypes>();
				for (int i=0; i<tlcCount; ++i)
				{
					if ((1 << i & objectTypeFlags) == 0)
					{
						continue;
					}
					
					if (m_dataObjectArray[i] != null)
					{
						m_dataObjectArray[i].Read();
					}
				}
			}

			if (andCreateNewDAO)
			{
				Prepare(flags);
			}
			
			if (andPropagate)
			{
				for (int i=0, c=m_dataAccessList.Count; i<c; ++i)
				{
					m_dataAccessList[i].Read(flags);
				}
			}
		}

		public void QueueWrite(DataAccessPropertyFlags flags, bool gatherBefore = true)
		{

		}

		/// <summary>
		/// With gatherBefore, each DAO first pushes its fields into the DOs through WriteProperty,
		/// then each matched DO persists; passing false persists whatever the DOs already hold.
		/// </summary>
		public void Write(DataAccessPropertyFlags flags, bool gatherBefore = true)
		{
			if (!m_initialised)
			{
				return;
			}

			if (gatherBefore)
			{
				for (int i=0, c=m_dataAccessList.Count; i<c; ++i)
				{
					m_dataAccessList[i].Write(flags);
				}
			}

			uint objectTypeFlags = ComputeTypeFlagsFromPropertyFlags(flags, false); // Not considering restricted mode here, the data has been gathered already

			int tlcCount = (int)EnumUtils.Count<DataObjectTypes>();

			for (int i=0; i<tlcCount; ++i)
			{
				if ((1 << i & objectTypeFlags) == 0) 
				{
					continue;
				}

				if (m_dataObjectArray[i] != null)
				{
					m_dataObjectArray[i].Write();
				}
			}
		}

		/// <summary>
		/// Two passes. Every property key a DO holds is a DAO type hash, and known types get their
		/// DAO created through GetDAOFromType, which also reads it. Then every DAO, including those
		/// just created since the count is taken after the first pass, writes the values the DOs
		/// lack.
		/// </summary>
		public void Prepare(DataAccessPropertyFlags flags)
		{
			if (!m_initialised)
			{
				return;
			}

			// First users might have added some properties in the DO without being registered in the owner DAO
			for (int i=0, c=(int)EnumUtils.Count<DataObjectTypes>(); i<c; ++i)
			{
				if (m_dataObjectArray[i] != null)
				{
					Dictionary<int, DataObject.DataBlobProperty>.KeyCollection propertyHashKeys = m_dataObjectArray[i].GetListOfDataTypeHashes();
					foreach (int typeNameHash in propertyHashKeys)
					{
						Type daoType = GetDAOTypeFromTypeHashCode(typeNameHash);
						if (daoType != null)
						{
							GetDAOFromType(daoType);
						}
					}
				}
			}

			// Now foward to daos instanciated in data manager
			for (int i=0, c=m_dataAccessList.Count; i<c; ++i)
			{
				m_dataAccessList[i].Prepare(flags);
			}
		}
		
		/**
		 * Checks the DOs first, then the DAOs.
		 * Will skip DOs which don't match the data flags.
		 */
		public bool ComputeSyncStatus(DataAccessPropertyFlags flags, bool inDepth)
		{
			// An uninitialised manager reports in sync.
			if (!m_initialised)
			{
				return true;
			}
			
			// First compute the status at dataobject level
			
			uint objectTypeFlags = ComputeTypeFlagsFromPropertyFlags(flags, false); // Not considering restricted mode here, we check all DO we want to compare to ALL data owner
			int tlcCount = (int)EnumUtils.Count<DataObjectTypes>();

			for (int i=0; i<tlcCount; ++i)
			{
				// Skip if mistmatch in the flags
				if ((1 << i & objectTypeFlags) == 0)
				{
					continue;
				}

				if (m_dataObjectArray[i] != null)
				{
					// The first DO out of sync ends the check, so later DOs and all DAOs are not
					// consulted.
					if (!m_dataObjectArray[i].ComputeSyncStatus())
					{
						return false;
					}
				}
			}

			// Now compute DAO with new synched values if required

			for (int i=0, c=m_dataAccessList.Count; i<c; ++i)
			{
				// inDepth is passed on so each DAO can compare field by field against the DO
				// values.
				if (!m_dataAccessList[i].ComputeSyncStatus(flags, inDepth))
				{
					return false;
				}

			}

			return true;
		}
		
		/// <summary>
		/// Writes the same value into every matched DO that exists, not just the first.
		/// </summary>
		public void WriteProperty(DataAccessPropertyFlags flags, int typeNameHash, string propertyName, object value)
		{
			if (!m_initialised)
			{
				return;
			}
			
			uint objectTypeFlags = ComputeTypeFlagsFromPropertyFlags(flags, false); // Not considering restricted mode here, we want to write the data regardless of rights

			int tlcCount = (int)EnumUtils.Count<DataObjectTypes>();
			for (int i=0; i<tlcCount; ++i)
			{
				// skip not affected object layered
				if ((1 << i & objectTypeFlags) == 0)
				{
					continue;
				}
				
				if (m_dataObjectArray[i] != null)
				{
					m_dataObjectArray[i].WriteProperty(typeNameHash, propertyName, value);
				}
			}
		}
		
		/// <summary>
		/// Unlike WriteProperty, this uses restricted mode, so an authored flag narrows the search
		/// to one DO.
		/// </summary>
		public object ReadProperty(DataAccessPropertyFlags flags, int typeNameHash, string propertyName)
		{
			if (!m_initialised)
			{
				return null;
			}

			uint objectTypeFlags = ComputeTypeFlagsFromPropertyFlags(flags, true);  // Read, consider only authorised properties

			int tlcCount = (int)EnumUtils.Count<DataObjectTypes>();
			for (int i=0; i<tlcCount; ++i)
			{
				// skip not affected object layered
				if ((1 << i & objectTypeFlags) == 0)
				{
					continue;
				}

				// The first non-null DO in slot order answers; a null result there is returned as
				// is and later slots are not tried. For example, restricted
				// NetworkShared|NetworkAuthored searches only the NetworkAuthored slot.
				if (m_dataObjectArray[i] != null)
				{
					object res = m_dataObjectArray[i].ReadProperty(typeNameHash, propertyName);
					return res; // We've found the object containing the data asked, even if the value is null
				}
			}

			return null;
		}

		/// <summary>
		/// Reflection bridge from a runtime Type to the generic GetDAO&lt;T&gt;, used when the type
		/// is known only from a hash; a type that is not a DataAccessObject with a public
		/// parameterless constructor fails MakeGenericMethod's constraint check.
		/// </summary>
		public DataAccessObject GetDAOFromType(Type type)
		{
			MethodInfo getDaoMethod = GetType().GetMethod("GetDAO");
			MethodInfo genDaoMethod = getDaoMethod.MakeGenericMethod(type);
			return (DataAccessObject)genDaoMethod.Invoke(this, new object[] {});
		}

		/// <summary>
		/// Returns the first listed DAO that is a T or derives from it. Otherwise it creates one
		/// through ScriptableObject.CreateInstance, adds it to the list, binds it to this manager,
		/// resets all its fields to defaults and then reads all flags, so any stored value replaces
		/// the default. Returns null before Initialise.
		/// </summary>
		public T GetDAO<T>() where T : DataAccessObject, new()
		{
			if (!m_initialised)
			{
				return default(T);
			}

			// Iterate through all DAO registered
			for (int i=0, c=m_dataAccessList.Count; i<c; ++i)
			{
				if (m_dataAccessList[i] is T)
				{
					return m_dataAccessList[i] as T;
				}
			}

			// Did not found it, create it
			T dao = ScriptableObject.CreateInstance<T>();
			m_dataAccessList.Add(dao);

			dao.initialise(this);

			// First time in, force reset to defaults when writing data
			dao.Reset(DataAccessPropertyFlags.All);
			dao.Read(DataAccessPropertyFlags.All);

			return dao;
		}
		#endregion
		
		/**
		 * Compute DO needing to be read to be able to answer this query taking into account returned property authority flags and authority
		 */
		public static uint ComputeTypeFlagsFromPropertyFlags(DataAccessPropertyFlags propertyFlags, bool restricted)
		{
			// Each property flag adds the bit 1 << (int) of its DO type, so CloudShared and
			// CloudAuthored both map to the Cloud bit. In restricted mode, the first authored flag
			// met, tested in the order Cloud, Network, Server, returns that single bit and drops
			// everything gathered so far. For example, NetworkShared|NetworkAuthored gives both
			// network bits unrestricted but only the NetworkAuthored bit restricted.
			uint type = 0;

			if ((propertyFlags & DataAccessPropertyFlags.CloudShared) != 0)
			{
				type |= 1 << (int)DataObjectTypes.Cloud;
			}
			if ((propertyFlags & DataAccessPropertyFlags.CloudAuthored) != 0)
			{
				// In restricted mode, return asap
				if (restricted)
				{
					return 1 << (int)DataObjectTypes.Cloud;
				}

				type |= 1 << (int)DataObjectTypes.Cloud;
			}
			if ((propertyFlags & DataAccessPropertyFlags.NetworkShared) != 0)
			{
				type |= 1 << (int)DataObjectTypes.NetworkShared;
			}
			if ((propertyFlags & DataAccessPropertyFlags.NetworkAuthored) != 0)
			{
				// In restricted mode, return asap
				if (restricted)
				{
					return 1 << (int)DataObjectTypes.NetworkAuthored;
				}

				type |= 1 << (int)DataObjectTypes.NetworkAuthored;
			}
			if ((propertyFlags & DataAccessPropertyFlags.ServerShared) != 0)
			{
				type |= 1 << (int)DataObjectTypes.Server;
			}
			if ((propertyFlags & DataAccessPropertyFlags.ServerAuthored) != 0)
			{
				// In restricted mode, return asap
				if (restricted)
				{
					return 1 << (int)DataObjectTypes.Server;
				}

				type |= 1 << (int)DataObjectTypes.Server;
			}
			if ((propertyFlags & DataAccessPropertyFlags.NetworkSignal_VehicleSelection) != 0)
			{
				type |= 1 << (int)DataObjectTypes.NetworkSignal_VehicleSelection;
			}
			if ((propertyFlags & DataAccessPropertyFlags.NetworkSignal_DataChecksum) != 0)
			{
				type |= 1 << (int)DataObjectTypes.NetworkSignal_DataChecksum;
			}
			if ((propertyFlags & DataAccessPropertyFlags.NetworkSignal_SyncPoints) != 0)
			{
				type |= 1 << (int)DataObjectTypes.NetworkSignal_SyncPoints;
			}
			if ((propertyFlags & DataAccessPropertyFlags.NetworkSignal_FrontEndInfo) != 0)
			{
				type |= 1 << (int)DataObjectTypes.NetworkSignal_FrontEndInfo;
			}
			if ((propertyFlags & DataAccessPropertyFlags.Platform) != 0)
			{
				type |= 1 << (int)DataObjectTypes.Platform;
			}
			
			return type;
		}

		#region Debug
		/// <summary>
		/// Lists the DO and DAO dumps only once initialised; GetId is called either way, so the id
		/// delegate must be set.
		/// </summary>
		public string DumpToString()
		{
			string str = string.Format("Dump DataManager for {0} = \n", GetId());
			
			if (m_initialised)
			{
				str += "{ Data Objects } \n";
				for (int i=0, c=(int)EnumUtils.Count<DataObjectTypes>(); i<c; ++i)
				{
					if (m_dataObjectArray[i] != null)
					{
						str += m_dataObjectArray[i].DumpToString();
					}
				}

				str += "{ Data Access Objects } \n";
				for (int i=0, c=m_dataAccessList.Count; i<c; ++i)
				{
					str += m_dataAccessList[i].DumpToString();
				}
			}
			else
			{
				str += "Data manager has not yet been initialised or has been shut down !DOC";
			}

			return str;
		}
		#endregion

		// Infos
		private DataOwnerType m_ownerType;
		/// <summary>
		/// Gate checked by nearly every operation; set only by Initialise.
		/// </summary>
		private bool m_initialised = false;
		
		// Core
		private DataObject[] m_dataObjectArray;
		/// <summary>
		/// Filled lazily by GetDAO; a second GetDAO for the same T returns the instance already
		/// listed.
		/// </summary>
		private List<DataAccessObject> m_dataAccessList;
	}
}
