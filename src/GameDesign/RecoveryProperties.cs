using System;
using Engine.GVDB;
using UnityEngine;
using Engine;

namespace GameDesign
{
	/// <summary>
	/// Respawn timing and placement per game type: race, battle and elimination each have their own
	/// block.
	/// </summary>
	[Engine.GameAsset((int)GameAssetType.GameProperty, FriendlyName = "Recovery", LoadAtStartup = true)]
	public class RecoveryProperties : GVDBAsset
	{
		[Serializable]
		public class RaceRecoveryProperties
		{
			public float LookAheadDistance { get { return m_lookAheadDistance; } }
			[SerializeField()]
			[Range(0.0f, 100.0f)]
			private float m_lookAheadDistance = 30.0f; // how far to look forward on the route to look for a reset position

			public float RespawnHeight { get { return m_respawnHeight; } }
			[SerializeField()]
			[Range(0.0f, 5.0f)]
			private float m_respawnHeight = 2.0f; // height above the route spline to spawn a vehicle

			public float ExplosionDuration { get { return m_explosionDuration; } }
			[SerializeField()]
			private float m_explosionDuration = 2.0f; // duration until the vehicle is respawned
		}

		[SerializeField]
		protected RaceRecoveryProperties m_race;
		public RaceRecoveryProperties Race { get { return m_race; } }

		/// <summary>
		/// One float delay per game mode, indexed by the mode's integer value.
		/// </summary>
		[Serializable]
		public class GameModeRecoveryDelay : EnumeratedProperties<Gameplay.EGameMode, GVDBType_Float>
		{
		}

		[Serializable]
		public class BattleRecoveryProperties
		{
			public float ExplosionDuration { get { return m_explosionDuration; } }
			[SerializeField]
			private float m_explosionDuration = 2.0f; // duration until the vehicle is respawned

			[SerializeField]
			private GameModeRecoveryDelay m_perModeRecoveryDelay = new GameModeRecoveryDelay();

			public float GetRecoveryDelay( Gameplay.EGameMode mode )
			{
				// The mode's integer value is used as the index, so the per-mode list must have an
				// entry for every mode used.
				return m_perModeRecoveryDelay[(int) mode];
			}
		}
		[SerializeField]
		public BattleRecoveryProperties m_battle;
		public BattleRecoveryProperties Battle { get { return m_battle; } }

		[Serializable]
		public class EliminationRecoveryProperties
		{
			public float ExplosionDuration { get { return m_explosionDuration; } }
			[SerializeField]
			private float m_explosionDuration = 2.0f; // duration until the vehicle is respawned

			public float RespawnHeight { get { return m_respawnHeight; } }
			[SerializeField()]
			[Range(0.0f, 5.0f)]
			private float m_respawnHeight = 2.0f; // height above the route spline to spawn a vehicle
		}
		[SerializeField]
		public EliminationRecoveryProperties m_elimination;
		public EliminationRecoveryProperties Elimination { get { return m_elimination; } }
	}

} // namespace GameDesign
