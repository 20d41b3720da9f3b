/*
 * Design asset grouping emotes by input zone. It holds an emote point pool with its recharge rate
 * and per-emote cost, zone and validation timeouts, per-zone text tags and conditions, a two-level
 * per-zone emote map, and per-game-mode action arrays exposed as OnTick. The nested classes are
 * named, closed versions of EnumeratedProperties marked [System.Serializable], so each mapping can
 * be stored as a field of the asset.
 */
using Engine;
using UnityEngine;
using Gameplay;

namespace GameDesign
{
	[GameAsset(8, Category = GDEmoteGroup.ASSET_CATEGORY, PrefixWithType = true, RemovePrefix = GDEmoteGroup.ASSET_PREFIX)]	
	[DebugLogOptions(16218007, typeof(GDEmoteGroup), ShowLog = DebugEntryManager.ShowLogMode.On, ShowTimeStamp = false, ShowHierarchyIndicator = false, ShowPropertyLayout = true)]
	public class GDEmoteGroup : GDElement 
	{
		#region Constants
		public new const string ASSET_CATEGORY = "GameDesignEmoteGroup";
		public const string ASSET_PREFIX = "GDEmoteGroup";
		#endregion Constants

		[System.Serializable]
		public class ZoneEnumeratedLocTags : EnumeratedProperties<PlayerInputEmotesZone, string> { }
		[System.Serializable]
		public class ZoneEnumeratedGDCondition : EnumeratedProperties<PlayerInputEmotesZone, GDCondition> { }
		[System.Serializable]
		public class ZoneEnumeratedGDEmote : EnumeratedProperties<PlayerInputEmotesZone, GDEmote> { }
		/// <summary>
		/// Two-level mapping: each zone holds another zone-to-emote map, so an emote is found by a
		/// pair of zones.
		/// </summary>
		[System.Serializable]
		public class ZoneEnumeratedZoneEnumeratedGDEmote : EnumeratedProperties<PlayerInputEmotesZone, ZoneEnumeratedGDEmote> { }
		[System.Serializable]
		public class GameModeEnumeratedGDAction : EnumeratedProperties<EGameMode, GDActionArray> { }

		#region Variables
		/// <summary>
		/// The pool values are stored as plain numbers with no checks here; as numbers alone, the
		/// default 100 points hold five costs of 20.
		/// </summary>
		[SerializeField]
		private float m_rechargeRate = 2.0f;
		[SerializeField]
		private float m_totalEmotePoints = 100.0f;
		[SerializeField]
		private float m_cost = 20.0f;
		[SerializeField]
		private float m_zoneTimeout = 6.0f;
		[SerializeField]
		private float m_validatedTimeout = 1.0f;
		[SerializeField]
		private ZoneEnumeratedLocTags m_loctags = new ZoneEnumeratedLocTags();
		[SerializeField]
		private ZoneEnumeratedGDCondition m_conditions = new ZoneEnumeratedGDCondition();
		[SerializeField]
		private ZoneEnumeratedZoneEnumeratedGDEmote m_emotes = new ZoneEnumeratedZoneEnumeratedGDEmote();
		/// <summary>
		/// Keyed by EGameMode, with a GDActionArray per mode; the asset only stores it, and it is
		/// read through OnTick.
		/// </summary>
		[SerializeField]
		private GameModeEnumeratedGDAction m_onGameModeTick = new GameModeEnumeratedGDAction();
		#endregion Variables

		#region Properties
		public float TotalEmotePoints { get { return m_totalEmotePoints; } }
		public float RechargeRate { get { return m_rechargeRate; } }
		public float Cost { get { return m_cost; } }
		public float ZoneTimeout { get { return m_zoneTimeout; } }
		public float ValidatedTimeout { get { return m_validatedTimeout; } }

		public ZoneEnumeratedLocTags Loctags { get { return m_loctags; } }
		public ZoneEnumeratedGDCondition Conditions { get { return m_conditions; } }
		public ZoneEnumeratedZoneEnumeratedGDEmote Emotes { get { return m_emotes; } }
		public GameModeEnumeratedGDAction OnTick { get { return m_onGameModeTick; } }
		#endregion
	}
}
