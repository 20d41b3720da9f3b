/*
 * A central table of tick timing, physics layer indices, layer masks and the default remote-affect
 * flags. The constants are private and reached only through read-only static properties. Each mask
 * is built by shifting 1 by a layer index. Some indices come through the layer properties, others
 * are bare numbers such as 8, 9, 13 and 23 that have no named property here.
 */
using UnityEngine;

namespace GameDesign
{
	public static class GDConstants
	{
		#region Constants
		/// <summary>
		/// Seconds between ticks, exposed as TickInterval: 0.2 gives five ticks per second.
		/// </summary>
		private const float s_tickInterval = 0.2f;
		
		// Layers
		private const int s_defaultLayer = 0;
		
		private const int s_weaponColliderLayer = 17;
		
		private const int s_transparentFXLayer = 1;

		private const int s_phantomGameplayObjectsLayer = 10;
		
		private const int s_vehiclePartsLayer = 18;
		
		private const int s_phantomCollidersLayer = 21;

		private const int s_osdLayer = 29;

		private const int s_hiddenObjectsLayer = 30;

		private const int s_vehicleWithNoInterCollisionsLayer = 24;

		private const int s_physicalsLayer = 25;

		private const int s_fluffPhysicalsLayer = 22;

		private const int s_aiCollisionLayer = 27;
		
		// Run Flags
		private const GDRemoteAffectMode s_defaultRemoteAffectMode = GDRemoteAffectMode.LocalAffectsLocal | GDRemoteAffectMode.LocalAffectsRemote;

		/// <summary>
		/// These readonly masks only read const-backed properties, so their declaration order does
		/// not matter. Each shift sets one bit per layer; for example, layer 10 contributes 1
		/// &lt;&lt; 10 = 1024.
		/// </summary>
		private static readonly LayerMask s_findTargetsLayerMask = (1 << 8 | 1 << 9 | 1 << GDConstants.PhantomGameplayObjectsLayer | 1 << GDConstants.FluffPhysicalsLayer | 1 << GDConstants.PhysicalsLayer);
		
		/// <summary>
		/// Combines the default layer with layers 9 and 13: 1 + 512 + 8192 = 8705.
		/// </summary>
		private static readonly LayerMask s_defaultProjectileMask = (1 << GDConstants.DefaultLayer | 1 << 9 | 1 << 13);
		
		/// <summary>
		/// This is the projectile mask without layer 9, giving 1 + 8192 = 8193.
		/// </summary>
		private static readonly LayerMask s_defaultLOSCheckMask = (1 << GDConstants.DefaultLayer | 1 << 13);
		
		private static readonly LayerMask s_spawnDeployableCollisionMask = (1 << GDConstants.DefaultLayer | 1 << 9 | 1 << GDConstants.PhantomGameplayObjectsLayer);
		
		private static readonly LayerMask s_defaultAndGameplayObjectsMask = (1 << GDConstants.DefaultLayer | 1 << 9);
		
		private static readonly LayerMask s_gameplayObjectsMask = (1 << 9);
		
		private static readonly LayerMask s_environmentCollisionMask = (1 << GDConstants.DefaultLayer | 1 << 23);
		
		private static readonly LayerMask s_vehiclesCollisionMask = (1 << 8);
		
		private static readonly LayerMask s_defaultMask = (1 << GDConstants.DefaultLayer);
		
		/// <summary>
		/// A single-bit mask for layer 30, worth 1 &lt;&lt; 30 = 1073741824.
		/// </summary>
		private static readonly LayerMask s_hiddenObjectsMask = (1 << GDConstants.HiddenObjectsLayer);
		#endregion
		
		#region Properties
		public static float TickInterval
		{
			get { return s_tickInterval; }
		}
		
		public static LayerMask FindTargetLayerMask
		{
			get { return s_findTargetsLayerMask; }
		}
		
		public static int WeaponColliderLayer
		{
			get { return s_weaponColliderLayer; }
		}
		
		public static int TransparentFXLayer
		{
			get { return s_transparentFXLayer; }
		}
		
		public static int PhantomGameplayObjectsLayer
		{
			get { return s_phantomGameplayObjectsLayer; }
		}
		
		public static LayerMask DefaultProjectileMask
		{
			get { return s_defaultProjectileMask; }
		}
	
		public static LayerMask DefaultLOSCheckMask
		{
			get { return s_defaultLOSCheckMask; }
		}

		public static int VehiclePartsLayer
		{
			get { return s_vehiclePartsLayer; }
		}
		
		public static LayerMask SpawnDeployableCollisionMask
		{
			get { return s_spawnDeployableCollisionMask; }
		}
		
		public static LayerMask DefaultAndGameplayObjectsMask
		{
			get { return s_defaultAndGameplayObjectsMask; }
		}
		
		public static LayerMask GameplayObjectsMask
		{
			get { return s_gameplayObjectsMask; }
		}
		
		public static LayerMask EnvironmentCollisionMask
		{
			get { return s_environmentCollisionMask; }
		}
		
		public static LayerMask VehiclesCollisionMask
		{
			get { return s_vehiclesCollisionMask; }
		}
		
		public static LayerMask DefaultMask
		{
			get { return s_defaultMask; }
		}
		
		public static LayerMask HiddenObjectsMask
		{
			get { return s_hiddenObjectsMask; }
		}

		/// <summary>
		/// The layer properties return raw indices for comparing against GameObject.layer, while
		/// the mask properties return bit sets for physics queries.
		/// </summary>
		public static int DefaultLayer
{
			get { return s_defaultLayer; }
		}

		public static int PhantomCollidersLayer
{
			get { return s_phantomCollidersLayer; }
		}

		public static int OsdLayer
{
			get { return s_osdLayer; }
		}
		
		public static int HiddenObjectsLayer
{	
			get { return s_hiddenObjectsLayer; }
		}

		public static int PhysicalsLayer
{
			get { return s_physicalsLayer; }
		}

		public static int FluffPhysicalsLayer
{
			get { return s_fluffPhysicalsLayer; }
		}

		public static GDRemoteAffectMode DefaultRemoteAffectMode
{
			get { return s_defaultRemoteAffectMode; }
		}

		public static int VehicleWithNoInterCollisionsLayer
{
			get { return s_vehicleWithNoInterCollisionsLayer; }
		}

		public static int AICollisionLayer
{
			get { return s_aiCollisionLayer; }
		}
#endregion
	}
}
