/*
 * Drives the effects carried by one projectile: it builds a hidden effect object from a design
 * prefab and, optionally, a gameplay prefab nested under it, and gathers each GDFX component
 * below. Start places it on the projectile and plays the start effects. Update keeps it on the
 * projectile and, once the logic is no longer Alive, stops the finish effects, then waits until
 * none is playing or a force-stop delay runs out before hiding it and reporting Dead. Hit, bounce
 * and expiry events move it to the impact point and play the effects the gameplay data lists for
 * them. Each effect is found by comparing a hash of its name.
 */
using Engine;
using UnityEngine;

namespace GameDesign
{
	public class GDProjectileFX : IGDProjectileEventReceiver
	{
		private GDProjectileFXData m_data;
		private GDProjectileGameplayData m_gameplayData;

		/// <summary>
		/// Root of the instantiated effects. It stays null when neither prefab is set; every method
		/// then does nothing, and the state never changes from its initial value.
		/// </summary>
		private GameObject m_prefabInstance;
		private GDFX[] m_FXComponents; // components that we are responsible for controlling

		private EProjectileState m_state;
		/// <summary>
		/// Seconds left before effects still playing are stopped by force; set on entering Dying.
		/// </summary>
		private float m_forceStopCountdownTimer;

		public GDProjectileFX(GDProjectileGameplayData gameplayData, GDProjectileFXData data)
		{
			m_data = data;
			m_gameplayData = gameplayData;

			if (m_data.FXPrefab != null)
			{
				m_prefabInstance = Object.Instantiate(m_data.FXPrefab);
			}

			if (gameplayData.AttachedFXPrefab != null)
			{
				// When both prefabs exist, the gameplay one is nested under the design one at zero
				// local offset and rotation, so moving the root moves both. When only the gameplay
				// one exists, it becomes the root.
				GameObject attachedFXPrefabInstance = Object.Instantiate(gameplayData.AttachedFXPrefab);
				if (m_prefabInstance == null)
				{
					m_prefabInstance = attachedFXPrefabInstance;
				}
				else
				{
					attachedFXPrefabInstance.transform.SetParent(m_prefabInstance.transform);
					attachedFXPrefabInstance.transform.localPosition = Vector3.zero;
					attachedFXPrefabInstance.transform.localRotation = Quaternion.identity;
				}
			}

			if (m_prefabInstance != null)
			{
				// The true argument includes inactive objects, so effects disabled in the prefab
				// are still found.
				m_FXComponents = m_prefabInstance.GetComponentsInChildren<GDFX>(true);

				m_prefabInstance.SetActive(false); // in case the designer accidentally left it active
				// Hidden from the scene hierarchy as well as disabled until Start.
				m_prefabInstance.hideFlags = HideFlags.HideInHierarchy;
			}
		}
		
		public EProjectileState State
		{
			get { return m_state; }
		}

		public void OnDestroy()
		{
			if (m_prefabInstance != null)
			{
				Object.Destroy(m_prefabInstance);
				// Don't need to destroy the attached FX, it is the child of the prefab instance
			}
		}

		public void Start(GDProjectileLogic projectileLogic)
		{
			if (m_prefabInstance != null)
			{
				// A projectile launched with near-zero velocity has no direction to look along, so
				// its initial direction is used instead.
				if (projectileLogic.Velocity.sqrMagnitude < Mathf.Epsilon)
				{
					m_prefabInstance.transform.rotation = Quaternion.LookRotation(projectileLogic.InitialDirection);
				}
				else
				{
					m_prefabInstance.transform.rotation = Quaternion.LookRotation(projectileLogic.Velocity);
				}

				m_prefabInstance.transform.position = projectileLogic.Position;
				m_prefabInstance.SetActive(true);

				int length;

				// Design start effects play first, then the gameplay spawn effects.
				length = m_data.StartFXOnEmit.Length;

				for (int iIt = 0; iIt < length; ++iIt)
				{
					PlayFX(m_data.StartFXOnEmit[iIt]);
				}

				length = m_gameplayData.PlayProjectileFXOnSpawn.Length;

				for (int iIt = 0; iIt < length; ++iIt)
				{
					PlayFX(m_gameplayData.PlayProjectileFXOnSpawn[iIt]);
				}

				m_state = EProjectileState.Alive;
			}
		}

		/// <summary>
		/// The owning projectile calls this every frame. Position is followed in every state, so
		/// effects still playing while Dying stay on the projectile.
		/// </summary>
		public void Update(GDProjectileLogic projectileLogic)
		{
			if (m_prefabInstance != null)
			{
				m_prefabInstance.transform.position = projectileLogic.Position;
				if (m_data.AlignWithVelocity)
				{
					// Keeps the effect's current up vector as the hint, so turning with the
					// velocity does not snap its roll.
					m_prefabInstance.transform.rotation = Quaternion.LookRotation(projectileLogic.Velocity, m_prefabInstance.transform.up);
				}

				switch (m_state)
				{
					case EProjectileState.Dead:
					{
						break;
					}
					case EProjectileState.Alive:
					{
						// In the first frame the logic is no longer Alive, the finish effects are
						// stopped and the force-stop countdown begins.
						if (projectileLogic.State != EProjectileState.Alive)
						{
							int length;

							length = m_data.StopFXOnFinish.Length;

							for (int iIt = 0; iIt < length; ++iIt)
							{
								StopFX(m_data.StopFXOnFinish[iIt]);
							}

							length = m_gameplayData.StopProjectileFXOnDestroy.Length;

							for (int iIt = 0; iIt < length; ++iIt)
							{
								StopFX(m_gameplayData.StopProjectileFXOnDestroy[iIt]);
							}

							m_forceStopCountdownTimer = m_data.ForceStopDelay;
							m_state = EProjectileState.Dying;
						}

						break;
					}
					case EProjectileState.Dying:
					{
						// Example: a ForceStopDelay of 2 at 60 frames per second gives about 120
						// Dying frames before a forced stop, unless every effect has already
						// stopped.
						m_forceStopCountdownTimer -= Time.deltaTime;

						bool toKill = false;
						// With no GDFX components this is true on the first Dying frame, so the FX
						// becomes Dead at once.
						if (!AreFXPlaying())
						{
							toKill = true;
						}
						else if (m_forceStopCountdownTimer <= 0)
						{
							int length;
							length = m_FXComponents.Length;

							// force stop
							for (int iIt = 0; iIt < length; ++iIt)
							{
								// Stops every component, not only the named finish effects, before
								// the instance is hidden.
								m_FXComponents[iIt].Stop();
							}

							toKill = true;
						}

						if (toKill)
						{
							// The instance is only hidden here; OnDestroy is what destroys it.
							m_prefabInstance.SetActive(false);
							m_state = EProjectileState.Dead;
						}

						break;
					}
				}
			}
		}

		public void OnProjectileBounced(GDProjectileLogic projectileLogic, Collider collider, Vector3 impactPosition, Vector3 hitNormal)
		{
			if (m_prefabInstance != null)
			{
				// Moves the whole effect to the impact point before playing, so these effects
				// appear where the bounce happened; the next Update moves it back onto the
				// projectile.
				m_prefabInstance.transform.position = impactPosition;

				int length;
				length = m_gameplayData.PlayProjectileFXOnBounce.Length;
				for (int iIt = 0; iIt < length; ++iIt)
				{
					PlayFX(m_gameplayData.PlayProjectileFXOnBounce[iIt]);
				}
			}
		}

		public void OnProjectileHitTarget(GDProjectileLogic projectileLogic, GDObject obj, Vector3 impactPosition, Vector3 hitNormal, bool critical)
		{
			if (m_prefabInstance != null)
			{
				// Same pattern as a bounce: move to the impact point, then play the gameplay
				// hit-target effects.
				m_prefabInstance.transform.position = impactPosition;

				int length;
				length = m_gameplayData.PlayProjectileFXOnHitTarget.Length;
				for (int iIt = 0; iIt < length; ++iIt)
				{
					PlayFX(m_gameplayData.PlayProjectileFXOnHitTarget[iIt]);
				}
			}
		}

		public void OnProjectileHitNonTarget(GDProjectileLogic projectileLogic, Collider collider, Vector3 impactPosition, Vector3 hitNormal)
		{
			if (m_prefabInstance != null)
			{
				m_prefabInstance.transform.position = impactPosition;

				int length;
				length = m_gameplayData.PlayProjectileFXOnHitNonTarget.Length;
				for (int iIt = 0; iIt < length; ++iIt)
				{
					PlayFX(m_gameplayData.PlayProjectileFXOnHitNonTarget[iIt]);
				}
			}
		}

		public void OnProjectileExpired(GDProjectileLogic projectileLogic, Vector3 position)
		{
			if (m_prefabInstance != null)
			{
				// On expiry the effect is moved to the given position rather than an impact point.
				m_prefabInstance.transform.position = position;

				int length;
				length = m_gameplayData.PlayProjectileFXOnExpire.Length;
				for (int iIt = 0; iIt < length; ++iIt)
				{
					PlayFX(m_gameplayData.PlayProjectileFXOnExpire[iIt]);
				}
			}
		}

		public void OnProjectileStartsReturning(GDProjectileLogic projectileLogic, Vector3 position)
		{
			
		}

		public void OnProjectileReturned(GDProjectileLogic projectileLogic, Vector3 position)
		{
			
		}

#region FXUtils
		void PlayFX(string fxName)
		{
			// Plays each component whose name hash equals the hash of fxName. Several may match,
			// and a name with no match plays nothing.
			int hash = HashUtils.HashString(fxName);

			for (int iIt = 0; iIt < m_FXComponents.Length; ++iIt)
			{
				GDFX GDFXData = m_FXComponents[iIt];
				if (GDFXData.NameHash == hash)
				{
					GDFXData.Play();
				}
			}
		}

		void StopFX(string fxName)
		{
			// Counterpart of PlayFX: stops each component with a matching name hash.
			int hash = HashUtils.HashString(fxName);

			for (int iIt = 0; iIt < m_FXComponents.Length; ++iIt)
			{
				GDFX GDFXData = m_FXComponents[iIt];
				if (GDFXData.NameHash == hash)
				{
					GDFXData.Stop();
				}
			}
		}

		void EmitFX(GDProjectileFXEmitData data, Vector3 position)
		{
			// Emits ParticleCount particles from each component with a matching name hash. For
			// ProjectilePosition the particles start at the given position, with the shape module
			// still applied on top of it.
			int hash = HashUtils.HashString(data.FXName);

			if (data.Position == GDProjectileFXEmitData.EPosition.ProjectilePosition)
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
			else if (data.Position == GDProjectileFXEmitData.EPosition.ProjectilePosition)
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
		
		bool AreFXPlaying()
		{
			// Returns true as soon as one component is playing; an empty set counts as not
			// playing.
			int length;
			length = m_FXComponents.Length;

			for (int iIt = 0; iIt < length; ++iIt)
			{
				if (m_FXComponents[iIt].IsPlaying)
				{
					return true;
				}
			}

			return false;
		}
#endregion
	}

	/// <summary>
	/// One emission request: which named effect, where its particles start and how many to emit.
	/// </summary>
	[System.Serializable]
	public class GDProjectileFXEmitData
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
	/// Design settings for per-projectile effects. CreateProjectileFX gives each projectile its own
	/// GDProjectileFX sharing this data object.
	/// </summary>
	[System.Serializable]
	public class GDProjectileFXData
	{
		[Tooltip("The prefab that will be attached to the projectile")]
		[SerializeField]
		private GameObject m_FXPrefab;

		[Tooltip("The FX to start when the projectile is emitted")]
		[SerializeField]
		private StringArray m_startFXOnEmit = new StringArray(0);
		[Tooltip("The FX to stop when the projectile finishes")]
		[SerializeField]
		private StringArray m_stopFXOnFinish = new StringArray(0);

		/// <summary>
		/// Counted down with Time.deltaTime, so the delay is in scaled game seconds.
		/// </summary>
		[Tooltip("After the projectile has finished, delay before we force all effects to stop")]
		[SerializeField]
		private float m_forceStopDelay = 2;

		/// <summary>
		/// When true, Update turns the effect to face along the velocity every frame; otherwise it
		/// keeps the rotation set in Start.
		/// </summary>
		[SerializeField]
		private bool m_alignWithVelocity = true;
		
		public GameObject FXPrefab { get { return m_FXPrefab; } }
		public StringArray StartFXOnEmit { get { return m_startFXOnEmit; } }
		public StringArray StopFXOnFinish { get { return m_stopFXOnFinish; } }

		public float ForceStopDelay { get { return m_forceStopDelay; } }
		public bool AlignWithVelocity { get { return m_alignWithVelocity; } }

		public GDProjectileFX CreateProjectileFX(GDProjectileGameplayData gameplayData)
		{
			return new GDProjectileFX(gameplayData, this);
		}
	}
}
