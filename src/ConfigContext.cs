using UnityEngine;
using Engine;
using Engine.DataAccessSystem;

/// @brief A singleton object representing the persisted game DATA, it manages the lifetime of this GameData and provides methods to Save/Load the game's state.
///
/// The ConfigContext is an object that persists Game Options and preferences.
///
public class ConfigContext : GameData
{
	private DataAccessManager m_dataManager;

	public ConfigContext()
	{
		// The instance is set here and cleared in OnGameManagerDestroy, so Instance() returns null
		// before construction and after destruction.
		s_instance = this;

		m_dataManager = new DataAccessManager(DataOwnerType.Config, GetId, GetNetId, GetAuthority, GetPlatformId);
		m_dataManager.RegisterToEvents(DataObjectTypes.Cloud, OnCloudEvent);
		m_dataManager.Initialise();
	}
	
	// Singleton
	private static ConfigContext s_instance = null;
	
	public static ConfigContext Instance()
	{
		return s_instance;
	}
	
	
	public string GetName()
	{
		return "ConfigContext";
	}
	
	public string GetId()
	{
		return GetName();
	}
	
	public uint GetNetId()
	{
		return 0;
	}
	
	public bool GetAuthority()
	{
		return true;
	}
	
	public string GetPlatformId()
	{
		return null;
	}
	
	public void OnCloudEvent(DataObject.DataObjectEvent e, bool withSuccess)
	{
		// Only a successful cloud read re-reads the cloud-authored properties, which pushes the
		// new values into the DAO and on to the renderer.
		if (e == DataObject.DataObjectEvent.ReadFinish && withSuccess)
		{
			//apply video settings from the aquired config file
			DataManager.Read(DataAccessPropertyFlags.CloudAuthored, true, true, false);
		}
	}
	
	
	public DataAccessManager DataManager
	{
		get { return m_dataManager; }
	}
	
	public DAOConfig GetDAO()
	{
		return DataManager.GetDAO<DAOConfig>();
	}
	
	
	public override void Initialise()
	{
		// All game contexts load at boot (if required).
		if (GameAssetSystem.IsLoaded())
		{
			OnGameAssetsLoaded();
		}
		else
		{
			// Assets are not ready yet, so loading is deferred until the asset system raises this
			// event.
			GameAssetSystem.OnGameAssetsLoaded += OnGameAssetsLoaded;
		}
	}
	
	public override void OnGameManagerDestroy()
	{
		m_dataManager.Shutdown();

		s_instance = null;
	}
	
	
	public void OnGameAssetsLoaded()
	{
		// Load runs before GetDAO so the DAO is created with the stored values already read.
		Load();
		
		// At boot we want to retrieve the DAO to prevent hitches in game
		GetDAO();
	}
	
	public void Load()
	{
		DataManager.Read(DataAccessPropertyFlags.CloudAuthored, false, false, true);
	}
	
	public void Save()
	{
		DataManager.Write(DataAccessPropertyFlags.CloudAuthored, true);
	}
}
