/*
 * Projectile system component that drives a GDLaser. On initialisation it subscribes to the
 * owner's update, late update, destroy and status events, then builds the laser from the asset's
 * laser gameplay data and the serialized laser data. Activate and Deactivate start and stop the
 * laser and run the asset's start and stop firing actions. Each frame it aims the nodes and takes
 * the weapon's current target, then feeds the first muzzle node's position and direction into the
 * laser. As the laser's event receiver, it turns hit, tick and power events into gameplay-data
 * actions run with the owner's context.
 */
using UnityEngine;
using Engine;

namespace GameDesign
{
	public class GDProjectileSystemLaserComponent : GDProjectileSystemComponent, IGDLaserEventReceiver
	{
		[SerializeField]
		private GDLaserPowerLevel m_testPowerLevel;

		[SerializeField]
		private GDLaserData m_laserData = new GDLaserData();

		private GDProjectileSystemLaser m_asset;

		private GDLaserGameplayData m_laserGameplayData;

		private GDLaser m_laser;

		public override GDProjectileSystem ProjectileSystemAsset
		{
			get
			{
				return m_projectileSystemAsset;
			}
			set
			{
				m_projectileSystemAsset = value;
				// m_asset becomes null when the assigned asset is not a GDProjectileSystemLaser;
				// then no laser gameplay data is read and no firing actions run.
				m_asset = value as GDProjectileSystemLaser;
			}
		}

		public GDLaser Laser
		{
			get
			{
				return m_laser;
			}
		}

		public override float ProjectileSpeed
		{
			get
			{
				return 0.0f;
			}
		}

		public override void InitialiseComponent(GDObject self)
		{
			base.InitialiseComponent(self);

			self.OnUpdateComponent += UpdateComponent;
			self.OnObjectDestroyed += OnDestroyObject;
			self.OnObjectStatusChanged += OnObjectStatusChanged;
			self.OnLateUpdateComponent += LateUpdateComponent;

			// The asset has to be assigned before this call for the gameplay data to be read and
			// InitialiseNodes to run.
			if(m_asset != null)
			{
				m_laserGameplayData = m_asset.LaserProperties;
				InitialiseNodes();
			}

			m_laser = new GDLaser(self, gameObject, m_laserGameplayData, m_laserData, this);
		}

		/// <summary>
		/// Destruction goes through Deactivate, so the laser stops and the stop firing actions run.
		/// </summary>
		public void OnDestroyObject(GDStatusChangeType statusChangeType, ref GDContext context)
		{
			Deactivate();
		}

		public void OnObjectStatusChanged(GDObjectStatus previousStatus, GDObjectStatus newStatus, GDStatusChangeType statusChangeType, ref GDContext context)
		{
			// Directions are reset only when the object is coming out of the Disabled status.
			if(previousStatus == GDObjectStatus.Disabled)
			{
				ResetDirections();
			}
		}

		public void UpdateComponent()
		{
			if(m_laser == null)
			{
				return;
			}

			// Requires at least one muzzle node. The beam starts at the first node, and its
			// position and forward are read again after UpdateNodesRotation.
			Transform firstNode = m_muzzleNodes[0].transform;

			if(m_self != null)
			{
				Vector3 direction;
				Vector3 upDirection;
				bool isFixedUp;
				UpdateDirections(firstNode.forward, 0.0f, out direction, out upDirection, out isFixedUp);

				bool directionChanged;
				UpdateNodesRotation(direction, upDirection, isFixedUp, out directionChanged);
			}
			else
			{
				// Without an owning object, aiming is skipped and the serialized test power level
				// is applied every frame.
				m_laser.SetPowerLevel(m_testPowerLevel);
			}

			// The target stays null when there is no weapon or the weapon has no targeting.
			GDObject target = null;
			if(m_weapon != null)
			{
				if(m_weapon.Targetting != null)
				{
					target = m_weapon.Targetting.CurrentTarget;
				}
			}

			m_laser.Update(firstNode.position, firstNode.forward, target);
		}

		public void LateUpdateComponent()
		{
			m_laser.LateUpdate();
		}

		public override void Activate()
		{
			base.Activate();

			m_laser.Start();

			if(m_asset != null)
			{
				// Uses the owner's context when there is an owner, otherwise a default-constructed
				// context.
				GDContext context = (m_self != null) ? m_self.Context : new GDContext();
				m_asset.OnStartFiring.Execute(ref context);
			}
		}

		public override void Deactivate()
		{
			base.Deactivate();

			m_laser.Stop();

			if(m_asset != null)
			{
				GDContext context = (m_self != null) ? m_self.Context : new GDContext();
				m_asset.OnStopFiring.Execute(ref context);
			}
		}

		public override void OnDestroyComponent()
		{
			if(m_laser != null)
			{
				m_laser.OnDestroy();
			}
		}

		/// <summary>
		/// The context carries the weapon asset, the beam's end position and the hit object; a
		/// critical hit adds the CriticalHit flag before the action runs.
		/// </summary>
		public void OnLaserStartsHittingTarget(GDLaserLogic laserLogic, GDObject obj, bool critical)
		{
			if(m_self != null)
			{
				GDContext context = m_self.Context;
				context.CurrentWeapon = (m_weapon != null) ? m_weapon.WeaponAsset : null;
				context.CurrentPosition = laserLogic.EndPosition;
				context.CurrentTarget = obj;

				if(critical)
				{
					context.Flags |= GDContextFlag.CriticalHit;
				}

				m_laserGameplayData.OnStartsHittingTarget.Execute(ref context);
			}
		}

		public void OnLaserTicksOnTarget(GDLaserLogic laserLogic, GDObject obj, bool critical)
		{
			if(m_self != null)
			{
				GDContext context = m_self.Context;
				context.CurrentWeapon = (m_weapon != null) ? m_weapon.WeaponAsset : null;
				context.CurrentPosition = laserLogic.EndPosition;
				context.CurrentTarget = obj;

				if(critical)
				{
					context.Flags |= GDContextFlag.CriticalHit;
				}

				m_laserGameplayData.OnTicksOnTarget.Execute(ref context);

				// After the generic tick action, one power-specific action runs; any other level
				// runs none.
				switch(laserLogic.PowerLevel)
				{
				case GDLaserPowerLevel.Low:
				{
					m_laserGameplayData.OnTicksOnTargetLowPower.Execute(ref context);
					break;
				}

				case GDLaserPowerLevel.Medium:
				{
					m_laserGameplayData.OnTicksOnTargetMediumPower.Execute(ref context);
					break;
				}

				case GDLaserPowerLevel.High:
				{
					m_laserGameplayData.OnTicksOnTargetHighPower.Execute(ref context);
					break;
				}

				default:
					break;
				}
			}
		}

		public void OnLaserStopsHittingTarget(GDLaserLogic laserLogic, GDObject obj)
		{
			if(m_self != null)
			{
				GDContext context = m_self.Context;
				context.CurrentWeapon = (m_weapon != null) ? m_weapon.WeaponAsset : null;
				context.CurrentPosition = laserLogic.EndPosition;
				context.CurrentTarget = obj;

				m_laserGameplayData.OnStopsHittingTarget.Execute(ref context);
			}
		}

		/// <summary>
		/// Non-target events set the weapon and end position but no CurrentTarget.
		/// </summary>
		public void OnLaserStartsHittingNonTarget(GDLaserLogic laserLogic, Collider collider)
		{
			if(m_self != null)
			{
				GDContext context = m_self.Context;
				context.CurrentWeapon = (m_weapon != null) ? m_weapon.WeaponAsset : null;
				context.CurrentPosition = laserLogic.EndPosition;

				m_laserGameplayData.OnStartsHittingNonTarget.Execute(ref context);
			}
		}

		public void OnLaserTicksOnNonTarget(GDLaserLogic laserLogic, Collider collider)
		{
			if(m_self != null)
			{
				GDContext context = m_self.Context;
				context.CurrentWeapon = (m_weapon != null) ? m_weapon.WeaponAsset : null;
				context.CurrentPosition = laserLogic.EndPosition;

				m_laserGameplayData.OnTicksOnNonTarget.Execute(ref context);
			}
		}

		public void OnLaserStopsHittingNonTarget(GDLaserLogic laserLogic, Collider collider)
		{
			if(m_self != null)
			{
				GDContext context = m_self.Context;
				context.CurrentWeapon = (m_weapon != null) ? m_weapon.WeaponAsset : null;
				context.CurrentPosition = laserLogic.EndPosition;

				m_laserGameplayData.OnStopsHittingNonTarget.Execute(ref context);
			}
		}

		/// <summary>
		/// Only the weapon is added to the context before the power change action runs.
		/// </summary>
		public void OnLaserPowerLevelChanged(GDLaserPowerLevel newPowerLevel, GDLaserPowerLevel oldPowerLevel)
		{
			if(m_self != null)
			{
				GDContext context = m_self.Context;
				context.CurrentWeapon = (m_weapon != null) ? m_weapon.WeaponAsset : null;

				m_laserGameplayData.OnPowerLevelChanged.Execute(ref context);
			}
		}
	}
}
