/*
 * Implements an instant-hit weapon. On each shot it collects the objects inside a configured shape
 * in front of the active muzzle, and runs the asset's hit event on each one that is not blocked by
 * a closer collider. A four-state machine (off, firing, reloading, emptying the clip) drives
 * shots, clip counts and reload timing on the controlling side. Remote copies either replay state
 * changes received through serialization or replay shots from messages, depending on the asset's
 * sync mode. Rate-of-fire modifiers rescale the timers on every update, and the muzzles are used
 * in turn.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GameDesign
{

public class GDProjectileSystemShapeComponent : GDProjectileSystemComponent
{
	private GDProjectileSystemShape m_asset;
	/// <summary>
	/// True between StartFiring and StopFiring. Both methods check it, so the start and stop events
	/// run once per transition.
	/// </summary>
	public bool IsFiring { get { return m_isFiring; } }
	private bool				m_isFiring;
	private int					m_activeMuzzle;
	private int					m_shotsInClip;
	private float				m_shotTimer;
	private float				m_reloadTimer;
    bool						m_isShootingAngleValid;

    private float               m_firePeriod;
    private float               m_reloadDuration;

	/// <summary>
	/// Reused buffer for line-of-sight raycasts; the non-allocating raycast drops any hits beyond
	/// eight.
	/// </summary>
	private RaycastHit[]        m_raycastHits;

	private enum EState
	{
		Off,
		Firing,
		Reloading,
		EmptyingClip
	}

	//net state
	private EState				m_state;
	/// <summary>
	/// The last state whose end and start effects a remote copy has applied. It is compared with
	/// m_state to detect changes that arrive from the network.
	/// </summary>
	private EState				m_previousState;

	private enum ENetMessageType
	{
		Shot = 0,
	}

	public GDProjectileSystemShapeComponent()
	{

	}

	public override GDProjectileSystem ProjectileSystemAsset
	{
		get
		{
			return m_projectileSystemAsset;
		}
		set
		{
			m_projectileSystemAsset = value;
			m_asset = m_projectileSystemAsset as GDProjectileSystemShape;
		}
	}

	/// <summary>
	/// Zero because hits are applied during the firing call itself; nothing travels.
	/// </summary>
	public override float ProjectileSpeed 
	{
		get
		{
			return 0;
		}
	}

	#region UI
	public bool InReloadingState()
	{
		return m_state == EState.Reloading;
	}
	
	public int GetClipSize()
	{
		return m_asset.ShotsInClip;
	}
	
	public int GetRemainingAmmo()
	{
		return m_shotsInClip;
	}
	
	public float GetReloadDuration()
	{
		return m_reloadDuration;
	}

	/// <summary>
	/// The reload timer keeps counting down below zero after a reload ends, so the value is clamped
	/// for display.
	/// </summary>
	public float GetReloadTimeRemaining()
	{
		return System.Math.Max(m_reloadTimer, 0.0f);
	}

	public float GetDurationBetweenShots()
	{
		return m_firePeriod;
	}

	/// <summary>
	/// Not clamped: the shot timer is decremented on every update and can be negative while the
	/// weapon is idle.
	/// </summary>
	public float GetCurrentShotTimeRemaining()
	{
		return m_shotTimer;
	}
	#endregion

	#region Initialisation
	/// <summary>
	/// Hooks the object's update, destruction and status events only when both the owner and the
	/// asset exist. The raycast buffer and the firing state are set up regardless. For example, a
	/// RateOfFire of 4 gives a fire period of 0.25.
	/// </summary>
	public override void InitialiseComponent( GDObject self )
	{
        if (self != null)
        {
            if (m_asset != null)
            {
                base.InitialiseComponent(self);
                self.OnUpdateComponent += UpdateComponent;
                self.OnObjectDestroyed += OnDestroyObject;
                self.OnObjectStatusChanged += OnObjectStatusChanged;
                InitialiseNodes();
            }
            else
            {
                self = null;
            }
        }

        m_raycastHits = new RaycastHit[8];

	    if (m_asset != null)
	    {
	        m_firePeriod = 1.0f / m_asset.RateOfFire;
	        m_reloadDuration = m_asset.ReloadTime;
	    }

		PrepareFiringState();
	}

	/// <summary>
	/// Stops firing first so that OnStopFiring runs if a shot sequence was in progress, then resets
	/// the state, timers and clip.
	/// </summary>
	public void OnDestroyObject( GDStatusChangeType statusChangeType, ref GDContext context )
	{
		StopFiring( ref context );
		PrepareFiringState();
	}

	public void OnObjectStatusChanged( GDObjectStatus previousStatus, GDObjectStatus newStatus, GDStatusChangeType statusChangeType, ref GDContext context )
	{
        if( previousStatus == GDObjectStatus.Disabled )
        {
            ResetDirections();
        }
	}
	#endregion

	#region Update
	/// <summary>
	/// Order matters here. The aim is updated first so the angle check is current, then modifiers
	/// rescale the timers, then the state machine may fire, and only afterwards are both timers
	/// reduced by the frame time. Without an asset, aiming is skipped and the angle counts as
	/// valid.
	/// </summary>
	public void UpdateComponent()
	{
		Transform muzzleTransform = m_muzzleNodes[m_activeMuzzle].transform;

		if (m_asset != null)
        {
            Vector3 aimingDirection, aimingUpDirection;
            bool wasTurretTurnedLeft;
            UpdateDirections(muzzleTransform.forward, 0, out aimingDirection,
                                                         out aimingUpDirection,
                                                         out wasTurretTurnedLeft);
            UpdateNodesRotation(aimingDirection, aimingUpDirection, wasTurretTurnedLeft, out m_isShootingAngleValid);
        }
		else
		{
			m_isShootingAngleValid = true;
		}
		RefreshRoFModifications();

		if( m_self == null || IsLocallyControlled )
		{
			UpdateFiringStateLocal(m_isShootingAngleValid);
		} else {
			UpdateFiringStateRemote( );
		}
		
		m_shotTimer -= Engine.GameTime.DeltaTime;
		m_reloadTimer -= Engine.GameTime.DeltaTime;
	}

	protected override Vector3 GetMuzzlePosition()
	{
		return m_muzzleNodes[m_activeMuzzle].transform.position;
	}

	/// <summary>
	/// Fires only once the shot timer has run out. Afterwards the timer is rearmed if the clip is
	/// unlimited (ShotsInClip 0) or still has rounds. With ShotsInClip 3, the third shot leaves 0
	/// rounds and switches straight to reloading.
	/// </summary>
	private void TryFiring(ref Vector3 currentVelocity, ref GDContext context)
	{
		if (m_shotTimer <= 0)
		{
			Fire(ref currentVelocity, ref context);

			if (m_asset == null || m_asset.ShotsInClip == 0 || m_shotsInClip > 0)
			{
				m_shotTimer = m_firePeriod;
			}
			else if (m_shotsInClip <= 0)
			{
				StopFiring(ref context);
				StartReloading(ref context);

				m_state = EState.Reloading;
			}
		}
	}

	private void UpdateFiringStateLocal(bool isShootingAngleValid)
	{
		GDContext context = (m_self != null) ? m_self.Context : new GDContext();
		context.CurrentWeapon = (m_weapon != null) ? m_weapon.WeaponAsset : null;

		Vector3 currentVelocity = (m_self != null) ? m_self.GetVelocity() : Vector3.zero;

		// Firing needs the weapon to be active and the aim to be within valid angles; losing
		// either one ends or pauses the sequence below.
		bool canFire = m_isActive && isShootingAngleValid;

		switch (m_state)
		{
		case EState.Off:
			if (canFire)
			{
				StartFiring(ref context);
				m_state = EState.Firing;
				// Tries a shot in the same frame that firing starts, so a ready weapon has no
				// one-frame delay.
				TryFiring(ref currentVelocity, ref context);
			}
			break;

		case EState.Firing:
			if (canFire)
			{
				TryFiring(ref currentVelocity, ref context);
			}
			else
			{
				// If the trigger is released with FireAllClip set and rounds left, shooting
				// continues through EmptyingClip. A partly used clip is reloaded, and a full or
				// unlimited clip simply stops.
				if (m_asset != null && m_asset.ShotsInClip > 0 && m_shotsInClip > 0 && m_asset.FireAllClip)
				{
					m_state = EState.EmptyingClip;
				}
				else if (m_asset.ShotsInClip > 0 && m_shotsInClip < m_asset.ShotsInClip)
				{
					StopFiring(ref context);
					StartReloading(ref context);

					m_state = EState.Reloading;
				}
				else
				{
					StopFiring(ref context);
					m_state = EState.Off;
				}
			}
			break;

		case EState.Reloading:
			// A finished reload refills the clip before the choice between Firing and Off.
			if (m_reloadTimer <= 0)
			{
				FinishReloading();

				if (canFire)
				{
					StartFiring(ref context);
					m_state = EState.Firing;
				}
				else
				{
					m_state = EState.Off;
				}
			}
			else if (m_shotsInClip > 0 && canFire)
			{
				// Rounds left in an interrupted clip let firing resume before the reload ends, and
				// in that case the clip is not refilled.
				StartFiring(ref context);
				m_state = EState.Firing;
			}
			break;

		case EState.EmptyingClip:
			if (canFire)
			{
				m_state = EState.Firing;
			}
			else if (m_weapon.IsTemporarilyDisabled)
			{
				// A temporarily disabled weapon stops emptying the clip and goes straight to
				// reloading.
				StopFiring(ref context);
				StartReloading(ref context);

				m_state = EState.Reloading;
			}
			else if (m_shotTimer <= 0)
			{
				// Drains the rest of the clip at the fire period without needing the trigger, then
				// reloads.
				Fire(ref currentVelocity, ref context);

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

		default:
			break;
		}
	}

	/// <summary>
	/// Applies the end effect of the old state and the start effect of the new one only when the
	/// received state has changed. Moving between Firing and EmptyingClip keeps firing
	/// uninterrupted, and leaving Reloading refills the clip.
	/// </summary>
	private void UpdateFiringStateRemote( )
	{
		GDContext context = (m_self != null) ? m_self.Context : new GDContext();
		Vector3 currentVelocity = (m_self != null) ? m_self.GetVelocity() : Vector3.zero;

		if( m_state != m_previousState )
		{
			//end current state
			switch( m_previousState )
			{
			case EState.Off:
				break;

			case EState.Firing:
				if( m_state != EState.EmptyingClip )
				{
					StopFiring(ref context);
				}
				break;

			case EState.Reloading:
				FinishReloading();
				break;

			case EState.EmptyingClip:
				if( m_state != EState.Firing )
				{
					StopFiring(ref context);
				}
				break;

			default:
				break;
			}

			//start new state
			switch( m_state )
			{
			case EState.Off:
				StopFiring(ref context);
				break;

			case EState.Firing:
				StartFiring(ref context);
				break;

			case EState.Reloading:
				StartReloading(ref context);
				break;

			case EState.EmptyingClip:
				break;

			default:
				break;
			}

			m_previousState = m_state;
		}

		// In SyncFiringState mode no shot messages arrive, so remote copies fire on their own timer
		// to mimic the owner; ammo is not tracked between reloads here.
		if( m_asset.NetSyncMode == GDProjectileSystemShape.ENetSyncMode.SyncFiringState )
		{
			//only fire on slave side when not syncing shots
			switch( m_state )
			{
			case EState.Firing:
			case EState.EmptyingClip:
				if (m_shotTimer <= 0)
				{
					Fire(ref currentVelocity, ref context);
					m_shotTimer = m_firePeriod;
				}
				break;

			default:
				break;
			}
		}
	}
	#endregion

	public override void OnDestroyComponent()
	{
	}

	/// <summary>
	/// Runs the asset's hit event on the owner's context, with the weapon, impact point and target
	/// filled in, plus the CriticalHit flag for critical hits. With no owner, nothing happens.
	/// </summary>
	public void OnHitTarget( GDObject obj, ref Vector3 impactPosition, bool critical )
	{
		// send damage
		if( m_self != null )
		{
			GDContext context = m_self.Context;
			context.CurrentWeapon = (m_weapon != null) ? m_weapon.WeaponAsset : null;
			context.CurrentPosition = impactPosition;
			context.CurrentTarget = obj;

			if( critical )
			{
				context.Flags |= GDContextFlag.CriticalHit;
			}

			m_asset.OnHitTarget.Execute(ref context );
		}
	}

    private void SendFireShot()
    {
	    // Sent on the unreliable channel, so if the message is lost the receiving peer simply
	    // misses that shot.
	    var writer = m_self.Networking.StartComponentMessage( this, ( uint )ENetMessageType.Shot );
		m_self.Networking.SendToComponent( writer, GDNetworkSubsystem.PEER_TO_PEER_UNRELIABLE_CHANNEL );
    }

    private void OnReceiveFireShot( NetworkUtils.Reader reader )
    {
        // Replays the whole shot locally, including hit detection, clip decrement and muzzle
        // rotation, then runs OnFire. No message is sent back.
        FireShot();

        GDContext context = ( m_self != null ) ? m_self.Context : new GDContext();
        context.CurrentWeapon = ( m_weapon != null ) ? m_weapon.WeaponAsset : null;

        m_asset.OnFire.Execute( ref context );
    }

	public override bool IsNetworkSerializationEnabled()
	{
		return true;
	}

	public override void OnNetworkDeserialize(NetworkUtils.Reader reader)
	{
		// Reads must mirror OnNetworkSerialize. The state is present only in SyncFiringState mode,
		// so both sides need the same sync mode.
		if( m_asset.NetSyncMode == GDProjectileSystemShape.ENetSyncMode.SyncFiringState )
		{
			m_state = (EState)reader.ReadPackedUInt32();
		}
	}

	public override void OnNetworkSerialize(NetworkUtils.Writer writer)
	{
		if( m_asset.NetSyncMode == GDProjectileSystemShape.ENetSyncMode.SyncFiringState )
		{
			writer.WritePackedUInt32( (uint)m_state );
		}
	}

	public override void OnNetworkReceiveMessage( uint messageTypeID, NetworkUtils.Reader reader )
	{
		base.OnNetworkReceiveMessage( messageTypeID, reader );

		switch( (ENetMessageType) messageTypeID )
		{
		case ENetMessageType.Shot:
			OnReceiveFireShot( reader );
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// Keeps the remaining fraction of each running timer when a modifier changes. For example,
	/// RateOfFire 4 with a multiplier of 2 turns a period of 0.25 into 0.125, a ratio of 0.5, so
	/// 0.2 left becomes 0.1. ReloadTime 3 with a multiplier of 1.5 gives 2, and 1.5 remaining
	/// becomes 1.0. With no active modification the multiplier is 1, which restores the base
	/// values.
	/// </summary>
	private void RefreshRoFModifications()
	{
		if (m_asset.RateOfFireModificationAppliesTo != GDProjectileSystemShape.ERoFModificationAppliesTo.None)
		{
			// first update the RoF value
			float rofMultiplier;
			if (m_self != null
				&& m_self.Modifications != null
				&& m_self.Modifications.IsEnabled(GDModification.FiringRateMultiplier, out rofMultiplier))
			{
				// do nothing, we already have a value
			}
			else
			{
				rofMultiplier = 1.0f;
			}

			// now apply any RoF modifications.
			if ((m_asset.RateOfFireModificationAppliesTo & GDProjectileSystemShape.ERoFModificationAppliesTo.RateOfFire) != 0)
			{
                var newFirePeriod = 1.0f / (m_asset.RateOfFire * rofMultiplier);
				if (newFirePeriod != m_firePeriod)
				{
                    var multiplier = newFirePeriod / m_firePeriod;

				    m_shotTimer *= multiplier;
					m_firePeriod = newFirePeriod;
				}
			}

			// now apply any ReloadTime modifications.
			if ((m_asset.RateOfFireModificationAppliesTo & GDProjectileSystemShape.ERoFModificationAppliesTo.ReloadTime) != 0)
			{
				float newReloadDuration = m_asset.ReloadTime/rofMultiplier;
				if (newReloadDuration != m_reloadDuration)
				{
				    float multiplier = newReloadDuration/m_reloadDuration;

				    m_reloadTimer *= multiplier;
				    m_reloadDuration = newReloadDuration;
				}
			}
		}
	}

	/// <summary>
	/// Aims along the muzzle's forward direction. When ForceDirectionTowardsTarget is set, it aims
	/// at the target point or, failing that, along the targeting aim direction. Every object the
	/// finder returns, apart from the owner, is then tested for line of sight. A finite clip loses
	/// one round, and the muzzles rotate; with three muzzles the order is 0, 1, 2, 0.
	/// </summary>
	private void FireShot()
	{
        Engine.GenericTransform muzzleTransform = m_muzzleNodes[ m_activeMuzzle ].transform;
		Vector3 source = muzzleTransform.Position;
		Vector3 fireDirection = muzzleTransform.Forward;

	    if( m_asset != null
	        && m_asset.ForceDirectionTowardsTarget
	        && m_weapon != null
	        && m_weapon.Targetting != null )
	    {
	        Vector3 target;
	        if( m_weapon.Targetting.GetTargetPoint( out target ) )
	        {
	            // direct towards the target (like a lock on system
	            // or the kill cam).
	            fireDirection = Vector3.Normalize( target - source );
	        }
	        else
	        {
	            // or just use the "pretend" direction the
	            // turret is facing (e.g. the default
	            // targeting direction)
	            Vector3 aimingDirection;
	            m_weapon.Targetting.GetAimingDirection( out aimingDirection );

                if (m_projectileSystemAsset.DefaultDownAngle != 0.0f)
                {
                    float cos = Mathf.Cos(m_projectileSystemAsset.DefaultDownAngle * Mathf.Deg2Rad);
                    float sin = Mathf.Sin(m_projectileSystemAsset.DefaultDownAngle * Mathf.Deg2Rad);

                    // Tilts the aim down by DefaultDownAngle. With 30 degrees, a level unit
                    // forward of (0,0,1) becomes (0,-0.5,0.866), which is still unit length.
                    aimingDirection = aimingDirection * cos + Vector3.down * sin;
                }

	            fireDirection = aimingDirection;
	        }
	    }

		GDShape shape = m_asset.Shape;
		shape.Direction	= fireDirection;
		shape.Position = source;
		
		GDModule gd = GDModule.Instance();
		
		// firm up a list of objects within shape before firing the gun
		List<GDObject> detectedObjects = gd.AcquireGDObjectList( 10 );
		
		GDObjectFinder.FindObjectsInShape( detectedObjects, shape, m_asset.ValidTargetTypes, m_asset.TargetFilter, m_self );

		int numObjects = detectedObjects.Count;
		for( int i = 0; i < numObjects; i++ )
		{
		    GDObject obj = detectedObjects[ i ];
			if( obj != m_self )
			{
				FireAtTarget( detectedObjects[ i ], ref source );
			}
		}

		if( m_asset != null && m_asset.ShotsInClip > 0 )
		{
			m_shotsInClip--;
		}

		m_activeMuzzle = ( m_activeMuzzle + 1 ) % m_muzzleNodes.Count;
	}

	/// <summary>
	/// Casts a ray from the muzzle to the target's cached centre. If anything is hit, the shot
	/// lands only when the closest hit other than the owner belongs to the target. If nothing is
	/// hit at all, the target is hit at the muzzle position and the hit is not critical.
	/// </summary>
	private void FireAtTarget( GDObject target, ref Vector3 source )
	{
		Vector3 direction = target.CachedCentre - source;
		float length = Vector3.Magnitude( direction );
		Vector3 dir = direction / length;
		
		// do a raycast by the shooter to make sure there is no wall in the way
		int count = Physics.RaycastNonAlloc( source, dir, m_raycastHits, length, (int)GDConstants.DefaultProjectileMask );

		if( count > 0 )
		{
			bool critical;
			GDObject outObj;
			int index = GDColliderExtensions.GetClosestIndex( m_raycastHits, count, m_self, 0, out outObj, out critical );

			if( outObj == target )
			{
				Vector3 collisionPoint = m_raycastHits[index].point;
				OnHitTarget( target, ref collisionPoint, critical );
			}
		}
		else
		{
			OnHitTarget( target, ref source, false );
		}
	}

	private void StartFiring(ref GDContext context)
	{
		if (!m_isFiring)
		{
			if (m_asset != null)
			{
				m_asset.OnStartFiring.Execute(ref context);
			}
			m_isFiring = true;
		}
	}

	private void Fire(ref Vector3 currentVelocity, ref GDContext context)
	{
		FireShot();

		if (m_asset != null)
		{
			m_asset.OnFire.Execute( ref context );
		}

		if (m_self != null && IsNetworkActive && IsLocallyControlled && m_self.Networking != null )
		{
			switch (m_asset.NetSyncMode)
			{
				case GDProjectileSystemShape.ENetSyncMode.SyncShots:
				{
					SendFireShot();
					break;
				}
			}
		}
	}

	/// <summary>
	/// Only starts the timer and the event; FinishReloading refills the clip later.
	/// </summary>
	private void StartReloading(ref GDContext context)
	{
		m_reloadTimer = m_reloadDuration;
		m_asset.OnReload.Execute(ref context);
	}

	private void FinishReloading()
	{
		m_shotsInClip = m_asset.ShotsInClip;
	}

	private void StopFiring(ref GDContext context)
	{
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
	/// Also deactivates the weapon, so it stays Off until m_isActive is set again.
	/// </summary>
	public void PrepareFiringState()
	{
		m_state = EState.Off;
		m_previousState = EState.Off;
		m_isActive = false;
		m_shotTimer = 0;
		m_reloadTimer = 0;
		m_shotsInClip = (m_asset != null) ? m_asset.ShotsInClip : 0;
		m_activeMuzzle = 0;
	}

	public override void DebugDraw()
	{
		base.DebugDraw();

        // Draws the shape along the muzzle's forward direction, so it does not show the
        // target-forced directions that FireShot can use.
        Engine.GenericTransform muzzleTransform = m_muzzleNodes[ m_activeMuzzle ].transform;
		Vector3 source	= muzzleTransform.Position;
		Vector3 direction = muzzleTransform.Forward;
		
		GDShape shape = m_asset.Shape;
		shape.Direction	= direction;
		shape.Position = source;
		
		shape.Draw();
	}
}

} // namespace GameDesign
