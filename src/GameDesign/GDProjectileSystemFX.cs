/*
 * Plays shot and impact effects found under an existing object instead of creating one per
 * projectile. The GDFX components under the given root are gathered once, when the object is
 * built. Each Play*Effects call emits the particles listed for its event at the given position,
 * and a shot also starts the named shot effects first. Each effect is found by comparing a hash of
 * its name.
 */
using Engine;
using UnityEngine;

namespace GameDesign
{
	public class GDProjectileSystemFX
	{
		private GDProjectileSystemFXData m_data;

		/// <summary>
		/// Inactive children are included; components added under the root later are not seen.
		/// </summary>
		private GDFX[] m_FXComponents; // components that we are responsible for controlling

		public GDProjectileSystemFX(GameObject rootObject, GDProjectileGameplayData gameplayData, GDProjectileSystemFXData data)
		{
			m_data = data;

			m_FXComponents = rootObject.GetComponentsInChildren<GDFX>(true);
		}

		public void OnDestroy()
		{

		}

		/// <summary>
		/// The position is passed by reference but only read. Named shot effects start before the
		/// shot particles are emitted.
		/// </summary>
		public void PlayShotEffects(ref Vector3 projectilePosition)
		{
			int length;

			length = m_data.PlayFXOnShot.Length;

			for(int iIt = 0; iIt < length; ++iIt)
			{
				PlayFX(m_data.PlayFXOnShot[iIt]);
			}

			length = m_data.EmitParticleOnShot.Length;

			for (int iIt = 0; iIt < length; ++iIt)
			{
				EmitFX(m_data.EmitParticleOnShot[iIt], ref projectilePosition);
			}
		}

		/// <summary>
		/// Bounce, hit and expiry only emit particles; no named effect is played for them.
		/// </summary>
		public void PlayBounceEffects(ref Vector3 projectilePosition)
		{
			int length;
			length = m_data.EmitParticleOnBounce.Length;
			for (int iIt = 0; iIt < length; ++iIt)
			{
				EmitFX(m_data.EmitParticleOnBounce[iIt], ref projectilePosition);
			}
		}

		public void PlayHitTargetEffects(ref Vector3 projectilePosition)
		{
			int length;
			length = m_data.EmitParticleOnHitTarget.Length;
			for (int iIt = 0; iIt < length; ++iIt)
			{
				EmitFX(m_data.EmitParticleOnHitTarget[iIt], ref projectilePosition);
			}
		}

		public void PlayHitNonTargetEffects(ref Vector3 projectilePosition)
		{
			int length;
			length = m_data.EmitParticleOnHitNonTarget.Length;
			for (int iIt = 0; iIt < length; ++iIt)
			{
				EmitFX(m_data.EmitParticleOnHitNonTarget[iIt], ref projectilePosition);
			}
		}

		public void PlayExpireEffects(ref Vector3 projectilePosition)
		{
			int length;
			length = m_data.EmitParticleOnExpire.Length;
			for (int iIt = 0; iIt < length; ++iIt)
			{
				EmitFX(m_data.EmitParticleOnExpire[iIt], ref projectilePosition);
			}
		}

		#region FXUtils
		void PlayFX(string fxName)
		{
			// Plays each component whose name hash matches; several may match, and a name with no
			// match plays nothing.
			int hash = HashUtils.HashString(fxName);

			for(int iIt = 0; iIt < m_FXComponents.Length; ++iIt)
			{
				GDFX GDFXData = m_FXComponents[iIt];
				if(GDFXData.NameHash == hash)
				{
					GDFXData.Play();
				}
			}
		}

		void EmitFX(GDProjectileSystemFXEmitData data, ref Vector3 position)
		{
			// With ProjectilePosition the particles start at the given position, shaped by each
			// system's shape module. With LocalPosition the plain Emit(count) is used, so they
			// start wherever each matching system's own transform and shape put them.
			int hash = HashUtils.HashString(data.FXName);

			if (data.Position == GDProjectileSystemFXEmitData.EPosition.ProjectilePosition)
			{
				ParticleSystem.EmitParams emitParams = new ParticleSystem.EmitParams();
				emitParams.position = position;
				emitParams.applyShapeToPosition = true;

				for (int iIt = 0; iIt < m_FXComponents.Length; ++iIt)
				{
					GDFX GDFXData = m_FXComponents[iIt];
					if (GDFXData.NameHash == hash)
					{
						GDFXData.Emit(emitParams, data.ParticleCount);
					}
				}
			}
			else
			{
				for (int iIt = 0; iIt < m_FXComponents.Length; ++iIt)
				{
					GDFX GDFXData = m_FXComponents[iIt];
					if (GDFXData.NameHash == hash)
					{
						GDFXData.Emit(data.ParticleCount);
					}
				}
			}
		}
		#endregion
	}

	/// <summary>
	/// One emission request for shot and impact effects: effect name, start position mode and
	/// particle count.
	/// </summary>
	[System.Serializable]
	public class GDProjectileSystemFXEmitData
	{
		public enum EPosition
		{
			LocalPosition,
			ProjectilePosition,
		}

		public string FXName = string.Empty;
		public EPosition Position = EPosition.ProjectilePosition;
		public int ParticleCount = 1;
	}

	/// <summary>
	/// Design settings for shot and impact effects. Every list starts empty, so nothing plays until
	/// entries are added.
	/// </summary>
	[System.Serializable]
	public class GDProjectileSystemFXData
	{
		[Tooltip("The FX to play when a shot is fired")]
		[SerializeField]
		private StringArray m_playFXOnShot = new StringArray(0);

		[Tooltip("The Particles to emit when a shot is fired")]
		[SerializeField]
		private GDProjectileSystemEmitDataArray m_emitParticleOnShot = new GDProjectileSystemEmitDataArray(0);

		[Tooltip("The Particles to emit when a projectile bounces")]
		[SerializeField]
		private GDProjectileSystemEmitDataArray m_emitParticleOnBounce = new GDProjectileSystemEmitDataArray(0);

		[Tooltip("The Particles to emit when a projectile hits a valid GDObject")]
		[SerializeField]
		private GDProjectileSystemEmitDataArray m_emitParticleOnHitTarget = new GDProjectileSystemEmitDataArray(0);
		[Tooltip("The Particles to emit when a projectile hits an invalid GDObject or a non-GDObject")]
		[SerializeField]
		private GDProjectileSystemEmitDataArray m_emitParticleOnHitNonTarget = new GDProjectileSystemEmitDataArray(0);

		[Tooltip("The Particles to emit when a projectile expires")]
		[SerializeField]
		private GDProjectileSystemEmitDataArray m_emitParticleOnExpire = new GDProjectileSystemEmitDataArray(0);

		public StringArray PlayFXOnShot { get { return m_playFXOnShot; } }
		public GDProjectileSystemEmitDataArray EmitParticleOnShot { get { return m_emitParticleOnShot; } }
		public GDProjectileSystemEmitDataArray EmitParticleOnBounce { get { return m_emitParticleOnBounce; } }
		public GDProjectileSystemEmitDataArray EmitParticleOnHitTarget { get { return m_emitParticleOnHitTarget; } }
		public GDProjectileSystemEmitDataArray EmitParticleOnHitNonTarget { get { return m_emitParticleOnHitNonTarget; } }
		public GDProjectileSystemEmitDataArray EmitParticleOnExpire { get { return m_emitParticleOnExpire; } }

		/// <summary>
		/// Builds the runtime player over the effects found under rootObject, sharing this data
		/// object.
		/// </summary>
		public GDProjectileSystemFX CreateProjectileSystemFX(GameObject rootObject, GDProjectileGameplayData gameplayData)
		{
			return new GDProjectileSystemFX(rootObject, gameplayData, this);
		}
	}

}
