using UnityEngine;
using System;
using Engine;
using Gameplay;

namespace Demo
{
	// This exists to hold any demo specific info that we don't want to show up in the build just be accessible to load any testing info in
	[Engine.GameAsset(GameAssetType.GameProperty, FriendlyName="Demo Properties", LoadAtStartup = true)]
	public class DemoProperties : ScriptableObject
	{	
		/// <summary>
		/// Serializable so it is stored inline in the asset.
		/// </summary>
		[Serializable]
		public class DemoServerProperties
		{
			[SerializeField]
			string m_pathToServerResponses = string.Empty;
			public string PathToServerResponses { get { return m_pathToServerResponses;  } }
		}

		[SerializeField]
		DemoServerProperties m_serverProperties = new DemoServerProperties();
		public DemoServerProperties ServerProperties { get { return m_serverProperties; } }

		/// <summary>
		/// Returns whatever GameAssetSystem holds; the asset is marked to load at start-up.
		/// </summary>
		public static DemoProperties GetInstance()
		{
			DemoProperties properties = GameAssetSystem.GetAsset<DemoProperties>();
			return properties;
		}
	}
}
