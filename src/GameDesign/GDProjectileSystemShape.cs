/*
 * Weapon definition that carries a GDShape volume together with target type and target filter
 * settings, a rate of fire with flags for where rate modifications apply, clip and reload values,
 * and fire, reload and hit-target events. Like the other definitions it only stores settings, and
 * TargetFilter is its one value with a setter.
 */
using UnityEngine;
using System;

namespace GameDesign
{
   public class GDProjectileSystemShape : GDProjectileSystem
   {
      /// <summary>
      /// Flags, so a rate-of-fire modification can apply to neither (None = 0), to either value, or
      /// to both (RateOfFire | ReloadTime = 3).
      /// </summary>
      [Flags]
      public enum ERoFModificationAppliesTo
      {
         None = 0,
         RateOfFire = 1 << 0,
         ReloadTime = 1 << 1,
      } // ERoFModificationAppliesTo

      /// <summary>
      /// Distinct from the projectile definition's ENetSyncMode and lacking its SyncProjectiles
      /// value.
      /// </summary>
      public enum ENetSyncMode
      {
         SyncFiringState,
         SyncShots,
      } // ENetSyncMode

      /// <summary>
      /// GDShape is a struct, so this field always holds a value; its position and direction have
      /// no SerializeField, so they are not saved with the asset and start at zero.
      /// </summary>
      [SerializeField] private GDShape m_shape;
      [SerializeField] private GDObjectFilter m_targetFilter;
      /// <summary>
      /// Defaults to the Vehicle and Deployable bits combined.
      /// </summary>
      [Engine.EnumFlags] [SerializeField] private GDObjectType m_validTargetTypes = GDObjectType.Vehicle | GDObjectType.Deployable;
      [SerializeField] private ENetSyncMode m_netSyncMode;
      /// <summary>
      /// The rate is in shots per second, so the default of 5 means 0.2 seconds between shots; the
      /// Range attribute keeps inspector values between 0.1 (10 seconds apart) and 60.
      /// </summary>
      [Tooltip("Number of shots per second.")]
      [Range(0.1f, 60.0f)]
      [SerializeField] private float m_rateOfFire = 5.0f;
      [Engine.EnumFlags][SerializeField] private ERoFModificationAppliesTo m_rateOfFireModificationAppliesTo;
      [SerializeField] [Tooltip("Time it takes to reload the weapon. Only relevant if 'Shots In Clip' is not 0")] private float m_reloadTime;
      [SerializeField] [Tooltip("Number of shots fired before the weapon will reload")] private int m_shotsInClip;
      [Tooltip("Once the weapon starts firing, whether the weapon will continue firing regardless of input until the clip is empty.")]
      [SerializeField] private bool m_fireAllClip;
      [Tooltip("Forces the direction of the projectile to go towards the target (if present), instead of using the current node forward.")]
      [SerializeField] private bool m_forceDirectionTowardsTarget = false;
      [Tooltip("Called when a shot is fired. 'Current Position' is set to the particle emission position")] [SerializeField] [Engine.ExtendedArrayColour(0x9BDDDB)] private GDActionArray m_onFire = new GDActionArray();
      [Tooltip("Called when a reload is triggered")] [Engine.ExtendedArrayColour(0x9BDDDB)] [SerializeField] private GDActionArray m_onReload = new GDActionArray();
      /// <summary>
      /// The event arrays start empty rather than null.
      /// </summary>
      [SerializeField] [Tooltip("Called when a target is hit")] [Engine.ExtendedArrayColour(0x9BDDDB)] private GDActionArray m_onHitTarget = new GDActionArray();


      // Constructor ------------------------------------------------------------
      public GDProjectileSystemShape()
      {
      }


      // Public properties ----------------------------------------------------------------
      public override System.Type ComponentType
      {
         get { return typeof(GDProjectileSystemProjectileComponent); }
      } // ComponentType


      public GDShape Shape
      {
         // Returns a copy of the struct, so changing properties on the returned value leaves this
         // definition's shape unchanged.
         get { return m_shape;}
      } // Shape


      public GDObjectType ValidTargetTypes
      {
         get { return m_validTargetTypes; }
      } // ValidTargetTypes

      public GDObjectFilter TargetFilter
      {
         get { return m_targetFilter; }
         set { m_targetFilter = value; }
      } // TargetFilter


      public ENetSyncMode NetSyncMode
      {
         get { return m_netSyncMode; }
      } // NetSyncMode


      public float RateOfFire
      {
         get { return m_rateOfFire; }
      } // RateOfFire

      public ERoFModificationAppliesTo RateOfFireModificationAppliesTo
      {
         get { return m_rateOfFireModificationAppliesTo; }
      } // RateOfFireModificationAppliesTo

      public float ReloadTime
      {
         get { return m_reloadTime; }
      } // ReloadTime

      public int ShotsInClip
      {
         get { return m_shotsInClip; }
      } // ShotsInClip


      public bool FireAllClip
      {
         get { return m_fireAllClip; }
      } // FireAllClip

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

      public GDActionArray OnHitTarget
      {
         get { return m_onHitTarget; }
      } // OnHitTarget


      // GDElement implementation ------------------------------------------------------------
      public override void DebugDraw(ref GDContext context)
      {
         base.DebugDraw(ref context);
         // As in the projectile definition, only the fire actions are drawn after the base
         // element.
         m_onFire.DebugDraw(ref context);
      } // DebugDraw
   } // GDProjectileSystemShape
} // GameDesign
