/*
 * Holds the tuning values a vehicle simulation reads (drive layout, steering, grip, in-air
 * control, self-righting, engine and brakes, spin control, low-speed spin, anti-snag) and fills
 * them from a handling asset. UpdateConfigFromHandlingAsset copies each asset value into its
 * field, taking the race or battle variant of handling, grip and engine from the current level's
 * game archetype. Flight, self-righting, spin, low-speed and collision values have a single
 * variant. ApplyModifications then scales a few of those fields in place, so it must run after the
 * copy, or the copy overwrites its results. m_rubberBandingFactor is read during the copy, so set
 * it beforehand.
 */
using UnityEngine;
using GameDesign;
using Gameplay;

[System.Serializable]
public class VehiclePhysicsConfigurationData
{
    // general
    public float m_rubberBandingFactor = 1f;
    public bool m_FrontWheelDrive;
    public bool m_RearWheelDrive;
    public float m_TopSpeedReverse;
    public float m_Braking;
    public float m_BrakingTilt;
    public float m_ExtraGravity;
    public float m_RearSteering;
    public float m_RearSteeringSpeed;
    public float m_FrontSteering;
    public float m_FrontSteeringSpeed;
    public float m_ReturnSteeringSpeed;

    // Side Grip
    public float m_FrontSideGrip, m_FrontMaxGrip, m_FrontMaxSlipAngle;
    public float m_RearSideGrip, m_RearMaxGrip, m_RearMaxSlipAngle;

    public float m_InAirRotation;
    public float m_SidewaysPush;
    /// <summary>
    /// This and m_SelfRightStrength are never written by the asset copy, so they keep whatever
    /// value they already had, which is 0 for a new instance.
    /// </summary>
    public float m_SelfRightSpeed;
    public float m_SelfRightStrength;
    public Vector3 m_AngularDampingTowardsGround;
    public Vector3 m_AngularDampingAwayFromGround;
    public float m_PitchClampMaxAngle;
    public float m_RollClampMaxAngle;
    public Vector3 m_InAirAlignmentStrength;
    public Vector3 m_InAirAlignmentSpeed;
    public Vector3 m_DrivingGroundAlignmentStrength;
    public Vector3 m_CrashedGroundAlignmentStrength;

    /// <summary>
    /// Forced back to 1 on every asset copy, as m_forceInputThrottle is forced to false, so an
    /// override set before the copy is lost.
    /// </summary>
    public float m_inputThrottleMultiplier;
    public bool m_forceInputThrottle;

    // spin control
    public float MaxSpinSpeed;
    public float SpinControlStrength;
    public float ReverseMaxSpinSpeed;
    public float ReverseSpinControlStrength;
    public float VelocityAlignmentStrenth;
    public float HandbrakeGripModifier;

    // low speed spin
    public float LowSpeedSpinRate;
    public float LowSpeedSpinStrength;
    public float LowSpeedThreshold;
    public float LowSpeedForwardSpeed;

    /// <summary>
    /// Scaled twice: by m_rubberBandingFactor during the copy and by TopSpeedMultiplier in
    /// ApplyModifications. For example, 6000 × 1 × 1.1 gives 6600.
    /// </summary>
    public float m_maxRPM;
    public float m_maxPower;
    public float m_idleRPM;
    public float m_gearing;
    public float m_wheelRadius;
    public float m_efficiency;
    public float m_wheelInertia;
    public float m_tractionConstant;
    public float m_tractionLimit;
    public float m_internalFriction;
    public float m_brakingStrength;
    public float m_brakingRearFrontBalance;
    public float m_handbrakeBrakeStrength;

    /// <summary>
    /// Only the minimum of this pair is touched by ApplyModifications, through
    /// TerrainCollisionBounceMultiplier.
    /// </summary>
    public float m_antiSnagMaximumSlideSpeed;
    public float m_antiSnagMinimumSlideSpeed;

    /// <summary>
    /// Unwraps a GVDB float to its plain value. Every grip, flight, self-righting, engine, spin,
    /// low-speed and collision float goes through it, while the handling group reads m_value
    /// directly.
    /// </summary>
    private static float GetFloat(Engine.GVDB.GVDBType_Float gvdbFloat)
    {
        return gvdbFloat.Value;
    }

    /// <summary>
    /// Vector counterpart of GetFloat, used for the per-axis damping and alignment values of the
    /// self-righting group.
    /// </summary>
    private static Vector3 GetVector3(Engine.GVDB.GVDBType_Vector gvdbVector)
    {
        return gvdbVector.Value;
    }

    /// <summary>
    /// Overwrites every field except m_rubberBandingFactor, m_SelfRightSpeed and
    /// m_SelfRightStrength, so running it again discards any earlier ApplyModifications scaling.
    /// The config is mutated in place and nothing is returned.
    /// </summary>
    public static void UpdateConfigFromHandlingAsset(VehiclePhysicsConfigurationData vehicleConfig, VehicleHandlingAsset asset)
    {
        // Read once from the level loading context. Any archetype other than Racing selects the
        // battle variants.
        EGameArchetype archetype = LevelLoadingContext.Instance().GameArchetype;

        //
        // General Driving
        //

        VehicleHandlingAsset.handlingClass handlingParameters = asset.battleHandling;
        // The same Racing test is repeated for grip and engine, so handling, grip and engine
        // always come from the same variant.
        if (archetype == EGameArchetype.Racing)
        {
            handlingParameters = asset.raceHandling;
        }
        vehicleConfig.m_FrontWheelDrive = handlingParameters.FrontWheelDrive.m_value;
        vehicleConfig.m_RearWheelDrive = handlingParameters.RearWheelDrive.m_value;
        vehicleConfig.m_TopSpeedReverse = handlingParameters.TopSpeedReverse.m_value;
        vehicleConfig.m_Braking = handlingParameters.Braking.m_value;
        // Fixed at zero whatever the asset holds.
        vehicleConfig.m_BrakingTilt = 0.0f;
        vehicleConfig.m_ExtraGravity = handlingParameters.ExtraGravity.m_value;
        vehicleConfig.m_RearSteering = handlingParameters.RearSteering.m_value;
        vehicleConfig.m_RearSteeringSpeed = handlingParameters.RearSteeringSpeed.m_value;
        vehicleConfig.m_FrontSteering = handlingParameters.FrontSteering.m_value;
        vehicleConfig.m_FrontSteeringSpeed = handlingParameters.FrontSteeringSpeed.m_value;
        vehicleConfig.m_ReturnSteeringSpeed = handlingParameters.ReturnSteeringSpeed.m_value;

        // Input throttle controls
        vehicleConfig.m_inputThrottleMultiplier = 1.0f;
        vehicleConfig.m_forceInputThrottle = false;

        VehicleHandlingAsset.gripClass gripParameters = asset.battleGrip;
        if (archetype == EGameArchetype.Racing)
        {
            gripParameters = asset.raceGrip;
        }
        vehicleConfig.m_FrontSideGrip = VehiclePhysicsConfigurationData.GetFloat(gripParameters.FrontGrip);
        vehicleConfig.m_FrontMaxGrip = VehiclePhysicsConfigurationData.GetFloat(gripParameters.FrontMaxGrip);
        vehicleConfig.m_FrontMaxSlipAngle = VehiclePhysicsConfigurationData.GetFloat(gripParameters.FrontMaxSlipAngle);
        vehicleConfig.m_RearSideGrip = VehiclePhysicsConfigurationData.GetFloat(gripParameters.RearGrip);
        vehicleConfig.m_RearMaxGrip = VehiclePhysicsConfigurationData.GetFloat(gripParameters.RearMaxGrip);
        vehicleConfig.m_RearMaxSlipAngle = VehiclePhysicsConfigurationData.GetFloat(gripParameters.RearMaxSlipAngle);

        //
        // Flight Trajectory
        //

        VehicleHandlingAsset.flightClass flightParameters = asset.flight;
        vehicleConfig.m_InAirRotation = VehiclePhysicsConfigurationData.GetFloat(flightParameters.InAirRotation);
        vehicleConfig.m_SidewaysPush = VehiclePhysicsConfigurationData.GetFloat(flightParameters.SidewaysPush);

        //
        // Self-Righting
        //

        VehicleHandlingAsset.self_rightingClass selfrightingParameters = asset.self_righting;
        vehicleConfig.m_AngularDampingTowardsGround = VehiclePhysicsConfigurationData.GetVector3(selfrightingParameters.AngularDampingTowardsGround);
        // Away-from-ground damping is filled from its own asset value.
        vehicleConfig.m_AngularDampingAwayFromGround = VehiclePhysicsConfigurationData.GetVector3(selfrightingParameters.AngularDampingAwayFromGround);
        vehicleConfig.m_PitchClampMaxAngle = VehiclePhysicsConfigurationData.GetFloat(selfrightingParameters.PitchClampMaxAngle);
        vehicleConfig.m_RollClampMaxAngle = VehiclePhysicsConfigurationData.GetFloat(selfrightingParameters.RollClampMaxAngle);
        vehicleConfig.m_InAirAlignmentStrength = VehiclePhysicsConfigurationData.GetVector3(selfrightingParameters.InAirAlignmentStrength);
        vehicleConfig.m_InAirAlignmentSpeed = VehiclePhysicsConfigurationData.GetVector3(selfrightingParameters.InAirAlignmentSpeed);
        vehicleConfig.m_DrivingGroundAlignmentStrength = VehiclePhysicsConfigurationData.GetVector3(selfrightingParameters.DrivingGroundAlignmentStrength);
        vehicleConfig.m_CrashedGroundAlignmentStrength = VehiclePhysicsConfigurationData.GetVector3(selfrightingParameters.CrashedGroundAlignmentStrength);

        //
        // Engine
        //

        VehicleHandlingAsset.engineClass engineData = asset.battleEngine;
        if (archetype == EGameArchetype.Racing)
        {
            engineData = asset.raceEngine;
        }
        // Rubber banding applies to the RPM cap but not to max power. With a factor of 1.2 and a
        // maxRPM of 5000, the stored cap is 6000.
        vehicleConfig.m_maxRPM = VehiclePhysicsConfigurationData.GetFloat(engineData.maxRPM) * vehicleConfig.m_rubberBandingFactor;
        vehicleConfig.m_maxPower = VehiclePhysicsConfigurationData.GetFloat(engineData.maxPower);
        vehicleConfig.m_idleRPM = VehiclePhysicsConfigurationData.GetFloat(engineData.idleRPM);
        vehicleConfig.m_gearing = VehiclePhysicsConfigurationData.GetFloat(engineData.gearing);
        vehicleConfig.m_wheelRadius = VehiclePhysicsConfigurationData.GetFloat(engineData.wheelRadius);
        vehicleConfig.m_efficiency = VehiclePhysicsConfigurationData.GetFloat(engineData.efficiency);
        vehicleConfig.m_wheelInertia = VehiclePhysicsConfigurationData.GetFloat(engineData.wheelInertia);
        vehicleConfig.m_tractionConstant = VehiclePhysicsConfigurationData.GetFloat(engineData.tractionConstant);
        vehicleConfig.m_tractionLimit = VehiclePhysicsConfigurationData.GetFloat(engineData.tractionLimit);
        vehicleConfig.m_internalFriction = VehiclePhysicsConfigurationData.GetFloat(engineData.internalFriction);
        // Braking and handbrake strength share the rubber-banding factor, while the rear/front
        // brake balance stays unscaled so the bias is unchanged.
        vehicleConfig.m_brakingStrength = VehiclePhysicsConfigurationData.GetFloat(engineData.brakingStrength) * vehicleConfig.m_rubberBandingFactor;
        vehicleConfig.m_brakingRearFrontBalance = VehiclePhysicsConfigurationData.GetFloat(engineData.brakeRearFrontBalance);
        vehicleConfig.m_handbrakeBrakeStrength = VehiclePhysicsConfigurationData.GetFloat(engineData.handbrakeBrakeStrength) * vehicleConfig.m_rubberBandingFactor;

        //
        // Spin Control
        //

        VehicleHandlingAsset.spin_controlClass spinParameters = asset.spinControl;
        vehicleConfig.MaxSpinSpeed = VehiclePhysicsConfigurationData.GetFloat(spinParameters.MaxSpinSpeed);
        vehicleConfig.SpinControlStrength = VehiclePhysicsConfigurationData.GetFloat(spinParameters.SpinControlStrength);
        vehicleConfig.ReverseMaxSpinSpeed = VehiclePhysicsConfigurationData.GetFloat(spinParameters.ReverseMaxSpinSpeed);
        vehicleConfig.ReverseSpinControlStrength = VehiclePhysicsConfigurationData.GetFloat(spinParameters.ReverseSpinControlStrength);
        vehicleConfig.VelocityAlignmentStrenth = VehiclePhysicsConfigurationData.GetFloat(spinParameters.VelocityAlignmentStrenth);
        vehicleConfig.HandbrakeGripModifier = VehiclePhysicsConfigurationData.GetFloat(spinParameters.HandbrakeGripModifier);

        //
        // Low Speed Controls
        //

        VehicleHandlingAsset.low_speed_spin_controlClass lowSpeedControlParameters = asset.lowSpeedSpinControl;
        vehicleConfig.LowSpeedThreshold = VehiclePhysicsConfigurationData.GetFloat(lowSpeedControlParameters.LowSpeedThreshold);
        // The asset names these SpinStrength, SpinRate and ForwardSpeed. They land in the
        // LowSpeed-prefixed fields.
        vehicleConfig.LowSpeedSpinStrength = VehiclePhysicsConfigurationData.GetFloat(lowSpeedControlParameters.SpinStrength);
        vehicleConfig.LowSpeedSpinRate = VehiclePhysicsConfigurationData.GetFloat(lowSpeedControlParameters.SpinRate);
        vehicleConfig.LowSpeedForwardSpeed = VehiclePhysicsConfigurationData.GetFloat(lowSpeedControlParameters.ForwardSpeed);

        //
        // Collision Controls
        //

        VehicleHandlingAsset.collisionClass collisionControlParameters = asset.collision;
        vehicleConfig.m_antiSnagMaximumSlideSpeed = VehiclePhysicsConfigurationData.GetFloat(collisionControlParameters.AntiSnagMaximumSlideSpeed);
        vehicleConfig.m_antiSnagMinimumSlideSpeed = VehiclePhysicsConfigurationData.GetFloat(collisionControlParameters.AntiSnagMinimumSlideSpeed);
    }

    /// <summary>
    /// Each multiplier is applied only when the component reports it enabled, and it multiplies the
    /// current field value. Calling this twice compounds the effect: a 1.1 top-speed multiplier on
    /// 6000 RPM gives 6600, then 7260.
    /// </summary>
    public static void ApplyModifications(VehiclePhysicsConfigurationData vehicleConfig, GDModificationComponent modifications)
    {
        // Overwritten by each out argument. It is only used inside an enabled branch.
        float modificationValue = 0.0f;

        // Modify Top Speed
        if (modifications.IsEnabled(GDModification.TopSpeedMultiplier, out modificationValue))
        {
            vehicleConfig.m_maxRPM *= modificationValue;
        }

        // Modify Max Grip
        if (modifications.IsEnabled(GDModification.MaxGripMultiplier, out modificationValue))
        {
            // Both axles get the same factor. Side grip and max slip angles are left alone.
            vehicleConfig.m_FrontMaxGrip *= modificationValue;
            vehicleConfig.m_RearMaxGrip *= modificationValue;
        }

        // Modify Steering
        if (modifications.IsEnabled(GDModification.SteeringMultiplier, out modificationValue))
        {
            // Only the steering amounts are scaled. Steering and return speeds keep their asset
            // values.
            vehicleConfig.m_FrontSteering *= modificationValue;
            vehicleConfig.m_RearSteering *= modificationValue;
        }

        // Modify Terrain Collision
        if (modifications.IsEnabled(GDModification.TerrainCollisionBounceMultiplier, out modificationValue))
        {
            // Only the minimum anti-snag slide speed is scaled. The maximum keeps its asset value.
            vehicleConfig.m_antiSnagMinimumSlideSpeed *= modificationValue;
        }
    }
}
