/*
 * Shared enumerations for the game-design object layer: modifications, network scope, status
 * changes, object selectors and relationships, update phases, categories, state kinds, events,
 * shapes, comparators, weapon slots and operators. The [Flags] enums combine with bitwise OR. The
 * three selector enums share one numeric space, so a value can move between them by cast. Enums
 * without explicit values number from 0 in declaration order, so inserting a member renumbers
 * every later one.
 */
using System;
using Engine;

namespace GameDesign
{
    /// <summary>
    /// Ordinals run from TopSpeedMultiplier = 0 up to Flying, so appending after Flying leaves
    /// existing values unchanged.
    /// </summary>
    public enum GDModification
    {
        TopSpeedMultiplier,
        FiringRateMultiplier,
        DamageDoneMultiplier,
        DamageTakenMultiplier,
        Untargettable,
        Transparency,
        DisableAbilities,
        DisablePrimaryAbility,
        DisableSecondaryAbility,
        DisableTertiaryAbility,
        DisableMegaAbility,
        EnableGameModeAbility,
        HideAbilities,
        PlayerControllable,
        HideVehicle,
        DisableVehiclePhysics,
        Invulnerable,
        HidePrimaryAbility,
        ShowAlternativePrimaryAbility,
        EnableAlternativePrimaryAbility,
        DisableVehicleToVehicleCollisions,
        Unfindable,
        FreezeRigidBody,
        MaxGripMultiplier,
        DisableCollisions,
        FreezeProgress,
        SteeringMultiplier,
        ImmuneToSurfaces,
        InvisibleOnMiniMap,
        TerrainCollisionBounceMultiplier,
        BehaveAsVehicleReplacement,
        EliminationImmunity,
        AbilitiesAllowed,
        DisableDriving,
        HideVehicleInUI,
        InvalidCelebrationPosition,
        HideVehicleShadow,
        DisallowAbilityUsage,
        DisableVehicleReverse,
		Flying
    }

    /// <summary>
    /// Each bit pairs a source side with a target side, so masks combine; for example,
    /// LocalAffectsLocal | RemoteAffectsLocal = 1 + 2 = 3 covers both sources acting on the local
    /// side, and None = 0 has no bit set.
    /// </summary>
    [Flags]
    public enum GDRemoteAffectMode
    {
        None = 0,
        LocalAffectsLocal = 1 << 0,
        RemoteAffectsLocal = 1 << 1,
        LocalAffectsRemote = 1 << 2,
        RemoteAffectsRemote = 1 << 3,
    } 

    /// <summary>
    /// Networked is 0, so a default-initialised field selects Networked.
    /// </summary>
    public enum GDNetworkReplication
    {
        Networked,
        LocalOnLocalObjects,
        LocalOnAllObjects,
    }

    /// <summary>
    /// Undefined is 0, so an unset value reads as Undefined rather than as any real change.
    /// </summary>
    public enum GDStatusChangeType
    {
        Undefined,
        OutOfBounds,
        OutOfHealth,
        InstantKill,
        HazardInstantKill,
        GameModeInstantKill,
        Reset,
        SpawnAnSetPosition,
        Teleport,
        Shrink,
        Remove,
        Replaced,
        Resurrect,
        ShrinkFast,
        Spawn,
        Drown,
        InstantRespawn,
    }


    /// <summary>
    /// Values 0 to 12 name single objects and values from 30 upward name sets, which leaves 13 to
    /// 29 free for new single selectors without clashing with Targets = 30.
    /// </summary>
    public enum GDObjectSelectorAny
    {
        // Single Objects

        Self = 0,
        OwnerVehicle,
        Parent,
        CurrentTarget,
        CurrentObject,
        CurrentAggressor,
        LastAggressor,
        Owner,
        CurrentAggressorOwnerVehicle,
        LeadVehicle,
        LastAggressorOwnerVehicle,
        CurrentTargetOwnerVehicle,
        ProxiedAggressor,

        // Multiple Objects

        Targets = 30,
        OwnedObjects,
        LinkedObjects,
        IntersectingObjects,
        CollidingObjects_DEPRECATED,
        AllVehicles
    }

    /// <summary>
    /// Mirrors the single-object part of GDObjectSelectorAny value for value, so a cast either way
    /// keeps the meaning; a single selector added there also has to be added here for the cast to
    /// name it.
    /// </summary>
    public enum GDObjectSelectorSingle
    {
        Self = GDObjectSelectorAny.Self,
        OwnerVehicle = GDObjectSelectorAny.OwnerVehicle,
        Parent = GDObjectSelectorAny.Parent,
        CurrentTarget = GDObjectSelectorAny.CurrentTarget,
        CurrentObject = GDObjectSelectorAny.CurrentObject,
        CurrentAggressor = GDObjectSelectorAny.CurrentAggressor,
        LastAggressor = GDObjectSelectorAny.LastAggressor,
        Owner = GDObjectSelectorAny.Owner,
        CurrentAggressorOwnerVehicle = GDObjectSelectorAny.CurrentAggressorOwnerVehicle,
        LeadVehicle = GDObjectSelectorAny.LeadVehicle,
        LastAggressorOwnerVehicle = GDObjectSelectorAny.LastAggressorOwnerVehicle,
        CurrentTargetOwnerVehicle = GDObjectSelectorAny.CurrentTargetOwnerVehicle,
        ProxiedAggressor = GDObjectSelectorAny.ProxiedAggressor
    }

    /// <summary>
    /// Mirrors the set part of GDObjectSelectorAny, values 30 to 35, in the same way.
    /// </summary>
    public enum GDObjectSelectorMultiple
    {
        Targets = GDObjectSelectorAny.Targets,
        OwnedObjects = GDObjectSelectorAny.OwnedObjects, 
        LinkedObjects = GDObjectSelectorAny.LinkedObjects,
        IntersectingObjects = GDObjectSelectorAny.IntersectingObjects,
        CollidingObjects_DEPRECATED = GDObjectSelectorAny.CollidingObjects_DEPRECATED,
        AllVehicles = GDObjectSelectorAny.AllVehicles
    }

    /// <summary>
    /// None takes bit 1 &lt;&lt; 0 = 1 rather than 0, so a zero mask matches no named member, while
    /// All = ~0 = -1 sets every bit, None included.
    /// </summary>
    [Flags]
    public enum GDObjectRelationship
    {
        None = 1 << 0,
        Self = 1 << 1,
        OwnerVehicle = 1 << 2,
        OwnedObject = 1 << 3,
        Parent = 1 << 4,
        Child = 1 << 5,
        Ally = 1 << 6,
        Enemy = 1 << 7,
        FriendlyFireAble = 1 << 8,
        All = ~0
    }

    public enum GDObjectStatus
    {
        None,
        Active,
        Inactive,
        Destroyed,
        Teleporting,
        Replaced, // for vehicle
        Disabled, // for vehicle
        Spawning,
        Triggered, // for active object
        Loading
    }

    /// <summary>
    /// The first four bits line up with the GDStandardUpdateType indices; for example, FixedUpdate
    /// = 1 &lt;&lt; 2 = 4 where GDStandardUpdateType.FixedUpdate = 2. NoUpdate = 0 clears every
    /// phase.
    /// </summary>
    [Flags]
    public enum GDUpdateType
    {
        NoUpdate			= 0,
		Update				= 1 << 0,
		PreFixedUpdate      = 1 << 1,
		FixedUpdate         = 1 << 2,
		LateUpdate          = 1 << 3,
        TriggerStayUpdate   = 1 << 4,
	    DelayedActionsUpdate= 1 << 5,
        TriggerCleanUpdate  = 1 << 6
    }

    public enum GDStandardUpdateType
    {
        Update		        = 0,
		PreFixedUpdate      = 1,
		FixedUpdate	        = 2,
		LateUpdate          = 3,
		/// <summary>
		/// Count equals 4, one past LateUpdate, which is the number of standard phases.
		/// </summary>
		Count
	}

    /// <summary>
    /// One bit per category, from Vehicle = 1 up to UI = 1 &lt;&lt; 14 = 16384, so one mask can
    /// hold several categories; None = 0 is the empty set.
    /// </summary>
    [Flags]
    public enum GDObjectCategory
    {
        None = 0,
        Vehicle             = 1 << 0,
        ExclusionZone       = 1 << 1,
        TrackFeature        = 1 << 2,
        Hazard              = 1 << 3,
        AbilityItem         = 1 << 4,
        GameModeFeature     = 1 << 5,
        GameModeItem        = 1 << 6,
        PhysicalObject      = 1 << 7,
        FluffObject         = 1 << 8,
        AbstractObject      = 1 << 9,
        HealthPickup        = 1 << 10,
        KillMarker          = 1 << 11,
        VehicleReplacement  = 1 << 12,
        NerfPickup          = 1 << 13,
        UI                  = 1 << 14
    }

    /// <summary>
    /// Bits start at Vehicle = 1 and there is no zero member, so a default value of 0 has no name
    /// and sets no type bit.
    /// </summary>
    [Flags]
    public enum GDObjectType
    {
        Vehicle         = 1 << 0,
        Deployable      = 1 << 1,
        Contraption     = 1 << 2,
        Entrant         = 1 << 3,
        AvatarVehicle   = 1 << 4
    }

    public enum GDTransformType
    {
        Local,
        World
    }

    /// <summary>
    /// Specifies special operations that object functions can perform with a given context.
    /// Only one bit is defined so far; further flags must take the next free bits.
    /// </summary>
    [Flags]
    public enum GDContextFlag
    {
        NoFlag = 0,
        CriticalHit = 0x00000001
    }

    /// <summary>
    /// Separate bits for removable and unremovable buffs and debuffs let one mask select by kind
    /// and by removability; for example, RemovableBuff | RemovableDebuff = 2 + 8 = 10.
    /// </summary>
    [Flags]
    public enum GDStateType
    {
        None = 0,
        Unspecified         = 1 << 0,
        RemovableBuff       = 1 << 1,
        UnremovableBuff     = 1 << 2,
        RemovableDebuff     = 1 << 3,
        UnremovableDebuff   = 1 << 4,
        Functional          = 1 << 5
    }

    [Flags]
    public enum GDStateFlag
    {
        None = 0,
        PrimaryAbilityBuff = 1 << 0,
        PrimaryAbilityDebuff = 1 << 1
    }

    public enum GDRemoveStateMode
    {
        Gameplay,
        Clear,
        StatusChange,
        StateOverride,
        Expired
    }

    public enum GDChangeSpeedMode
    {
        SetSpeedValue,
        LimitSpeedValue,
        MultiplyCurrentSpeed
    }

    public enum GDEventType
    {
        DealDamage,
        Heal,
        TakeDamage,
        ReceiveHealing,
        Kill,
        GameModeObjectMessage,
        GameModeMessage,
        LevelFlowMessage,
        ActiveObjectMessage,
        PlayerFlowMessage,
        Emote,
        ActionFeedback,
        Deserter
	}

    public enum GDShapeType
    {
        Sphere,
        Cone,
        SphereSection,
        Beam,
        SquareBeam
    }

    public enum GDComparator
    {
        EqualTo,
        NotEqualTo,
        GreaterThan,
        LessThan,
        GreaterOrEqualTo,
        LessOrEqualTo
    }   

    public enum GDLaserPowerLevel
    {
        Low,
        Medium,
        High
    }

    public enum GDWeaponType
    {
        Primary,
        Secondary,
        Tertiary,
        Mega,
        GameModeSpecific,
        AlternativePrimary
    }

    /// <summary>
    /// Null is 0, so a default operator is Null and not one of the four arithmetic operations.
    /// </summary>
    public enum GDOperatorType
    {
        Null,
        Add,
        Subtract,
        Multiply,
        Divide
    }
}
