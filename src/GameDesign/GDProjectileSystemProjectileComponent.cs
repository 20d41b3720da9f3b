using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Networking;
using Engine;

namespace GameDesign
{
	/// <summary>
	/// Fires projectiles from one or more muzzles in turn and runs a small state machine for
	/// firing, clip and reload. The locally controlled side drives the states, and other peers
	/// follow them through state sync, shot messages or projectile messages, depending on the
	/// asset's NetSyncMode.
	/// </summary>
	public class GDProjectileSystemProjectileComponent : GDProjectileSystemComponent, IGDProjectileEventReceiver
	{
		/// <summary>
		/// In SyncFiringState mode these values cross the network as packed uints, so reordering them
		/// changes what peers read.
		/// </summary>
		enum EState
		{
			Off,
			Firing,
			WaitingToReload,
			Reloading,
			EmptyingClip
		};

		/// <summary>
		/// These values are sent as message type ids, so both ends must agree on their order.
		/// </summary>
		enum ENetMessageType
		{
			Shot,
			Projectiles
		};

		GDProjectilePool m_projectilePool = null;
		GDProjectileSystemFX m_projectileSystemFX = null;
		[SerializeField] GDProjectileData m_projectileData = new GDProjectileData();

		GDProjectileSystemProjectile m_asset = null;
		GDProjectileGameplayData m_projectileGameplayData = null;
		bool m_isFiring = false;
		int m_activeMuzzle = 0;

		int m_shotsInClip = 0;
		float m_shotTimer = 0f;
		float m_reloadTimer = 0f;
		bool m_isShootingAngleValid = false;
		float m_firePeriod = 0f;
		float m_reloadDuration = 0f;

		EState m_state = EState.Off;
		EState m_previousState = EState.Off;

		Engine.GenericTransform m_emissionTransform;

		public bool IsFiring { get { return m_isFiring; } }
		public override GDProjectileSystem ProjectileSystemAsset
		{
			set
			{
				m_projectileSystemAsset = value;
				m_asset = value as GDProjectileSystemProjectile;
			}

			get { return m_projectileSystemAsset; }
		}
		public override float ProjectileSpeed { get { return m_asset.ProjectileProperties.Speed; } }

		public bool InReloadingState() { return m_state == EState.Reloading; }
		public int GetClipSize() { return m_asset.ShotsInClip; }
		public int GetRemainingAmmo() { return m_shotsInClip; }
		public float GetReloadDuration() { return m_reloadDuration; }
		/// <summary>
		/// m_reloadTimer keeps counting below zero after a reload ends, so it is clamped here.
		/// </summary>
		public float GetReloadTimeRemaining() { return Mathf.Max(m_reloadTimer, 0.0f); }
		public float GetDurationBetweenShots() { return m_firePeriod; }
		public float GetCurrentShotTimeRemaining() { return m_shotTimer; }

		public override void InitialiseComponent(GDObject self)
		{
			if (self != null)
			{
				if (m_asset != null)
				{
					base.InitialiseComponent(self);
					self.OnUpdateComponent += this.UpdateComponent;
					self.OnObjectDestroyed += this.OnDestroyObject;
					self.OnObjectStatusChanged += this.OnObjectStatusChanged;
					self.OnLateUpdateComponent += this.LateUpdateComponent;

					m_projectileGameplayData = m_asset.ProjectileProperties;
					InitialiseNodes();
				}
				else
				{
					self = null;
				}
			}

			// Without a projectile asset there is no gameplay data, so no pool or FX is made.
			if (m_projectileGameplayData != null)
			{
				// The pool's capacity comes from MaxProjectileCount.
				m_projectilePool = new GDProjectilePool(m_self, base.gameObject, m_projectileGameplayData, m_projectileData, this, m_projectileGameplayData.MaxProjectileCount);
				m_projectileSystemFX = m_projectileData.ShootingAndImpactFX.CreateProjectileSystemFX(base.gameObject, m_projectileGameplayData);

				// Cache Rate-Of-Fire as a period (as well as possibly rate-of-fire modded for improved performance)
				m_firePeriod = 1.0f / m_projectileGameplayData.RateOfFire;
			}

			if (m_asset != null)
			{
				m_reloadDuration = m_asset.ReloadTime;
			}
			else
			{
				m_reloadDuration = 0;
			}

			PrepareFiringState();
		}

		public void OnDestroyObject(GDStatusChangeType statusChangeType, ref GDContext context)
		{
			StopFiring(ref context);
			PrepareFiringState();
		}

		public void OnObjectStatusChanged(GDObjectStatus previousStatus, GDObjectStatus newStatus, GDStatusChangeType statusChangeType, ref GDContext context)
		{
			if (previousStatus == GDObjectStatus.Disabled)
			{
				ResetDirections();
			}
		}

		public void UpdateComponent()
		{
			// Calculate emission transform
			m_emissionTransform.CopyFrom(m_muzzleNodes[m_activeMuzzle].Transform);

			if (m_asset != null)
			{
				// Update our targeting related items
				Vector3 upReferenceDirection;
				Vector3 rightReferenceDirection;
				bool orthoganliseUpFirst;

				UpdateDirections(m_emissionTransform.Forward, m_asset.ProjectileProperties.Speed, out upReferenceDirection, out rightReferenceDirection, out orthoganliseUpFirst);
				UpdateNodesRotation(upReferenceDirection, rightReferenceDirection, orthoganliseUpFirst, out m_isShootingAngleValid);
			}
			else
			{
				// All rotations are valid if there is no asset
				m_isShootingAngleValid = true;
			}

			RefreshRoFModifications();

			// Without an owning object the component behaves as locally controlled.
			if (m_self == null || IsLocallyControlled)
			{
				UpdateFiringStateLocal(m_isShootingAngleValid);
			}
			else {
				UpdateFiringStateRemote();
			}

			m_projectilePool.Update();

			// update the timers
			m_shotTimer -= GameTime.DeltaTime;
			// The timers are allowed to go negative, and the state machine tests them with <= 0.
			m_reloadTimer -= GameTime.DeltaTime;
		}

		public void LateUpdateComponent()
		{
			m_projectilePool.LateUpdate();
		}

		protected override Vector3 GetMuzzlePosition()
		{
			return m_emissionTransform.Position;
		}

		// Will fire if it can. Otherwise, manages the wait.
		void TryFiring(ref GDContext context)
		{
			if (m_shotTimer <= 0.0f)
			{
				Fire(ref context);

				// ShotsInClip of 0 means there is no clip, so firing continues with no reload.
				if (m_asset == null || m_asset.ShotsInClip == 0 || m_shotsInClip > 0)
				{
					// Reset the timer to the beginning of the next shot period
					m_shotTimer = m_firePeriod;
				}
				else // Shots in clip (m_asset.ShotsInClip) is non-zero and there are no shots left locally
				{
					// Stop Firing (StopFiring) and (if required) wait until no projectiles are active before finishing our clip
					StopFiring(ref context);

					if (m_asset.StartReloadWhenProjectileReturns)
					{
						// Wait for the projectile to return and start the reload when notified via OnProjectileReturned
						m_state = EState.WaitingToReload;
					}
					else
					{
						StartReloading(ref context);
						m_state = EState.Reloading;
					}
				}
			}
		}

		void UpdateFiringStateLocal(bool isShootingAngleValid)
		{
			// Create local playerContext for passing to functions
			GDContext context = m_self != null ? m_self.Context : new GDContext();

			// hack to get around nasty cachin behaviour in Execute.
			context.CurrentWeapon = m_weapon != null ? m_weapon.WeaponAsset : null;

			// Combine both component local and projectile system (asset) activation test
			bool isActiveShootingAngleValid = m_isActive && isShootingAngleValid;

			switch (m_state)
			{
			case EState.Off:
				if (isActiveShootingAngleValid)
				{
					StartFiring(ref context);
					m_state = EState.Firing;
					TryFiring(ref context);
				}
				break;

			case EState.Firing:
				// There is at most one shot per update, even when the fire period is shorter than
				// the frame.
				if (isActiveShootingAngleValid)
				{
					// Fire when possible (one time per call if more than one shot per update)
					TryFiring(ref context);
				}
				else if (m_asset != null && m_asset.ShotsInClip > 0 && m_shotsInClip > 0 && m_asset.FireAllClip)
				{
					// Keep trying to shoot until the clip is empty if ClipsInClip is non-zero and FireAllClip is true
					m_state = EState.EmptyingClip;
				}
				else if (m_asset.ShotsInClip > 0 && m_shotsInClip < m_asset.ShotsInClip)
				{
					// Stop Firing (StopFiring) and wait until no projectiles are active before reloading
					StopFiring(ref context);

					if (m_asset.StartReloadWhenProjectileReturns)
					{
						// Wait for the projectile to return and start the reload when notified via OnProjectileReturned
						m_state = EState.WaitingToReload;
					}
					else
					{
						StartReloading(ref context);
						m_state = EState.Reloading;
					}
				}
				else
				{
					StopFiring(ref context);
					m_state = EState.Off;
				}
					
				break;

			case EState.WaitingToReload:
				// Do nothing - waiting for the last projectile to return before reloading. Wait until we receive a OnProjectileReturned()
				break;

			case EState.Reloading:
				// If the weapon is reloading (from a previous call), then when we're done reloading wait for the firing position to be correct again
				// before firing. If we're not reloading, then wait for the firing position to be correct.
				// The player that owns this weapon may be moving and we want to resume shooting when they return to an acceptable position
				if (m_reloadTimer <= 0f)
				{
					FinishReloading();

					if (isActiveShootingAngleValid)
					{
						StartFiring(ref context);
						m_state = EState.Firing;
					}
					else
					{
						m_state = EState.Off;
					}
				}
				// If the component is being shut down through being disabled, or becoming invalid (firing position being wrong) mid-reload wait
				// until that is sorted before resuming firing.
				else if (m_shotsInClip > 0 && isActiveShootingAngleValid)
				{
					StartFiring(ref context);
					m_state = EState.Firing;
				}
				break;

			case EState.EmptyingClip:
				// Keep trying to empty the clip until shootingAngle and something-else fails
				if (isActiveShootingAngleValid)
				{
					m_state = EState.Firing;
				}
				else if (m_weapon.IsTemporarilyDisabled)
				{
					// In this scenario, if enough bullets didn't get fired to empty the clip, we just stop what we're doing
					// and start reloading
					StopFiring(ref context);
					StartReloading(ref context);
					m_state = EState.Reloading;
				}
				else if (m_shotTimer <= 0f)
				{
					// Try to shoot straight away. If no bullet is left in the clip after the last shot, fall back to normal
					// Off, and Reloading state machine
					Fire(ref context);

					if (m_shotsInClip > 0)
					{
						m_shotTimer = m_firePeriod;
					}
					else
					{
						StopFiring(ref context);
						StartReloading(ref context);
						m_state = EState.Reloading;
					}
				}
				break;
			}
		}

		void UpdateFiringStateRemote()
		{
			// Create local playerContext for passing to functions
			GDContext context = m_self != null ? m_self.Context : new GDContext();

			// hack to get around nasty cachin behaviour in Execute.
			context.CurrentWeapon = m_weapon != null ? m_weapon.WeaponAsset : null;

			// Remote peers do not run the decision logic. Each state change received from the
			// owner is applied once here: the old state is left first, then the new one is
			// entered.
			if (m_state != m_previousState)
			{
				// State transition handling
				switch (m_previousState)
				{
				case EState.Off:
					// NOP
					break;

				case EState.Firing:
					// Firing and EmptyingClip both count as "firing", so a move between them must
					// not raise OnStopFiring.
					if (m_state != EState.EmptyingClip)
					{
						StopFiring(ref context);
					}
					break;

				case EState.WaitingToReload:
					// NOP
					break;

				case EState.Reloading:
					FinishReloading();
					break;

				case EState.EmptyingClip:
					if (m_state != EState.Firing)
					{
						StopFiring(ref context);
					}
					break;
				}

				switch (m_state)
				{
				case EState.Off:
					StopFiring(ref context);
					break;

				case EState.Firing:
					StartFiring(ref context);
					break;

				case EState.WaitingToReload:
					// Doesn't really apply at this end
					break;

				case EState.Reloading:
					StartReloading(ref context);
					break;

				case EState.EmptyingClip:
					// NOP
					break;
				}

				// Without this update the enter and leave actions would run again every frame.
				m_previousState = m_state;
			}

			// Perform Management
			if (m_asset.NetSyncMode == GDProjectileSystemProjectile.ENetSyncMode.SyncFiringState)
			{
				switch (m_state)
				{
				case EState.Firing:
				case EState.EmptyingClip:
					// Update the "shooting" state timer
					if (m_shotTimer <= 0f)
					{
						this.Fire(ref context);
						m_shotTimer = m_firePeriod;
					}
					break;
				}
			}
		}

		public override void OnDestroyComponent()
		{
			if (m_projectilePool != null)
			{
				m_projectilePool.OnDestroy();
			}

			if (m_projectileSystemFX != null)
			{
				m_projectileSystemFX.OnDestroy();
			}
		}

		public void OnProjectileBounced(GDProjectileLogic projectileLogic, Collider collider, Vector3 impactPosition, Vector3 hitNormal)
		{
			m_projectileSystemFX.PlayBounceEffects(ref impactPosition);

			// Execute action only if this weapon has a gameobject associated 
			if (null != m_self)
			{
				GDContext context = m_self.Context;
				context.CurrentWeapon = (m_weapon != null ? m_weapon.WeaponAsset : null); // hack to get around nasty cachin behaviour in Execute.
				context.CurrentPosition = impactPosition;
				m_asset.ProjectileProperties.OnProjectileBounce.Execute(ref context);
			}
		}

		public void OnProjectileHitTarget(GDProjectileLogic projectileLogic, GDObject obj, Vector3 impactPosition, Vector3 hitNormal, bool critical)
		{
			m_projectileSystemFX.PlayHitTargetEffects(ref impactPosition);

			// Execute action only if this weapon has a gameobject associated 
			if (null != m_self)
			{
				GDContext context = m_self.Context;
				context.CurrentWeapon = (m_weapon != null ? m_weapon.WeaponAsset : null); // hack to get around nasty cachin behaviour in Execute.
				context.CurrentPosition = impactPosition;
				context.CurrentTarget = obj;
				if (critical) context.Flags |= GDContextFlag.CriticalHit;
				m_asset.ProjectileProperties.OnProjectileHitTarget.Execute(ref context);
			}
		}

		public void OnProjectileHitNonTarget(GDProjectileLogic projectileLogic, Collider collider, Vector3 impactPosition, Vector3 hitNormal)
		{
			m_projectileSystemFX.PlayHitNonTargetEffects(ref impactPosition);

			// Execute action only if this weapon has a gameobject associated 
			if (null != m_self)
			{
				GDContext context = m_self.Context;
				context.CurrentWeapon = (m_weapon != null ? m_weapon.WeaponAsset : null); // hack to get around nasty cachin behaviour in Execute.
				context.CurrentPosition = impactPosition;
				m_asset.ProjectileProperties.OnProjectileHitNonTarget.Execute(ref context);
			}
		}

		public void OnProjectileExpired(GDProjectileLogic projectileLogic, Vector3 position)
		{
			m_projectileSystemFX.PlayExpireEffects(ref position);

			// Execute action only if this weapon has a gameobject associated 
			if (null != m_self)
			{
				GDContext context = m_self.Context;
				context.CurrentWeapon = (m_weapon != null ? m_weapon.WeaponAsset : null); // hack to get around nasty cachin behaviour in Execute.
				context.CurrentPosition = position;
				m_asset.ProjectileProperties.OnProjectileExpires.Execute(ref context);
			}
		}

		public void OnProjectileStartsReturning(GDProjectileLogic projectileLogic, Vector3 position)
		{
			// Execute action only if this weapon has a gameobject associated 
			if (null != m_self)
			{
				GDContext context = m_self.Context;
				context.CurrentWeapon = (m_weapon != null ? m_weapon.WeaponAsset : null); // hack to get around nasty cachin behaviour in Execute.
				context.CurrentPosition = position;
				m_asset.ProjectileProperties.OnProjectileStartsReturning.Execute(ref context);
			}
		}

		public void OnProjectileReturned(GDProjectileLogic projectileLogic, Vector3 position)
		{
			if (m_self != null)
			{
				GDContext context = m_self.Context;

				// Only the owning side changes state here. Remote peers pick up Reloading through
				// state sync.
				if (IsLocallyControlled)
				{
					// As a special case, if we're configured to start reloading when the last projectile returns, then do that now
					if (m_asset.StartReloadWhenProjectileReturns && m_state == EState.WaitingToReload)
					{
						StartReloading(ref context);
						m_state = EState.Reloading;
					}
				}

				context.CurrentWeapon = (m_weapon != null ? m_weapon.WeaponAsset : null); // hack to get around nasty cachin behaviour in Execute.
				context.CurrentPosition = position;
				m_asset.ProjectileProperties.OnProjectileReturned.Execute(ref context);
			}
		}

		void SendFireShot(Vector3 ownerVelocity)
		{
			NetworkUtils.Writer writer = m_self.Networking.StartComponentMessage(this, (uint)ENetMessageType.Shot);
			writer.Write(ownerVelocity);
			// This uses the unreliable channel, so a lost shot is never resent and that peer
			// simply does not see it.
			m_self.Networking.SendToComponent(writer, GDNetworkSubsystem.PEER_TO_PEER_UNRELIABLE_CHANNEL);
		}

		void OnReceiveFireShot(NetworkUtils.Reader reader)
		{
			Vector3 ownerVelocity = reader.ReadVector3();

			// The receiver rebuilds the shot from its own muzzle and aim, so only the owner's
			// velocity is sent.
			FireShot(ownerVelocity);

			GDContext context = m_self != null ? m_self.Context : new GDContext();
			context.CurrentWeapon = (m_weapon != null ? m_weapon.WeaponAsset : null); // hack to get around nasty cachin behaviour in Execute.
			context.CurrentPosition = m_emissionTransform.Position;
			m_asset.OnFire.Execute(ref context);
		}

		/// <summary>
		/// Serialize and Deserialize must write and read the fields in the same order. Position and
		/// the floats use packed forms, while Velocity and Direction are written in full.
		/// </summary>
		struct NetProjectileData
		{
			public Vector3 Position;
			public Vector3 Velocity;
			public Vector3 Direction;
			public float Duration;
			public float IgnoreCollisionsDistance;

			public void Serialize(NetworkUtils.Writer writer)
			{
				writer.WritePackedVector3(Position);
				writer.Write(Velocity);
				writer.Write(Direction);
				writer.WritePackedFloat(Duration);
				writer.WritePackedFloat(IgnoreCollisionsDistance);
			}

			public void Deserialize(NetworkUtils.Reader reader)
			{
				Position = reader.ReadPackedVector3();
				Velocity = reader.ReadVector3();
				Direction = reader.ReadVector3();
				Duration = reader.ReadPackedSingle();
				IgnoreCollisionsDistance = reader.ReadPackedSingle();
			}
		}

		/// <summary>
		/// This buffer is refilled for every shot in SyncProjectiles mode and then sent as one
		/// message.
		/// </summary>
		List<NetProjectileData> m_netProjectileData = new List<NetProjectileData>(1);

		void SendFireProjectiles()
		{
			int numProjectiles = m_netProjectileData.Count;

			if (numProjectiles > 0)
			{
				NetworkUtils.Writer writer = m_self.Networking.StartComponentMessage(this, (uint)ENetMessageType.Projectiles);
				writer.WritePackedUInt32((uint)numProjectiles);

				for (int i = 0; i < numProjectiles; i++)
				{
					m_netProjectileData[i].Serialize(writer);
				}

				m_self.Networking.SendToComponent(writer, GDNetworkSubsystem.PEER_TO_PEER_UNRELIABLE_CHANNEL);
			}
		}

		void OnReceiveFireProjectiles(NetworkUtils.Reader reader)
		{
			// This plays only the muzzle effect and advances the muzzle. The projectiles
			// themselves come from the message data below.
			FireBlankShot();

			// A shot never carries more projectiles than the asset emits per shot
			uint maxProjectiles = (uint)Mathf.Max(m_projectileGameplayData.ProjectilesInShot, 0);
			int numProjectiles = (int)System.Math.Min(reader.ReadPackedUInt32(), maxProjectiles);
			NetProjectileData pd = new NetProjectileData();

			for (int i = 0; i < numProjectiles; i++)
			{
				pd.Deserialize(reader);
				m_projectilePool.EmitProjectile(pd.Position, pd.Velocity, pd.Direction, pd.Duration, pd.IgnoreCollisionsDistance);
			}

			GDContext context = m_self != null ? m_self.Context : new GDContext();
			context.CurrentWeapon = (m_weapon != null ? m_weapon.WeaponAsset : null); // hack to get around nasty cachin behaviour in Execute.
			context.CurrentPosition = m_emissionTransform.Position;
			m_asset.OnFire.Execute(ref context);
		}

		public override bool IsNetworkSerializationEnabled()
		{
			return true;
		}

		public override void OnNetworkDeserialize(NetworkUtils.Reader reader)
		{
			// The same mode check must hold on both ends, or the stream would be read out of step.
			if (m_asset.NetSyncMode == GDProjectileSystemProjectile.ENetSyncMode.SyncFiringState)
			{
				// Most likely, only need synchronise the state. Possibly also some data that'd be useful for client-side predictions
				m_state = (EState)reader.ReadPackedUInt32();
			}
		}

		public override void OnNetworkSerialize(NetworkUtils.Writer writer)
		{
			if (m_asset.NetSyncMode == GDProjectileSystemProjectile.ENetSyncMode.SyncFiringState)
			{
				// Most likely, only need synchronise the state. Possibly also some data that'd be useful for client-side predictions
				writer.WritePackedUInt32((uint)m_state);
			}
		}

		public override void OnNetworkReceiveMessage(uint messageTypeID, NetworkUtils.Reader reader)
		{
			base.OnNetworkReceiveMessage(messageTypeID, reader);

			ENetMessageType messageType = (ENetMessageType)messageTypeID;

			switch (messageType)
			{
			case ENetMessageType.Shot:
				OnReceiveFireShot(reader);
				break;

			case ENetMessageType.Projectiles:
				OnReceiveFireProjectiles(reader);
				break;
			}
		}

		void RefreshRoFModifications()
		{
			// The multiplier scales both the fire period and the reload time, but only the parts
			// enabled by the flags.
			if (m_projectileGameplayData.RateOfFireModificationAppliesTo != GDProjectileGameplayData.ERoFModificationAppliesTo.None)
			{
				// Get the current rate of fire modification
				float rateOfFireMultiplier;

				if (m_self != null && m_self.Modifications != null && m_self.Modifications.IsEnabled(GDModification.FiringRateMultiplier, out rateOfFireMultiplier))
				{
				}
				else
				{
					rateOfFireMultiplier = 1.0f;
				}

				if ((m_projectileGameplayData.RateOfFireModificationAppliesTo & GDProjectileGameplayData.ERoFModificationAppliesTo.RateOfFire) != 0)
				{
					// Perform the modification of the period and time since last fire so they interpolate

					// Adjust the modified rate of fire
					float newFirePeriod = 1.0f / (m_projectileGameplayData.RateOfFire * rateOfFireMultiplier);

					// Check if we need to handle a system state change
					if (newFirePeriod != m_firePeriod)
					{
						// Do period modification
						float periodMultiplier = newFirePeriod / m_firePeriod;
						// Scaling the remaining time keeps the same fraction of the period. If the
						// period goes from 0.5 to 0.25, a timer at 0.2 becomes 0.1.
						m_shotTimer *= periodMultiplier;
						m_firePeriod = newFirePeriod;
					}
				}

				if ((m_projectileGameplayData.RateOfFireModificationAppliesTo & GDProjectileGameplayData.ERoFModificationAppliesTo.ReloadTime) != 0)
				{
					// Dividing by the multiplier means a faster fire rate also shortens the
					// reload. A ReloadTime of 2 with a multiplier of 2 gives 1.
					float newReloadTime = m_asset.ReloadTime / rateOfFireMultiplier;

					// Check if we need to handle a system state change
					if (newReloadTime != m_reloadDuration)
					{
						// Do period modification
						float periodMultiplier = newReloadTime / m_reloadDuration;
						// This keeps an ongoing reload at the same fraction. If the duration goes
						// from 2 to 1, a timer at 1.5 becomes 0.75.
						m_reloadTimer *= periodMultiplier;
						m_reloadDuration = newReloadTime;
					}
				}
			}
		}

		void FireShot(Vector3 ownerVelocity)
		{
			// The emission originates at the "muzzle"
			Vector3 ownerPosition = m_emissionTransform.Position;
			Vector3 baseDirection = m_emissionTransform.Forward;

			// Work out some extra data for our pooling system.
			// Assumes constant speed (which currently applies)
			float duration = m_projectileGameplayData.Range / m_projectileGameplayData.Speed;

			// If enabled, shoot straight at the "target" - otherwise use the firing node's forward direction
			if (m_asset != null && m_asset.ForceDirectionTowardsTarget && m_weapon != null && m_weapon.Targetting != null)
			{
				Vector3 targetPoint;

				if (m_weapon.Targetting.GetTargetPoint(out targetPoint))
				{
					baseDirection = Vector3.Normalize(targetPoint - ownerPosition);
				}
				else
				{
					Vector3 firingTarget;
					m_weapon.Targetting.GetAimingDirection(out firingTarget);

					// HACK (in case there is no target) apply projectile system bias downwards
					if (m_projectileSystemAsset.DefaultDownAngle != 0f)
					{
						// Sort out rotations
						float cosDown = Mathf.Cos(m_projectileSystemAsset.DefaultDownAngle * Mathf.Deg2Rad);
						float sinDown = Mathf.Sin(m_projectileSystemAsset.DefaultDownAngle * Mathf.Deg2Rad);
						// This blends the aim toward world down by DefaultDownAngle. An angle of
						// 90 points straight down.
						firingTarget = firingTarget * cosDown + Vector3.down * sinDown;
					}

					baseDirection = firingTarget;
				}
			}

			float ignoreCollisionsDistance = 0f;

			if (m_weapon != null && m_weapon.Targetting != null && m_weapon.Targetting.ChecksLoS && m_weapon.Targetting.CurrentTarget != null)
			{
				// Collisions are ignored up to the distance of the current target, so the
				// line-of-sight check is not repeated by blockers before it.
				ignoreCollisionsDistance = Vector3.Magnitude(ownerPosition - m_weapon.Targetting.CurrentTarget.CachedCentre);
			}

			// Every projectile in a shot shares the same origin and base direction. Only spread
			// and speed differ between them.
			for (int i = 0; i < m_projectileGameplayData.ProjectilesInShot; i++)
			{
				FireProjectile(ref ownerVelocity, ref ownerPosition, ref baseDirection, duration, ignoreCollisionsDistance);
			}

			m_projectileSystemFX.PlayShotEffects(ref ownerPosition);

			if (m_asset != null)
			{
				// The clip is counted per shot, not per projectile.
				if (m_asset.ShotsInClip > 0)
				{
					m_shotsInClip--;
				}
			}

			// The muzzles cycle in turn. With 3 muzzles the order is 0, 1, 2, 0.
			m_activeMuzzle = (m_activeMuzzle + 1) % m_muzzleNodes.Count;
		}

		void FireBlankShot()
		{
			Vector3 ownerPosition = m_emissionTransform.Position;

			m_projectileSystemFX.PlayShotEffects(ref ownerPosition);
			m_activeMuzzle = (m_activeMuzzle + 1) % m_muzzleNodes.Count;
		}

		void FireProjectile(ref Vector3 ownerVelocity, ref Vector3 ownerPosition, ref Vector3 baseDirection, float duration, float ignoreCollisionsDistance)
		{
			// Compute pecentage spread
			Quaternion rotation = Quaternion.LookRotation(baseDirection);
			if (m_projectileGameplayData.SpreadAngle != 0f)
			{
				float spreadAngle = Random.Range(-m_projectileGameplayData.SpreadAngle, m_projectileGameplayData.SpreadAngle);
				// Halving the angle puts the yaw within ±SpreadAngle/2.
				Quaternion yawOnly = Quaternion.Euler(0.0f, spreadAngle / 2, 0.0f);    //NB No time apply here as we'll return back to our emit position
				switch (m_projectileGameplayData.SpreadType)
				{
				case GDProjectileGameplayData.ESpreadType.Fan:
					// Pitch the projectile by 10% of what is specified
					float pitchAmount = Random.Range(-m_projectileGameplayData.SpreadAngle/10, m_projectileGameplayData.SpreadAngle/10);
					Quaternion pitchOnly = Quaternion.Euler(pitchAmount, 0.0f, 0.0f);	//NB No time apply here as we'll return back to our emit position
					rotation *= yawOnly * pitchOnly;
					break;

				case GDProjectileGameplayData.ESpreadType.Cone:

					// Perform a the cone spread action by calculating a random rotation about the forward and applying it pre-spread as ourselves as opposed to in world space as above
					float rollAmount = Random.Range(0.0f, 360.0f);
					Quaternion rollSelfOnly = Quaternion.Euler(0.0f, 0.0f, rollAmount);
					// A random roll before the yaw puts the deviation in any direction around
					// forward, which gives a cone instead of a horizontal fan.
					rotation *= rollSelfOnly * yawOnly;
					break;
				}
			}

			// Work out velocity with yaw as a result (since default is pitch in the direction we're emitting from
			Vector3 unitDirection = rotation * Vector3.forward;

			// Fiddle our output speed based on some randomness
			float speedRandomness = m_projectileGameplayData.SpeedRandomnessPercent * m_projectileGameplayData.Speed * 0.01f;
			// The speed only ever rises. A Speed of 20 with 10 percent randomness gives a value
			// from 20 to 22.
			float randomSpeed = m_projectileGameplayData.Speed + Random.Range(0f, speedRandomness);
			Vector3 emittedVelocity = (unitDirection * randomSpeed) + ownerVelocity;

			// Actually emit our projectile
			m_projectilePool.EmitProjectile(ownerPosition, emittedVelocity, baseDirection, duration, ignoreCollisionsDistance);

			if (m_self != null && IsNetworkActive && IsLocallyControlled && m_asset != null && m_asset.NetSyncMode == GDProjectileSystemProjectile.ENetSyncMode.SyncProjectiles)
			{
				NetProjectileData netProjectileData;

				netProjectileData.Position = ownerPosition;
				netProjectileData.Velocity = emittedVelocity;
				netProjectileData.Direction = baseDirection;
				netProjectileData.Duration = duration;
				netProjectileData.IgnoreCollisionsDistance = ignoreCollisionsDistance;

				// Each projectile is queued here. Fire clears the list first and sends it after
				// FireShot.
				m_netProjectileData.Add(netProjectileData);
			}
		}

		void StartFiring(ref GDContext context)
		{
			// This is guarded so OnStartFiring runs only once per firing period, however often it
			// is called.
			if (!m_isFiring)
			{
				if (m_asset != null)
				{
					m_asset.OnStartFiring.Execute(ref context);
				}

				m_isFiring = true;
			}
		}

		void Fire(ref GDContext context)
		{
			Vector3 ownerVelocity = CalculateCurrentVelocity();

			if (m_self != null && IsNetworkActive && IsLocallyControlled && m_asset.NetSyncMode == GDProjectileSystemProjectile.ENetSyncMode.SyncProjectiles)
			{
				// Start assembly projectiles data ready for sending in a message at the end of the scope
				m_netProjectileData.Clear();
			}

			FireShot(ownerVelocity);

			if (m_asset != null)
			{
				// Call event handler for firing projectiles
				context.CurrentPosition = m_emissionTransform.Position;
				m_asset.OnFire.Execute(ref context);
			}

			if (m_self != null && IsNetworkActive && IsLocallyControlled && m_self.Networking != null)
			{
				switch (m_asset.NetSyncMode)
				{
				case GDProjectileSystemProjectile.ENetSyncMode.SyncShots:
					SendFireShot(ownerVelocity);
					break;

				case GDProjectileSystemProjectile.ENetSyncMode.SyncProjectiles:
					SendFireProjectiles();
					break;
				}
			}
		}

		void StartReloading(ref GDContext context)
		{
			// Start the reload timer
			m_reloadTimer = m_reloadDuration;

			// Call event handler for projectile reloads
			m_asset.OnReload.Execute(ref context);
		}

		void FinishReloading()
		{
			// Top up the clip
			m_shotsInClip = m_asset.ShotsInClip;
		}

		void StopFiring(ref GDContext context)
		{
			// Like StartFiring, this raises its event only on a real change.
			if (m_isFiring)
			{
				if (m_asset != null)
				{
					m_asset.OnStopFiring.Execute(ref context);
				}

				m_isFiring = false;
			}
		}

		/// <summary>
		/// This resets to a full clip, the first muzzle and no pending timers. It also clears
		/// m_isActive, so firing waits for activation again.
		/// </summary>
		public void PrepareFiringState()
		{
			m_state = EState.Off;
			m_previousState = EState.Off;
			m_isActive = false;
			m_shotTimer = 0.0f;
			m_reloadTimer = 0.0f;

			// With a null asset the clip count is 0, and TryFiring treats that as unlimited.
			m_shotsInClip = (m_asset != null ? m_asset.ShotsInClip : 0);	// Setting to be fully loaded (apart from when start in 'empty' mode - assume that # of shots may be varied too

			m_activeMuzzle = 0;	// Start with first "muzzle"
		}

		Vector3 CalculateCurrentVelocity()
		{
			if (m_asset != null && m_asset.InheritVelocity)
			{
				switch (m_asset.InheritVelocityMode)
				{
				case GDProjectileSystemProjectile.EInheritVelocityMode.Full:
					return m_self.GetVelocity();

				case GDProjectileSystemProjectile.EInheritVelocityMode.Predictive:
					// Set inherited velocity to predictive for better gameplay
					const float predFactor = 0.8f;

					Vector3 ownerVelocity = m_self.GetVelocity();
					Vector3 ownerForward = m_self.CachedForward;

					// Only the owner's speed along its forward direction is kept, and sideways
					// motion is dropped.
					float projectedMagnitude = Vector3.Dot(ownerForward, ownerVelocity);

					// With a forward of (0,0,1) and a velocity of (3,0,4), the result is
					// (0,0,3.2).
					return predFactor * projectedMagnitude * ownerForward;
				}
			}

			return Vector3.zero;
		}
	}
}
