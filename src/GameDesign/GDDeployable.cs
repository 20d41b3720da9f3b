using UnityEngine.Serialization;
using UnityEngine;
using Engine;

namespace GameDesign
{
/// <summary>
/// Deployable object is the definition of a something that can be spawned by a player, transmitter or power
/// up etc.  These objects can be temporary and have a duration and a set of actions to execute once
/// they become activated.
/// </summary>
[Engine.GameAsset((int)GameAssetType.GameDesignAsset)]
[Engine.DebugLogOptions((int)Engine.DebugFilterType.Deployable, typeof(GDDeployable))]
public class GDDeployable : GDElement
{
    /// <summary>
    /// The category defaults to AbilityItem.
    /// </summary>
    public GDObjectCategory Category { get { return m_category; } }

    /// <summary>
    /// Deployables listed here block this one from spawning.
    /// </summary>
    public GDDeployableReferenceNameArray SpawningPreventedByDeployables
    {
        get { return m_spawningPreventedByDeployables; }
    }

    public GDPhysicalSurfaceAudio SurfaceAudio
    {
        get { return m_surfaceAudio; }
    }

    /// <summary>
    /// Gets the kill marker to be displayed when killing someone with this deployable,
    /// or null for no marker.
    /// </summary>
    public GDKillMarker KillMarker
    {
        get { return m_killMarker; }
    }

    /// <summary>
    /// Gets the kill screen graphic to be displayed when this avatar kills a player with this weapon,
    /// or null for no graphic.
    /// </summary>
    public GDKillScreenGraphic KillScreenGraphic
    {
        get { return m_killScreenGraphic; }
    }

    /// <summary>
    /// Get the activation duration
    /// </summary>
    public float ActivationDuration
    {
        get { return m_activationDuration; }
    }

    /// <summary>
    /// Get the deactivation duration
    /// </summary>
    public float DeactivationDuration
    {
        get { return m_deactivationDuration; }
    }

    public GDActionArray OnSpawn
    {
        get { return m_onSpawn; }
    }

    public GDActionArray OnActivate
    {
        get { return m_onActivate; }
    }

    /// <summary>
    /// Tick Actions are invoked once each update but only after the object has
    /// become activated.
    /// </summary>
    public GDActionArray OnTick
    {
        get { return m_onTick; }
    }

    /// <summary>
    /// Actions are to be executed when the object is ready to go away. 
    /// </summary>
    public GDActionArray OnExpire
    {
        get { return m_onExpire; }
    }

    /// <summary>
    /// Actions to execute when the object is disabled from ever being triggered.
    /// Invoked once when an object is disabled.
    /// </summary>
    public GDActionArray OnDisabled
    {
        get { return m_onDisabled; }
    }

    /// <summary>
    /// Actions to execute when destroyed. 
    /// </summary>
    public GDActionArray OnDestroyed
    {
        get { return m_onDestroyed; }
    }

    public float OwnerProtectionDuration
    {
        get { return m_ownerProtectionDuration; }
    }

    public GDActionArray OnCollision
    {
        get { return m_onCollision; }
    }

    public bool CollideWithEnvironment
    {
        get { return m_collideWithEnvironment; }
    }

    public GDActionArray OnEnterTrigger
    {
        get { return m_onEnterTrigger; }
    }

    public GDActionArray OnStayTrigger
    {
        get { return m_onStayTrigger; }
    }

    public GDActionArray OnExitTrigger
    {
        get { return m_onExitTrigger; }
    }

    public GDLocator Locator
    {
        get { return m_locator; }
    }

    public GDHealth Health
    {
        get { return m_health; }
    }

    public bool IsExternallyDestroyable
    {
        get { return m_isExternallyDestroyable; }
    }

    public bool IsTargettable
    {
        get { return m_isTargettable; }
    }

    public bool ForceEnemy
    {
        get { return m_forceEnemy; }
    }

    public bool DestoyWithOwner
    {
        get { return m_destoyWithOwner; }
    }

    public GDWeaponEntry WeaponEntry
    {
        get { return m_weaponEntry; }
    }

    /// <summary>
    /// Computed in OnEnable from the asset name, so it is zero until the asset has been enabled.
    /// </summary>
    public int NameHash { get { return m_nameHash; } }

    public bool CanAttachToMovingPlatforms { get { return m_canAttachToMovingPlatforms; } }
    
    public bool CanBeBumpedByExclusionZones { get { return m_canBeBumpedByExclusionZones; } }

    public bool ResetOnLevelFlowRoundEnd { get { return m_resetOnLevelFlowRoundEnd; } }

    public override void OnEnable()
    {
        base.OnEnable();

        // Hashing once at enable avoids rehashing the name on every lookup.
        m_nameHash = Engine.HashUtils.HashString(name);
    }

    public override void DebugDraw(ref GDContext context)
    {
        // OnSpawn and OnDisabled are not drawn here.
        base.DebugDraw(ref context);
        m_onActivate.DebugDraw(ref context);
        m_onTick.DebugDraw(ref context);
        m_onExpire.DebugDraw(ref context);
        m_onDestroyed.DebugDraw(ref context);
        m_onCollision.DebugDraw(ref context);
        m_onEnterTrigger.DebugDraw(ref context);
        m_onStayTrigger.DebugDraw(ref context);
        m_onExitTrigger.DebugDraw(ref context);
    }

    [SerializeField]
    private GDObjectCategory m_category = GDObjectCategory.AbilityItem;

    [SerializeField]
    GDDeployableReferenceNameArray m_spawningPreventedByDeployables = new GDDeployableReferenceNameArray(0);

    [SerializeField]
    GDPhysicalSurfaceAudio m_surfaceAudio;

    /// <summary>
    /// The kill marker to be displayed when killing someone with this deployable,
    /// or null for no marker.
    /// </summary>
    [SerializeField]
    GDKillMarker m_killMarker;

    /// <summary>
    /// The kill screen graphic to be displayed when killing someone with this deployable,
    /// or null for no graphic.
    /// </summary>
    [SerializeField]
    GDKillScreenGraphic m_killScreenGraphic;

    [SerializeField]
    float m_activationDuration;

    [SerializeField]
    float m_deactivationDuration;

    [SerializeField, ExtendedArrayColour(10214875)]
    GDActionArray m_onSpawn = new GDActionArray(0);

    [SerializeField, ExtendedArrayColour(10214875)]
    GDActionArray m_onActivate = new GDActionArray(0);

    [SerializeField, ExtendedArrayColour(10214875)]
    GDActionArray m_onTick = new GDActionArray(0);

    /// <summary>
    /// Both arrays migrate from the same former field name, so old assets load that data into each
    /// of them.
    /// </summary>
    [SerializeField, ExtendedArrayColour(10214875), FormerlySerializedAs("m_onDeactivate")]
    GDActionArray m_onDestroyed = new GDActionArray(0);

    [SerializeField, ExtendedArrayColour(10214875), FormerlySerializedAs("m_onDeactivate")]
    GDActionArray m_onExpire = new GDActionArray(0);

    [SerializeField, ExtendedArrayColour(10214875)]
    GDActionArray m_onDisabled = new GDActionArray(0);

    /// <summary>
    /// Gives the owner a grace period before the deployable's collision and trigger actions apply
    /// to it.
    /// </summary>
    [SerializeField, Tooltip("Time it takes for the owner to start triggering the collision/trigger actions")]
    float m_ownerProtectionDuration = 1f;

    [SerializeField, ExtendedArrayColour(10214875)]
    GDActionArray m_onCollision = new GDActionArray(0);

    [SerializeField]
    bool m_collideWithEnvironment;

    [SerializeField, ExtendedArrayColour(10214875)]
    GDActionArray m_onEnterTrigger = new GDActionArray(0);

    [SerializeField, ExtendedArrayColour(10214875)]
    GDActionArray m_onStayTrigger = new GDActionArray(0);

    [SerializeField, ExtendedArrayColour(10214875)]
    GDActionArray m_onExitTrigger = new GDActionArray(0);

    [SerializeField]
    GDLocator m_locator;

    [SerializeField]
    GDHealth m_health;

    [SerializeField]
    bool m_isExternallyDestroyable = true;

    [SerializeField]
    bool m_isTargettable;

    [SerializeField]
    bool m_forceEnemy;

    [SerializeField]
    bool m_destoyWithOwner;
    
    [SerializeField]
    bool m_canAttachToMovingPlatforms;

    [SerializeField]
    bool m_canBeBumpedByExclusionZones = true;

    [SerializeField]
    GDWeaponEntry m_weaponEntry = new GDWeaponEntry();
    
    [SerializeField]
    bool m_resetOnLevelFlowRoundEnd;
    
    int m_nameHash;
}
}
