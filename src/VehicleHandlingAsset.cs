/*
 * Holds one vehicle's tuning data as a GVDB asset, made of nested serializable groups whose fields
 * are GVDB wrapper types with declared value ranges. The constructor allocates every group it
 * assigns so those sections exist before data is filled in. Handling, grip and engine each have a
 * separate battle and race instance, so a vehicle can be tuned differently for the two modes.
 * AppendToChecksum feeds the handling and grip floats into an SDBM hash in a fixed order, so peers
 * holding the same values produce the same checksum.
 */
using UnityEngine;
using System;
using Engine;
using Engine.GVDB;

using OnlineServices.Utility;


[GameAsset(9)]
public class VehicleHandlingAsset : GVDBAsset, IChecksumable
{
    #region Constructor
    /// <summary>
    /// Each group object is created here rather than left null, so code that reads a section,
    /// including AppendToChecksum, finds an object to dereference on a freshly built asset.
    /// </summary>
    public VehicleHandlingAsset()
    {
        // Battle and race get distinct instances, so editing one mode's values never changes the
        // other mode's.
        battleHandling = new handlingClass();
        raceHandling = new handlingClass();

        battleGrip = new gripClass();
        raceGrip = new gripClass();

        setup = new setupClass();
		// Front and rear axles share the suspensionClass2 shape but get their own instances, so
		// each axle is tuned independently.
		suspensionFront = new suspensionClass2(); 
        suspensionRear = new suspensionClass2();
        assists = new assistsClass();
		
        collision = new collisionClass();

        flight = new flightClass();

        network = new networkClass();

        self_righting = new self_rightingClass();

        spinControl = new spin_controlClass();

        twin_stick_steering = new twin_stick_steeringClass();

        battleEngine = new engineClass();
        raceEngine = new engineClass();

        // aiConfigurationClass sets its own defaults in its constructor, so this asset starts with
        // usable AI values rather than zeros.
        aiConfig = new aiConfigurationClass();
    }
    #endregion

    #region HandlingClasses
    /// <summary>
    /// One steering, braking and gravity set per game mode; the two drive checkboxes are stored
    /// here but are not among the values AppendToChecksum hashes.
    /// </summary>
    [Serializable]
    public class handlingClass
    {
        public GVDBType_Checkbox FrontWheelDrive;
        public GVDBType_Checkbox RearWheelDrive;

        [GVDBRange(0, 100)]
        public GVDBType_Float Braking;

        [GVDBRange(0, 100)]
        public GVDBType_Float FrontSteering;

        [GVDBRange(0, 100)]
        public GVDBType_Float FrontSteeringSpeed;

        /// <summary>
        /// RearSteering is bounded at 90 while the other steering values here go to 100.
        /// </summary>
        [GVDBRange(0, 90)]
        public GVDBType_Float RearSteering;

        [GVDBRange(0, 100)]
        public GVDBType_Float RearSteeringSpeed;

        [GVDBRange(0, 100)]
        public GVDBType_Float ExtraGravity;

        [GVDBRange(0, 100)]
        public GVDBType_Float ReturnSteeringSpeed;
		
		[GVDBRange(0, 50)]
		public GVDBType_Float TopSpeedReverse; 
    }
    #endregion

    #region GripStuff
    /// <summary>
    /// Front and rear grip are kept as separate fields so each axle can slip differently; the slip
    /// angles allow up to 180.
    /// </summary>
    [Serializable]
    public class gripClass
    {
        [GVDBRange(0,2)]
        public GVDBType_Float FrontGrip;

        [GVDBRange(0, 10)]
        public GVDBType_Float FrontMaxGrip;

        [GVDBRange(0, 180)]
        public GVDBType_Float FrontMaxSlipAngle;

        [GVDBRange(0, 2)]
        public GVDBType_Float RearGrip;

        [GVDBRange(0, 10)]
        public GVDBType_Float RearMaxGrip;

        [GVDBRange(0, 180)]
        public GVDBType_Float RearMaxSlipAngle;
    }
    #endregion

    #region Setup
    /// <summary>
    /// The centre-of-mass offset is a vector and carries no range attribute.
    /// </summary>
    [Serializable]
    public class setupClass
    {
        public GVDBType_Vector CentreOfMassOffset;
    }
    #endregion

    #region SuspensionStuff
    /// <summary>
    /// Describes one axle's strut and spring; an instance is assigned to each of suspensionFront
    /// and suspensionRear.
    /// </summary>
    [Serializable]
    public class suspensionClass2
    {
        public GVDBType_Vector AttachmentPoint;

        [GVDBRange(0, 100)]
        public GVDBType_Float StrutHeight;

        [GVDBRange(0, 20)]
        public GVDBType_Float RayCastLength;

        [GVDBRange(0, 20)]
        public GVDBType_Float SpringRestLength;

        [GVDBRange(0, 10)]
        public GVDBType_Float SpringMaxExtension;

        [GVDBRange(0, 100)]
        public GVDBType_Float SpringStrength;

        [GVDBRange(0, 50)]
        public GVDBType_Float CompressionDamping;

        [GVDBRange(0, 50)]
        public GVDBType_Float ReboundDamping;
    }
    #endregion

    #region Assists
    /// <summary>
    /// Most values in this group are bounded to 0..1, while EmergencyStrength allows up to 10.
    /// </summary>
    [Serializable]
    public class assistsClass
    {
        [GVDBRange(0, 1)]
        public GVDBType_Float EmergencyDurationAfterTerrainCollision;

        [GVDBRange(0, 10)]
        public GVDBType_Float EmergencyStrength;

        [GVDBRange(0, 1)]
        public GVDBType_Float StrengthAtMaxSpeed;

        [GVDBRange(0, 1)]
        public GVDBType_Float StrengthAtMinSpeed;

        [GVDBRange(0, 1)]
        public GVDBType_Float TorqueStrength;
    }
    #endregion

    #region CollisionStuff
    /// <summary>
    /// The push values come in minimum and maximum pairs that share the 0..1000 range, and nothing
    /// in this class orders a Min against its Max.
    /// </summary>
    [Serializable]
    public class collisionClass
    {
        [GVDBRange(0, 100)]
        public GVDBType_Float AntiSnagMaximumSlideSpeed;

        [GVDBRange(0, 100)]
        public GVDBType_Float AntiSnagMinimumSlideSpeed;

        [GVDBRange(0, 1000)]
        public GVDBType_Float VehicleToVehicleMinPush;

        [GVDBRange(0, 1000)]
        public GVDBType_Float VehicleToVehicleMinPushSpeed;

        [GVDBRange(0, 1000)]
        public GVDBType_Float VehicleToVehicleMaxPush;

        [GVDBRange(0, 1000)]
        public GVDBType_Float VehicleToVehicleMaxPushSpeed;
    }
    #endregion

    #region FlightStuff
    [Serializable]
    public class flightClass
    {
        [GVDBRange(0, 100)]
        public GVDBType_Float InAirRotation;

        [GVDBRange(0, 100)]
        public GVDBType_Float SidewaysPush;
    }
    #endregion

    #region NetworkStuff
    [Serializable]
    public class networkClass
    {
        [GVDBRange(0, 10)]
        public GVDBType_Float AngularVelocityCorrectionStrength;

        [GVDBRange(0, 5)]
        public GVDBType_Float LocalVehicleCollisionSimulationMinImpulse;

        /// <summary>
        /// This is the only range here with a lower bound above zero, 0.001, so a simulation time
        /// of exactly zero falls outside it.
        /// </summary>
        [GVDBRange(0.001f, 5)]
        public GVDBType_Float LocalVehicleCollisionSimulationTime;

        [GVDBRange(0, 360)]
        public GVDBType_Float MaxOrientationError;

        [GVDBRange(0, 1000)]
        public GVDBType_Float MaxPositionError;

        [GVDBRange(0, 10)]
        public GVDBType_Float OrientationCorrectionStrength;

        [GVDBRange(0, 100)]
        public GVDBType_Float PositionCorrectionStrength;

        [GVDBRange(0, 1000)]
        public GVDBType_Float PredictionSmoothing;

        [GVDBRange(0, 100)]
        public GVDBType_Float VelocityCorrectionStrength;

        [GVDBRange(0, 5000)]
        public GVDBType_Float PositionSpringStrength;

        [GVDBRange(0, 5000)]
        public GVDBType_Float PositionSpringDamping;

        [GVDBRange(0, 5000)]
        public GVDBType_Float VelocitySpringStrength;

        [GVDBRange(0, 5000)]
        public GVDBType_Float VelocitySpringDamping;
    }
    #endregion

    #region SelfRightingStuff
    /// <summary>
    /// The alignment and damping entries are vectors with no range attribute, while the clamp and
    /// dead-zone angles are bounded to 0..90 degrees.
    /// </summary>
    [Serializable]
    public class self_rightingClass
    {
        public GVDBType_Vector AngularDampingAwayFromGround;

        public GVDBType_Vector AngularDampingTowardsGround;

        public GVDBType_Vector CrashedGroundAlignmentStrength;

        public GVDBType_Vector DrivingGroundAlignmentStrength;

        public GVDBType_Vector InAirAlignmentSpeed;

        public GVDBType_Vector InAirAlignmentStrength;

        [GVDBRange(0, 90)]
        public GVDBType_Float PitchClampMaxAngle;

        [GVDBRange(0, 90)]
        public GVDBType_Float RollClampMaxAngle;

        [GVDBRange(0, 90)]
        public GVDBType_Float RollControlDeadZone;

        /// <summary>
        /// Roll response is given as a graph value rather than a single number.
        /// </summary>
        public GVDBType_Graph RollControlGraph;

        [GVDBRange(0, 90)]
        public GVDBType_Float RollControlMaxRoll;
    }
    #endregion

    #region SpinControl
    [Serializable]
    public class spin_controlClass
    {
        [GVDBRange(0, 10)]
        public GVDBType_Float MaxSpinSpeed;

        [GVDBRange(0, 10)]
        public GVDBType_Float SpinControlStrength;

        [GVDBRange(0, 10)]
        public GVDBType_Float ReverseMaxSpinSpeed;

        [GVDBRange(0, 10)]
        public GVDBType_Float ReverseSpinControlStrength;

        [GVDBRange(0, 10)]
        public GVDBType_Float VelocityAlignmentStrenth;
		
		[GVDBRange(0, 1)]
		public GVDBType_Float HandbrakeGripModifier;
    }
    #endregion
	
	#region LowSpeedSpinControl
    /// <summary>
    /// Declares a second, separate spin-control group with its own threshold and forward speed,
    /// held in lowSpeedSpinControl.
    /// </summary>
    [Serializable]
    public class low_speed_spin_controlClass
    {
        [GVDBRange(0, 10)]
        public GVDBType_Float SpinRate;

        [GVDBRange(0, 10)]
        public GVDBType_Float SpinStrength;

        [GVDBRange(0, 100)]
        public GVDBType_Float LowSpeedThreshold;

        [GVDBRange(0, 50)]
        public GVDBType_Float ForwardSpeed;
    }
    #endregion

    #region TwinStickSteering
    /// <summary>
    /// assistStrength and assistDamping span far wider ranges than steeringSensitivity, which stays
    /// within 0..1.
    /// </summary>
    [Serializable]
    public class twin_stick_steeringClass
    {
        [GVDBRange(0, 10000)]
        public GVDBType_Float assistStrength;

        /// <summary>
        /// Unlike every other range in this asset, assistDamping's range admits negative values,
        /// down to -10000.
        /// </summary>
        [GVDBRange(-10000, 10000)]
        public GVDBType_Float assistDamping;

        [GVDBRange(0, 1)]
        public GVDBType_Float steeringSensitivity;
    }
    #endregion

    #region engine
    /// <summary>
    /// One drivetrain and brake set per mode, used by battleEngine and raceEngine.
    /// </summary>
    [Serializable]
    public class engineClass {
        [GVDBRange(0, 50000)]
        public GVDBType_Float maxRPM;

        [GVDBRange(0, 50000)]
        public GVDBType_Float maxPower;

        [GVDBRange(0, 50000)]
        public GVDBType_Float idleRPM;

        [GVDBRange(0, 50000)]
        public GVDBType_Float gearing;

        [GVDBRange(0, 50000)]
        public GVDBType_Float wheelRadius;

        /// <summary>
        /// efficiency, internalFriction and the brake values are bounded to 0..1, while the other
        /// engine values share a 0..50000 range.
        /// </summary>
        [GVDBRange(0, 1)]
        public GVDBType_Float efficiency;

        [GVDBRange(0, 50000)]
        public GVDBType_Float wheelInertia;

        [GVDBRange(0, 50000)]
        public GVDBType_Float tractionConstant;

        [GVDBRange(0, 50000)]
        public GVDBType_Float tractionLimit;

        [GVDBRange(0, 1)]
        public GVDBType_Float internalFriction;

        [GVDBRange(0, 1)]
        public GVDBType_Float brakingStrength;

        [GVDBRange(0, 1)]
        public GVDBType_Float brakeRearFrontBalance;

        [GVDBRange(0, 1)]
        public GVDBType_Float handbrakeBrakeStrength;
    }
    #endregion

    #region ai
    /// <summary>
    /// AI driving parameters are given defaults twice: some by field initializers and all of them
    /// again in the constructor.
    /// </summary>
    [Serializable]
    public class aiConfigurationClass {

        [GVDBRange(0, 200)]
        public GVDBType_Float maxLookahead = 30;

        [GVDBRange(0, 200)]
        public GVDBType_Float minLookahead = 20;

        [GVDBRange(0, 100)]
        public GVDBType_Float lookaheadMaxSpeed = 50;

        [GVDBRange(0, 100)]
        public GVDBType_Float steeringLinearity;

        [GVDBRange(0, 1)]
        public GVDBType_Float maxBrake = 1;

        [GVDBRange(0, 1)]
        public GVDBType_Float minThrottle;

        [GVDBRange(0, 1)]
        public GVDBType_Float maxThrottle;

        [GVDBRange(0, 100)]
        public GVDBType_Float throttleBackOffSpeed;

        /// <summary>
        /// Field initializers run before this body, so where both set a field the value here wins;
        /// for example maxBrake is initialized to 1 and ends at 0.
        /// </summary>
        public aiConfigurationClass()
        {
            steeringLinearity = 10;
            minThrottle = 0;
            maxThrottle = 1;
            throttleBackOffSpeed = 5;
            maxLookahead = 30;
            minLookahead = 20;
            lookaheadMaxSpeed = 50;
            maxBrake = 0;
        }
    }
    #endregion
    
    //this needs to be public so the setup UI can get to it.
	public handlingClass battleHandling;
    /// <summary>
    /// battleHandling and raceHandling are read by AppendToChecksum, so these fields must be
    /// non-null before it is called.
    /// </summary>
    public handlingClass raceHandling;

    public gripClass battleGrip;
    public gripClass raceGrip;

    public setupClass setup;

    public suspensionClass2 suspensionFront; 
    public suspensionClass2 suspensionRear;

    public assistsClass assists;

    public collisionClass collision;

    public flightClass flight;

    public networkClass network;

    public self_rightingClass self_righting;

    public spin_controlClass spinControl;
    /// <summary>
    /// Unlike the other group fields, this one is not assigned in the asset's constructor.
    /// </summary>
    public low_speed_spin_controlClass lowSpeedSpinControl;

    public twin_stick_steeringClass twin_stick_steering;

    /// <summary>
    /// Engine values are kept per mode, but neither engine instance contributes to the checksum.
    /// </summary>
    public engineClass battleEngine;
    public engineClass raceEngine;

    public aiConfigurationClass aiConfig;

    // add all floats to here, ensures that everyone sees the same vehicles.
    public void AppendToChecksum(OnlineServices.Utility.SDBMHash hash)
    {
        // Each cast reads the wrapper's float value, and the appends run in a fixed sequence; SDBM
        // mixes each input with the running value, so swapping two lines changes the result even
        // when every value is unchanged.
        hash.Append((float)battleHandling.Braking);
        hash.Append((float)battleHandling.FrontSteeringSpeed);
        hash.Append((float)battleHandling.FrontSteering);
        hash.Append((float)battleHandling.RearSteeringSpeed);
        hash.Append((float)battleHandling.RearSteering);
		// TopSpeedReverse is appended between RearSteering and ReturnSteeringSpeed, not in
		// declaration order, and that same position is kept in the race block.
		hash.Append((float)battleHandling.TopSpeedReverse);
        hash.Append((float)battleHandling.ReturnSteeringSpeed);
        hash.Append((float)battleHandling.ExtraGravity);
        // The race handling values repeat the battle sequence field for field, so identical battle
        // and race tunings still hash differently from a single set appended once.
        hash.Append((float)raceHandling.Braking);
        hash.Append((float)raceHandling.FrontSteeringSpeed);
        hash.Append((float)raceHandling.FrontSteering);
        hash.Append((float)raceHandling.RearSteeringSpeed);
        hash.Append((float)raceHandling.RearSteering);
		hash.Append((float)raceHandling.TopSpeedReverse);
        hash.Append((float)raceHandling.ReturnSteeringSpeed);
        hash.Append((float)raceHandling.ExtraGravity);
        // Grip closes the sequence, battle then race, front fields before rear.
        hash.Append((float)battleGrip.FrontGrip);
        hash.Append((float)battleGrip.FrontMaxGrip);
        hash.Append((float)battleGrip.FrontMaxSlipAngle);
        hash.Append((float)battleGrip.RearGrip);
        hash.Append((float)battleGrip.RearMaxGrip);
        hash.Append((float)battleGrip.RearMaxSlipAngle);
        hash.Append((float)raceGrip.FrontGrip);
        hash.Append((float)raceGrip.FrontMaxGrip);
        hash.Append((float)raceGrip.FrontMaxSlipAngle);
        hash.Append((float)raceGrip.RearGrip);
        hash.Append((float)raceGrip.RearMaxGrip);
        hash.Append((float)raceGrip.RearMaxSlipAngle);
    }

   
}
