/*
 * Weapon definition for emitted projectiles. On top of the shared aiming settings it adds clip and
 * reload values, a network sync mode, velocity inheritance, target-directed firing, fire and
 * reload events, and the gameplay data for the projectiles themselves. Every value is read through
 * a getter with no setter, and ComponentType ties the definition to
 * GDProjectileSystemProjectileComponent.
 */
using UnityEngine;
using System;

namespace GameDesign
{
   public class GDProjectileSystemProjectile : GDProjectileSystem
   {
      /// <summary>
      /// Separate from the enum of the same name in GDProjectileSystemShape, which has no
      /// SyncProjectiles value; the two are distinct types and cannot be assigned to each other.
      /// </summary>
      public enum ENetSyncMode
      {
         SyncFiringState,
         SyncShots,
         SyncProjectiles,
      } // ENetSyncMode

      public enum EInheritVelocityMode
      {
         Full,
         Predictive,
      } // EInheritVelocityMode

      [SerializeField] private ENetSyncMode m_netSyncMode;
      /// <summary>
      /// Numeric fields without an initializer default to 0, so a new definition has no reload time
      /// and no clip size.
      /// </summary>
      [SerializeField] [Tooltip("Time it takes to reload the weapon. Only relevant if 'Shots In Clip' is not 0")] private float m_reloadTime;
      [Tooltip("Only start the reloading when the projectile has returned.")]
      [SerializeField] private bool m_startReloadWhenProjectileReturns;
      [SerializeField] [Tooltip("Number of shots fired before the weapon will reload")] private int m_shotsInClip;
      [Tooltip("Once the weapon starts firing, whether the weapon will continue firing regardless of input until the clip is empty.")]
      [SerializeField] private bool m_fireAllClip;
      /// <summary>
      /// The mode is stored apart from m_inheritVelocity, which defaults to true; nothing in this
      /// class ties the two together, so a mode can be set while inheritance is off.
      /// </summary>
      [SerializeField] private EInheritVelocityMode m_inheritVelocityMode;
      [SerializeField] private bool m_inheritVelocity = true;
      [Tooltip("Forces the direction of the projectile to go towards the target (if present), instead of using the current node forward.") ]
      [SerializeField] private bool m_forceDirectionTowardsTarget = false;
      [Tooltip("Called when a shot is fired. 'Current Position' is set to the particle emission position")] [Engine.ExtendedArrayColour(0x9BDDDB)] [SerializeField] private GDActionArray m_onFire = new GDActionArray();
      [Tooltip("Called when a reload is triggered")] [Engine.ExtendedArrayColour(0x9BDDDB)] [SerializeField] private GDActionArray m_onReload = new GDActionArray();
      /// <summary>
      /// The event arrays and the projectile data are created in the initializers so their getters
      /// do not return null on a new instance.
      /// </summary>
      [Tooltip("Gameplay properties of the emitted projectiles")]	
      [SerializeField] private GDProjectileGameplayData m_projectileProperties = new GDProjectileGameplayData();



      // Constructor ------------------------------------------------------------
      public GDProjectileSystemProjectile()
      {
      }


      // Public properties ----------------------------------------------------------------
      public override System.Type ComponentType
      {
         get { return typeof(GDProjectileSystemProjectileComponent); }
      } // ComponentType


      public ENetSyncMode NetSyncMode
      {
         get { return m_netSyncMode; }
      } // NetSyncMode


      public GDProjectileGameplayData ProjectileProperties
      {
         get { return m_projectileProperties; }
      } // ProjectileProperties

      public float ReloadTime
      {
         get { return m_reloadTime; }
      } // ReloadTime

      public bool StartReloadWhenProjectileReturns
      {
         get { return m_startReloadWhenProjectileReturns; }
      } // StartReloadWhenProjectileReturns

      public int ShotsInClip
      {
         get { return m_shotsInClip; }
      } // ShotsInClip

      public bool FireAllClip
      {
         get { return m_fireAllClip; }
      } // FireAllClip

      public bool InheritVelocity
      {
         get { return m_inheritVelocity; }
      } // InheritVelocity

      public bool ForceDirectionTowardsTarget
      {
         get { return m_forceDirectionTowardsTarget; }
      } // ForceDirectionTowardsTarget

      public GDActionArray OnFire
      {
         get { return m_onFire; }
      } // OnFire

      public GDActionArray OnReload
      {
         get { return m_onReload; }
      } // OnReload

      public EInheritVelocityMode InheritVelocityMode
      {
         get { return m_inheritVelocityMode;}
      } // InheritVelocityMode


      // GDElement implementation ------------------------------------------------------------
      public override void DebugDraw(ref GDContext context)
      {
         base.DebugDraw(ref context);
         // Only the OnFire actions are drawn here, after the base element; OnReload is not passed
         // to DebugDraw.
         m_onFire.DebugDraw(ref context);
      } // DebugDraw
   } // GDProjectileSystemProjectile
} // GameDesign
