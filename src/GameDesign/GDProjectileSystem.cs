/*
 * Abstract weapon definition that stores the serialized aiming, muzzle, recentring and
 * firing-event settings shared by the laser, projectile and shape weapon definitions, and exposes
 * them through properties. Each concrete subclass adds its own firing data and overrides
 * ComponentType to name the runtime component type tied to it: the laser returns
 * GDProjectileSystemLaserComponent, and the projectile and shape definitions both return
 * GDProjectileSystemProjectileComponent. Only settings live here, with no per-shot state.
 */
using UnityEngine;
using System;

namespace GameDesign
{
   [Engine.GameAsset(8, Category = "GameDesignProjectileSystem", PrefixWithType = true, RemovePrefix = "GDProjectileSystem")]
   [Engine.DebugLogOptions(0xFE6D0E, typeof(GDProjectileSystem), ShowLog = Engine.DebugEntryManager.ShowLogMode.On, ShowTimeStamp = false, ShowHierarchyIndicator = false, ShowPropertyLayout = true)]
   public abstract class GDProjectileSystem : GDElement
   {
      /// <summary>
      /// Flags, so both axes can be chosen at once: Horizontal | Vertical gives 3, and 0 selects
      /// neither.
      /// </summary>
      [System.Flags]
      public enum ERotationSpeedLimit
      {
         Horizontal = 1 << 0,
         Vertical = 1 << 1
      } // ERotationSpeedLimit

      [Tooltip("The Model Node that will be horizontally rotated to track targets. Can be the same as the vertically rotating node.")]	
      [SerializeField] private string m_horizontallyRotatingNode;
      [Tooltip("The Model Node that will be vertically rotated to track targets. Can be the same as the horizontally rotating node.")]	
      [SerializeField] private string m_verticallyRotatingNode;
      /// <summary>
      /// Defaults to the Horizontal bit alone.
      /// </summary>
      [SerializeField][Engine.EnumFlags] private ERotationSpeedLimit m_limitRotation = ERotationSpeedLimit.Horizontal;
      /// <summary>
      /// The Range attribute limits inspector edits to 0..1; values assigned by other means are not
      /// clamped here.
      /// </summary>
      [SerializeField][Range(0.0f, 1.0f)] [Tooltip("The strengh of the aim assist. 0 = no aim assist, 1 = no player input when a valid target exists.")] private float m_aimAssistStrength;
      [Tooltip("The Model Nodes where the projectiles will be emitted from. If multiple are set, the emit node will cycle every shot")]	
      [SerializeField] private Engine.StringArray m_muzzleNodes = new Engine.StringArray(0);
      [Tooltip("The speed at which the weapon will recentre if the recentering logic is active. Arbitrary units.")]
      [SerializeField] private float m_recentreSpeed = 10.0f;
      [SerializeField] [Tooltip("The down angle of the weapon when it has no target")]private float m_defaultDownAngle = 7.5f;
      [Tooltip("Whether the weapon should rotate towards its target always, or only when active")]
      [SerializeField] private bool m_alwaysRotateToTarget = true;
      [SerializeField] [Tooltip("The maximum rotation speed of the turret, in degrees per second. 0 disables the limit." )] private float m_maxTurretRotationSpeed = 0.0f;
      [SerializeField] [Tooltip("If 'Max Turret Rotation Speed' is not 0, specifies the angle threshold between turret direction and input direction within which the weapon will start firing."  )] private float m_rotationShootingThresholdAngle;
      [Tooltip("Called when the weapon starts firing")]	
      [SerializeField] [Engine.ExtendedArrayColour(0x9BDDDB)] private GDActionArray m_onStartFiring = new GDActionArray();
      [SerializeField] [Tooltip("Called when the weapon stops firing")] [Engine.ExtendedArrayColour(0x9BDDDB)] private GDActionArray m_onStopFiring = new GDActionArray();


      // Constructors ---------------------------------------------------------------------
      protected GDProjectileSystem(){}


      // Public properties ---------------------------------------------------------------------
      public Engine.StringArray MuzzleNodes
      {
         get { return m_muzzleNodes; }
      } // MuzzleNodes

      public string HorizontallyRotatingNode
      {
         get { return m_horizontallyRotatingNode; }
      } // HorizontallyRotatingNode

      public string VerticallyRotatingNode
      {
         get { return m_verticallyRotatingNode; }
      } // VerticallyRotatingNode

      public float RecentreSpeed
      {
         get { return m_recentreSpeed; }
      } // RecentreSpeed

      public float AimAssistStrength
      {
         get { return m_aimAssistStrength; }
      } // AimAssistStrength

      public float DefaultDownAngle
      {
         get { return m_defaultDownAngle; }
      } // DefaultDownAngle

      public bool AlwaysRotateToTarget
      {
         get { return m_alwaysRotateToTarget; }
         // This is the only property in the class with a setter, so it is the one setting that
         // callers can change after the definition is loaded.
         set { m_alwaysRotateToTarget = value; }
      } // AlwaysRotateToTarget

      public float MaxTurretRotationSpeed
      {
         get { return m_maxTurretRotationSpeed; }
      } // MaxTurretRotationSpeed

      public float RotationShootingThresholdAngle
      {
         get { return m_rotationShootingThresholdAngle; }
      } // RotationShootingThresholdAngle

      public GDActionArray OnStartFiring
      {
         get { return m_onStartFiring; }
      } // OnStartFiring

      public GDActionArray OnStopFiring
      {
         get { return m_onStopFiring; }
      } // OnStopFiring

      public ERotationSpeedLimit LimitRotation
      {
         get { return m_limitRotation; }
      } // LimitRotation


      // Abstract properties ------------------------------------------------
      public abstract System.Type ComponentType { get; }
   } // GDProjectileSystem
} // GameDesign
