using System;
using UnityEngine;

public class VehicleSimulator
{
    private SubStepAccumulators    m_subStepAccumulators;
    private VehiclePhysicsWheel[]  m_simulatedWheels;
    private GroundInfo             m_simulatedGroundInfo;
    private BodyState              m_simulatedBodyState;
    private VehicleSimulationState m_simulationState;
    private VehicleSimulationContext m_context;
    public VehiclePhysicsEngine     m_engine;

    public VehicleSimulator(VehicleSimulationContext simulationContext)
    {
        m_context = simulationContext;
        m_subStepAccumulators = new SubStepAccumulators();
        m_subStepAccumulators.resetAll();
        m_simulatedWheels = new VehiclePhysicsWheel[4];

        m_simulationState = new VehicleSimulationState(this);

        m_engine = new VehiclePhysicsEngine(getVehicleConfig());
    }

    public VehicleSimulationContext Context
    {
        get { return m_context; }
        private set { m_context = value; }
    }
   
    public VehiclePhysicsWheel getSimulatedeWheel(int whichWheel)
    {
        return m_simulatedWheels[whichWheel];
    }

    #region Private

    private VehicleSimulationContext getSimulationContext() 
    {
        return m_context;
    }

    public VehiclePhysicsConfigurationData getVehicleConfig()
    {
        return m_context.m_vehicleConfig;
    }

    public VehicleHandlingAsset getVehicleHandlingAsset()
    {
        return m_context.m_handlingAsset;
    }

    private bool getAllowFlipping()
    {
        return m_context.m_allowFlipping;
    }

    public VehicleControlInput getControlInput()
    {
        return m_context.m_controlInput;
    }

    private VehiclePhysicsConfigurationData getVehicleBluePrintConfigurationData()
    {
        return m_context.m_vehicleBluePrintConfig;
    }

    private bool getUseManualRecovery()
    {
        return m_context.m_useManualRecovery;
    }

    private VehicleHandlingAsset.assistsClass getAssistProperties()
    {
        return m_context.m_handlingAsset.assists;
    }

    private bool isManuallyRecovering()
    {
        return m_context.m_isManuallyRecovering;
    }

    public VehicleEnum.VehicleDrivingState getDrivingState()
    {
        return m_simulationState.m_vehicleDrivingState;
    }

    public bool WasResetLastUpdate()
    {
        return m_simulationState.m_bodyState.m_wasResetLastUpdate;
    }

    public void ClearWasResetFlag()
    {
        m_simulationState.m_bodyState.m_wasResetLastUpdate = false;
    }

    public float getRPM()
    {
        return m_engine.RPM;
    }

    public float getRPMTween()
    {
        return m_engine.RPMTween;
    }

    public float getTorqueRatio()
    {
        return m_engine.TorqueRatio;
    }

    public VehicleSimulationState getSimulationState()
    {
        return m_simulationState;
    }

    public int getNumDrivingWheels()
    {
        return m_simulationState.m_numDrivingWheels;
    }

    private bool getIsOnGround()
    {
        return m_simulationState.m_isOnGround;
    }

    public BodyState getBodyState()
    {
        return m_simulatedBodyState;
    }
    #endregion

    #region Public
    /// <summary>
    /// determine the amount of linear impulse required to cancel velocity along the vehicle's local Z axis
    /// </summary>
    /// <param name="currentSpeed">vehicle is brought to a stop at this speed, usually local Z velocity</param>
    /// <param name="timeStep">should acutally always be physics update time sstep. otherwise will be inaccurate</param>
    /// <param name="positionCorrectionStrength">aggression of the positional correction</param>
    /// <param name="velocityCorrectionStrength">aggression of the velocity correction</param>
    /// <returns>the amount of impulse required in the direction opposing movement to stop the vehicle in the next timestep</returns>

    public static float GetBrakingForce(float currentSpeed, float timeStep,
        float positionCorrectionStrength = 0.3f, float velocityCorrectionStrength = 0.3f)
    {
        // Results are scaled by a fixed 60 Hz step rather than by timeStep, so they are only
        // consistent when timeStep is also 1/60.
        float TIMESTEP = 1.0f/60.0f;

        float retVal = 0.0f;

        float positionCorrection = -currentSpeed * timeStep;
        // The positional term only takes full effect when the step's travel reaches 0.1. Example:
        // speed -3 at 1/60 gives 0.05 travel, so a 0.5 blend. Positive speed gives negative
        // travel, which clamps to zero, so only the velocity term remains.
        float clampedPosCorrection = Mathf.Clamp01( positionCorrection / 0.1f );
        retVal = clampedPosCorrection * positionCorrectionStrength * positionCorrection / TIMESTEP;

        float velocityCorrection = -currentSpeed;
        // The velocity term asks to cancel the given fraction of currentSpeed within one 60 Hz
        // step. Example: speed 6 with strength 0.3 gives -108.
        retVal += velocityCorrection * velocityCorrectionStrength / TIMESTEP;

        return retVal;
    }

    public void ResetVehicleWheels()
    {
        if( m_simulatedWheels != null )
        {
            for( int i=0, l=m_simulatedWheels.Length; i<l; i++ )
            {
                if( m_simulatedWheels[i] != null )
                {
                    m_simulatedWheels[i].reset();
                }
            }
        }
    }

    /// <summary>
    /// prepare the state the vehicle simulator is in ready to simulate physics for this entity this frame
    /// </summary>
    /// <param name="timeStep">length of typical physics time step</param>
    /// <param name="rigidbody">rigidbody you intend to simulate</param>
    public void prepareSimulation(float timeStep, Rigidbody rigidbody, bool wasReset)
    {
        internalPreparation(timeStep, rigidbody, wasReset);

        // These flags are cleared after internalPreparation. This overload therefore always runs
        // locally driven, with grip and drive enabled.
        m_context.m_animateToTarget = false;
        m_context.m_disableGrip = false;
        m_context.m_disableDrive = false;
    }

    /// <summary>
    /// prepare the state the vehicle simulator is in ready to simulate physics for this entity this frame
    /// </summary>
    public bool prepareSimulation(float timeStep, Rigidbody rigidbody, 
                                  GameDesign.AnimationParams animParams, bool wasReset)
    {
        // Flags are set before internalPreparation, and m_disableGrip is set here but never reset.
        // Grip stays off until the other prepareSimulation overload clears it.
        m_context.m_animateToTarget = true;
        m_context.m_animationParams = animParams;
        m_context.m_animationParams.m_replicationData = animParams.m_replicationData;
        m_context.m_disableGrip = true;

        internalPreparation(timeStep, rigidbody, wasReset);

        return true;
    }

    /// <summary>
    /// prepare the state the vehicle simulator is in ready to simulate physics for this entity this frame
    /// </summary>
    public bool prepareRemoteSimulation(float timeStep, Rigidbody rigidbody, 
                                        GameDesign.AnimationParams animParams, bool wasReset)
    {
        // The remote overload leaves the grip and drive flags as the last call set them, and only
        // enables target animation.
        m_context.m_animateToTarget = true;
        m_context.m_animationParams = animParams;
        m_context.m_animationParams.m_replicationData = animParams.m_replicationData;
        
        internalPreparation(timeStep, rigidbody, wasReset);

        return true;
    }

    /// <summary>
    /// do current state of simulator prepartion, shared by all prepareSimulation overloads
    /// </summary>
    private void internalPreparation(float timeStep, Rigidbody rigidbody, bool wasReset)
    {
        // cache the current body state locally in the accumulator here because it will be modified during simulation and is needed to determine changes
        m_simulatedBodyState = m_simulationState.m_bodyState;
        m_simulatedGroundInfo = m_simulationState.m_groundInfo;

        m_context.UpdateContext(timeStep, m_simulatedBodyState);

        // set up the rigidbody so we can drive the physics forces we need for the time slice we are about to simulate
        Vector3 localCentreOfGravity = getVehicleHandlingAsset().setup.CentreOfMassOffset.Value;

        // The centre of mass is set from the handling asset on every preparation, so changes to
        // the asset take effect on the next frame.
        rigidbody.centerOfMass = localCentreOfGravity;

        // cache some robust local state that will be used in determining how to simulate this time slice
        m_simulationState.m_bodyState.m_maxSpeed = Mathf.Abs( m_engine.TheoreticalTopSpeed );
 
        // determine the state required to simulate this time slice; ie. are we flying through the air or are driving around on the ground?
        m_simulationState.determineCurrentState( timeStep, m_context, rigidbody, wasReset );

        // decompose the current angular velocity into local space, this is required by some sub systems
        Vector3 localAngVel = m_simulatedBodyState.m_currentInvTransform4x4.MultiplyVector( m_simulatedBodyState.m_currentAngularVelocity );

        // cache the current wheel states in a transient local array
        for( int i=VehiclePhysicsFixingPoint.eVPFP_FrontLeft; i<VehiclePhysicsFixingPoint.eVPFP_Noof; i++ )
        {
            m_simulatedWheels[i] = m_simulationState.m_wheels[i];
        }
    }

    /// <summary>
    /// update the simulation state and transient vehicle parameters to ready the simulator for a number of simulation sub steps. At the end of
    /// this method the state the simulator is left in is identical for that which would occur at the start of sub step 0
    /// </summary>
    /// <param name="timeToRun">The amount of time the simulator should cover.</param>
    /// <param name="simulationTimeStep">the maximum length of a single time step</param>
    public bool runSimulation(float timeToRun, float simulationTimeStep)
    {       
        // setup sub step accumulators
        m_subStepAccumulators.resetAll();
        m_subStepAccumulators.m_timeToRun = timeToRun;
        m_subStepAccumulators.m_simulationTimeStep = simulationTimeStep;

        // Ceil guarantees the sub-steps cover all of timeToRun; the final one is scaled down
        // afterwards. Example: timeToRun 0.05 with step 0.02 gives 2.5, rounded up to 3 sub-steps.
        float loop_count = Mathf.Ceil( timeToRun / simulationTimeStep );
        // Adding 0.5 before the int cast rounds to the nearest whole number, so float error in
        // Ceil cannot drop a sub-step.
        m_subStepAccumulators.m_subStepsRequired = (int)(loop_count + 0.5f);
        m_subStepAccumulators.m_subStepFraction = 1.0f / loop_count;

        m_subStepAccumulators.resetForSubStep();

        // determine character centre of mass velocity impulse
        PostPhysicsExtraVehicleCollisionImpulse( 1.0f );
        DoTerrainCollisionResponse( 1.0f );

        // in rare cases there can be intra-vehicle collisions that require us to just stop and allow the post physics handling to correct stuff
        //  e.g. wheels at ground penetration limit and body collides with something it would be impossible to stop the penetration.
        bool requestSimulationResimulate = false;

        // The loop condition depends on this count. resetAll has already zeroed it, and it is set
        // again here before the loop starts.
        m_subStepAccumulators.m_subStepCount = 0;
        while( m_subStepAccumulators.m_subStepCount < m_subStepAccumulators.m_subStepsRequired )
        {
            // do this sub step
            doSubStep();

            // An abort in any sub-step makes the whole run report failure, but the remaining
            // sub-steps still run.
            if( m_subStepAccumulators.m_requestAbortSimulation == true )
            {
                requestSimulationResimulate = true;
            }

            // apply computed velocity change to current body state ready for next sub step
            float actual_timestep = m_subStepAccumulators.m_simulationTimeStep;
            float next_time_point = m_subStepAccumulators.m_currentTime + m_subStepAccumulators.m_simulationTimeStep;
            // Only the last sub-step can run past timeToRun. Its accumulated delta-v and step
            // length are scaled by the fraction that fits. Example: 3 steps of 0.02 for 0.05
            // leaves 0.01 of 0.02, so the scale is 0.5.
            if( next_time_point > timeToRun )
            {
                float overshoot = next_time_point - timeToRun;
                float plausible_timestep = 1.0f - (overshoot / m_subStepAccumulators.m_simulationTimeStep);

                m_subStepAccumulators.m_accumulatedLinearDeltaV *= plausible_timestep;
                m_subStepAccumulators.m_accumulatedAngularDeltaV *= plausible_timestep;
                actual_timestep *= plausible_timestep;
            }

            // store previous vel for later calculation of jolt impulse when hit things
            m_simulationState.m_bodyState.m_previousVelocity = m_simulationState.m_bodyState.m_currentVelocity;

            m_simulatedBodyState.applyDeltaV( 
                m_subStepAccumulators.m_accumulatedLinearDeltaV,
                m_subStepAccumulators.m_accumulatedAngularDeltaV,
                actual_timestep);

            // accumulate the net changes to velocity that we will create after this sub step
            m_subStepAccumulators.accumulateNetDeltaV();         

            m_subStepAccumulators.m_currentTime += actual_timestep;
            // Clears the per-step sums and the abort flag. Without this, one sub-step's impulses
            // would carry into the next.
            m_subStepAccumulators.resetForSubStep();
            
            m_subStepAccumulators.m_subStepCount++;
        }

        // Returns false when any sub-step requested an abort, so the caller can let post-physics
        // handling correct the body.
        return !requestSimulationResimulate;
    }
    
    public void getSimulationOutput( out Vector3 netDeltaLinearVel, out Vector3 netDeltaAnglarVel )
    {
        netDeltaLinearVel = m_subStepAccumulators.m_netDeltaLinearVel;
        netDeltaAnglarVel = m_subStepAccumulators.m_netDeltaAngularVel;
    }

    #endregion

    #region Sub Step Accumulators

    public class SubStepAccumulators
    {
        public float m_timeToRun;
        public float m_simulationTimeStep;
        public float m_subStepFraction;

        public Vector3 m_netDeltaLinearVel;
        public Vector3 m_netDeltaAngularVel;

        public float m_currentTime;
        public Vector3 m_accumulatedLinearDeltaV;
        public Vector3 m_accumulatedAngularDeltaV;

        public int m_subStepCount;
        public int m_subStepsRequired;

        public bool m_requestAbortSimulation;

        public SubStepAccumulators()
        {

        }

        public void resetAll()
        {
            m_netDeltaLinearVel = Vector3.zero;
            m_netDeltaAngularVel = Vector3.zero;
            m_accumulatedLinearDeltaV = Vector3.zero;
            m_accumulatedAngularDeltaV = Vector3.zero;
            m_subStepCount = 0;
            m_currentTime = 0.0f;

            m_requestAbortSimulation = false;
        }

        public void resetForSubStep()
        {
            m_accumulatedLinearDeltaV = Vector3.zero;
            m_accumulatedAngularDeltaV = Vector3.zero;

            m_requestAbortSimulation = false;
        }

        public void resetForWarp()
        {
            m_netDeltaLinearVel = Vector3.zero;
            m_netDeltaAngularVel = Vector3.zero;
            m_accumulatedLinearDeltaV = Vector3.zero;
            m_accumulatedAngularDeltaV = Vector3.zero;
            m_requestAbortSimulation = false;
        }

        public void accumulateSubStepDeltaV( ref Vector3 linearDeltaV, ref Vector3 angularDeltaV )
        {
            m_accumulatedLinearDeltaV.x += linearDeltaV.x;
            m_accumulatedLinearDeltaV.y += linearDeltaV.y;
            m_accumulatedLinearDeltaV.z += linearDeltaV.z;

            m_accumulatedAngularDeltaV.x += angularDeltaV.x;
            m_accumulatedAngularDeltaV.y += angularDeltaV.y;
            m_accumulatedAngularDeltaV.z += angularDeltaV.z;
        }

        public void accumulateSubStepDeltaV(Vector3 linearDeltaV, Vector3 angularDeltaV)
        {
            m_accumulatedLinearDeltaV.x += linearDeltaV.x;
            m_accumulatedLinearDeltaV.y += linearDeltaV.y;
            m_accumulatedLinearDeltaV.z += linearDeltaV.z;

            m_accumulatedAngularDeltaV.x += angularDeltaV.x;
            m_accumulatedAngularDeltaV.y += angularDeltaV.y;
            m_accumulatedAngularDeltaV.z += angularDeltaV.z;
        }

        public void accumulateNetDeltaV()
        {
            m_netDeltaLinearVel += m_accumulatedLinearDeltaV;
            m_netDeltaAngularVel += m_accumulatedAngularDeltaV;
        }
    }
    #endregion

    #region The Sub Step Simulation!

    private void doSubStep()
    {        
        Vector3 ZERO = Vector3.zero;
        float TIMESTEP = m_subStepAccumulators.m_simulationTimeStep;
        // On the first sub-step the wheel positions and ground hits come from state preparation.
        // They are refreshed only from the second sub-step on.
        bool firstSubStep = m_subStepAccumulators.m_subStepCount == 0;

        // check for rotation due to spin on out when grounded
        determineRotationRequired( out m_simulationState.m_rotationRequired, m_simulatedGroundInfo, m_simulatedBodyState );

        // apply target state animation orientation and position corrections
        if( m_context.m_animateToTarget == true )
        {
            Vector3 animLinearImpulse, animAngularImpulse;
            AnimateToTarget( out animLinearImpulse, out animAngularImpulse );
            // AnimateToTarget returns per-second rates, so they are scaled by the sub-step length
            // to give a delta-v.
            m_subStepAccumulators.accumulateSubStepDeltaV( animLinearImpulse*TIMESTEP, animAngularImpulse*TIMESTEP );
        }
        
        // gravity
        Vector3 gravityForce = new Vector3( 0.0f, TIMESTEP * (-getVehicleConfig().m_ExtraGravity), 0.0f );
        m_subStepAccumulators.accumulateSubStepDeltaV( ref gravityForce, ref ZERO );

        uint countNumWheelsWithBumpStopActive = 0;
        Vector3 sumOfBumpStopContactNormals = ZERO;

       // go through wheels checking for spring activity
        // accumulate suspension spring impulse to change vehicle CoM and angular velocities
        for( int i=0; i<4; i++)
        {   
            VehiclePhysicsWheel wheel = m_simulatedWheels[i];

            if( firstSubStep == false )
            {
                // update each wheel's position and hitpoint data.
                wheel.updatePositionAndSteering( TIMESTEP, m_simulatedBodyState );
                wheel.findGround( TIMESTEP, m_simulatedBodyState );
            }
            
            // update the suspension and bump stop force models
            wheel.updateSuspensionSpring( TIMESTEP );            

            // count the number of wheels where the bump stop is in contact
            if( wheel.m_hasHitBumpStopTween > 0.01f )
            {
                countNumWheelsWithBumpStopActive ++;
                sumOfBumpStopContactNormals += wheel.m_spring.m_springAxis;
            }
        }

        // Normalizing a zero vector is skipped when no bump stop is active. The sum is only used
        // when at least one is.
        if( countNumWheelsWithBumpStopActive > 0 )
        {
            sumOfBumpStopContactNormals = sumOfBumpStopContactNormals.normalized;
        }

        Vector3 orthBumpImp = ZERO;
        for( int i=0; i<4; i++)
        {
            // Reset for each wheel, so a wheel without bump-stop contact adds nothing from a
            // previous wheel's bump impulse.
            orthBumpImp = ZERO;

            VehiclePhysicsWheel wheel = m_simulatedWheels[i];

            // bump-stop force application procedure, this could be done with rigidbody's but we do it here
            // in order to keep it entirely in the physics sim.
            // if the total required vertical impulse is small but the pull of the paring or skiding impulses created by the wheels is
            // large along a plane slicing the vehicle body vertically then the bump stops will try to correct the rotation of the vehicle.
            // This can cause the vehicle to pop up momentarily. So what we do is to remove the vertical velocity change amplitude so only
            // net rotation vertical rotation force is applied to the vehicle center of mass.
            if( wheel.m_hasHitBumpStopTween > 0.01f )
            {
                wheel.updateSuspensionBumpStop( out orthBumpImp, countNumWheelsWithBumpStopActive,
                    sumOfBumpStopContactNormals, TIMESTEP );
            }

            // accumulate the final spring impulse
            wheel.m_springImpulse += orthBumpImp;

            Vector3 springDeltaLinearVel = ZERO;
            Vector3 springDeltaAngularVel = ZERO;
            Vector3 position = Engine.MatrixHelper.GetPosition( ref wheel.m_worldTransform );
            m_simulatedBodyState.getDeltaVelocityForImpulse( ref springDeltaLinearVel, ref springDeltaAngularVel, ref wheel.m_springImpulse, ref position );

            // accumulate internally in sub step        
            m_subStepAccumulators.accumulateSubStepDeltaV( ref springDeltaLinearVel, ref springDeltaAngularVel );
        }
        
        // aerodynamic drag
        // v = u + at
        if( getAllowFlipping() == true && getDrivingState() == VehicleEnum.VehicleDrivingState.eVDS_CRASHED )
        {
            // quick approximation of drag on vehicle in air
            Vector3 linearDelt = -m_simulatedBodyState.m_currentVelocity * TIMESTEP;
            Vector3 angularDelt = -m_simulatedBodyState.m_currentAngularVelocity * TIMESTEP;
            m_subStepAccumulators.accumulateSubStepDeltaV( ref linearDelt, ref angularDelt );
        }
        else
        {
            // F = -0.5 * p * |v|^2 * D * A * v^-1
            Vector3 deltaVAerodynamicDragForce = ZERO;
            Vector3 deltaVAerodynamicDragTorque= ZERO;

            // Quadratic drag: delta-v is -0.5 times dragCoEff times speed squared times inverse
            // mass times dt along the velocity. Example: 30 m/s at mass 1000 and 1/60 gives a
            // reduction of about 7.5e-6.
            float dragCoEff = 0.001f;
            float vSqr = Vector3.Dot( m_simulatedBodyState.m_currentVelocity, m_simulatedBodyState.m_currentVelocity );
            Vector3 vUnit = m_simulatedBodyState.m_currentVelocity.normalized;
            deltaVAerodynamicDragForce = -0.5f * dragCoEff * vSqr * m_simulatedBodyState.m_invMass * TIMESTEP * vUnit;
            m_subStepAccumulators.accumulateSubStepDeltaV( ref deltaVAerodynamicDragForce, ref deltaVAerodynamicDragTorque );
        }

        // Drive force and RPM are updated once per sub-step, before the per-wheel drive forces
        // read them.
        m_engine.UpdateDriveForceAndRPM( m_simulationState, TIMESTEP );

        // wheel friction forces - required for drive movement and cornering
        for( int i=0; i<4; i++)
        {   
            Vector3 deltaVWheelFrictionForce = ZERO;
            Vector3 deltaVWheelForce = ZERO;

            Vector3 deltaVWheelFrictionTorque = ZERO;
            Vector3 deltaVWheelTorque = ZERO;

            VehiclePhysicsWheel wheel = m_simulatedWheels[i];

            // the 4 wheels have friction forces applied as impulse
            if( m_context.m_disableGrip == false )
            {
                wheel.updateFrictionForces( out deltaVWheelFrictionForce, TIMESTEP );
            }
            
            // all of these are also consider tyre friction forces
            float maxGrip = 0.0f;
            // Wheels 0 and 1 use the front grip limit and 2 and 3 the rear, following the
            // fixing-point order used when wheels are cached.
            if( i==0 || i==1 )
            {
                maxGrip = getVehicleConfig().m_FrontMaxGrip;
            }
            else
            {
                maxGrip = getVehicleConfig().m_RearMaxGrip;
            }

            // Grip grows by up to twice at low speed, as m_lowSpeedTween rises towards 1.
            maxGrip = maxGrip * (1.0f + m_simulatedBodyState.m_lowSpeedTween);

            if( m_context.m_disableDrive == false )
            {
				// determine ideal drive force to apply this time slice
                wheel.updateDriveForces( out deltaVWheelForce, m_simulatedBodyState, TIMESTEP );
            }

            // use a lazy physics solution to check whether wheel is skidding - clamp maximum grip
            Vector3 wheelImpulse = deltaVWheelFrictionForce + deltaVWheelForce;
            Vector3 wheelImpulseTorque = ZERO;

            float mag_sqr = wheelImpulse.sqrMagnitude;
            // Friction and drive are capped together at maxGrip, which acts as a simple skid
            // model. The direction is kept and only the magnitude is cut. Example: a combined 50
            // against a grip of 30 becomes 30 along the same direction.
            if( mag_sqr > maxGrip*maxGrip )
            {
                wheelImpulse = wheelImpulse.normalized * maxGrip;
            }

            wheelImpulse += wheelImpulseTorque;

            // The impulse is skipped only when drive and grip are both disabled. Otherwise it is
            // applied, even if one part is zero.
            if( m_context.m_disableDrive == false || m_context.m_disableGrip == false )
            {
                Vector3 wheelPosition = wheel.m_worldTransform.GetColumn(3);
                m_simulatedBodyState.getDeltaVelocityForImpulse( ref deltaVWheelFrictionTorque, ref deltaVWheelTorque, ref wheelImpulse, ref wheelPosition );
                m_subStepAccumulators.accumulateSubStepDeltaV( ref deltaVWheelFrictionTorque, ref deltaVWheelTorque );
            }
        }
        
        // self righting, sub system this is, yeah.
        if( m_context.m_animateToTarget == false )
        {
            // self righting
            Vector3 selfRightingImpulse = ZERO;
            Vector3 selfRightingTorque = ZERO;
            getSelfRightingTorque( out selfRightingImpulse, out selfRightingTorque, TIMESTEP );
            m_subStepAccumulators.accumulateSubStepDeltaV( ref selfRightingImpulse, ref selfRightingTorque );

            // manual recovery
            // gamey control reponse fakebollox
            Vector3 deltaVFlightControlImpulse = ZERO;
            Vector3 deltaVFlightControlTorque = ZERO;
            getFlightControlImpulse( out deltaVFlightControlImpulse, out deltaVFlightControlTorque, TIMESTEP );
            m_subStepAccumulators.accumulateSubStepDeltaV( ref deltaVFlightControlImpulse, ref deltaVFlightControlTorque );
        }
    }

    /// <summary>
    /// determine linear and angular impulse required to match the simulation state to the target state
    /// </summary>
    private void AnimateToTarget(out Vector3 linearImpulse, out Vector3 angularImpulse)
    {
        float ZERO = 0.0f;

        // try to match positioning
        float posDistFactor = ZERO;
        float posDistLimit = 1.0f;
        GameDesign.VehicleNetworkKeyFrame targetState;
        // Samples the replicated key frame at game time plus the elapsed sub-step time, so each
        // sub-step chases its own point on the track.
        m_context.m_animationParams.m_replicationData.GetKeyFrameForTime( out targetState, (float)Engine.GameTime.Time + this.m_subStepAccumulators.m_currentTime );
        
        Vector3 posCorrectionLinearVec = targetState.position - m_simulatedBodyState.m_currentPosition;
        Vector3 linearImpulseTotal = Vector3.zero;
        // A positive smoothing limit selects spring-based correction. Zero or less selects direct
        // proportional correction.
        if( m_context.m_animationParams.positionSmoothingLimit > 0.0f )
        {
            // posDistFactor reaches 1 at half of maxPositionError. Past that, the velocity spring
            // weight 1 - factor turns negative.
            float maxPosErr = m_context.m_animationParams.maxPositionError * 0.5f;    // estimate of max error if we apply this vector in resultant frame we should achieve the correct position
            posDistFactor = posCorrectionLinearVec.sqrMagnitude / (maxPosErr*maxPosErr);

            VehicleSpring vehSpr = new VehicleSpring();
            VehicleSpring.SpringParams sprParams = new VehicleSpring.SpringParams();
            sprParams.m_compressionStrength = m_context.m_animationParams.positionSpring.SpringStrength;
            sprParams.m_compressionDamping = m_context.m_animationParams.positionSpring.SpringDamping;
            // Rebound is set equal to compression, so the spring responds the same in both
            // directions.
            sprParams.m_reboundStrength = sprParams.m_compressionStrength;
            sprParams.m_reboundDamping = sprParams.m_compressionDamping;
            sprParams.m_idealLength = ZERO;
            vehSpr.setUp( sprParams );
            
            Vector3 force = Vector3.zero;
            vehSpr.calcForce( out force, targetState.position, m_simulatedBodyState.m_currentPosition, targetState.velocity, m_simulatedBodyState.m_derivedRigidBodyVelocity );
            linearImpulseTotal = -force;

            force = Vector3.zero;
            sprParams.m_compressionStrength = m_context.m_animationParams.velocitySpring.SpringStrength;
            sprParams.m_compressionDamping = m_context.m_animationParams.velocitySpring.SpringDamping;
            sprParams.m_reboundStrength = sprParams.m_compressionStrength;
            sprParams.m_reboundDamping = sprParams.m_compressionDamping;
            sprParams.m_idealLength = ZERO;
            vehSpr.setUp( sprParams );

            vehSpr.calcForce( out force, targetState.velocity, m_simulatedBodyState.m_derivedRigidBodyVelocity, targetState.derivedAcceleration, m_simulatedBodyState.m_derivedRigidBodyAcceleration );
            linearImpulseTotal += -force * (1.0f-posDistFactor);

            // Caps the total linear correction at positionSmoothingLimit. Example: a limit of 10
            // cuts an output of 25 down to 10.
            if( linearImpulseTotal.sqrMagnitude > m_context.m_animationParams.positionSmoothingLimit * m_context.m_animationParams.positionSmoothingLimit )
            {
                linearImpulseTotal = linearImpulseTotal.normalized * m_context.m_animationParams.positionSmoothingLimit;
            }            
        }
        else
        {
            // Errors under 1 squared are cubed in length, which softens small corrections.
            // Example: 0.5 becomes 0.125, while 2 stays 2.
            if( posCorrectionLinearVec.sqrMagnitude < posDistLimit )
            {
                posCorrectionLinearVec *= posCorrectionLinearVec.sqrMagnitude;
            }
            // Dividing by 1/60 makes the strength a fraction of the error closed per 60 Hz step.
            linearImpulseTotal = (m_context.m_animationParams.positionCorrectionStrength/0.016666668f) * posCorrectionLinearVec;
            
            // match velocities
            Vector3 velCorrectionLinearVec = targetState.velocity - m_simulatedBodyState.m_derivedRigidBodyVelocity;
            float velAlignmentStrength = (m_context.m_animationParams.velocityCorrectionStrength/0.016666668f) * (1.0f-posDistFactor);
            velCorrectionLinearVec *= velAlignmentStrength;
            // Small velocity corrections are softened the same way. Large ones are capped at a
            // length of 1000, which a squared length of 1,000,000 corresponds to.
            if( velCorrectionLinearVec.sqrMagnitude < 1.0f )
            {
                velCorrectionLinearVec *= velCorrectionLinearVec.sqrMagnitude;
            }
            else if( velCorrectionLinearVec.sqrMagnitude > 1000000.0f )
            {
                velCorrectionLinearVec = velCorrectionLinearVec.normalized * 1000.0f;
            }

            linearImpulseTotal += velCorrectionLinearVec;
        }
        
        // try to match orientation
        Quaternion currentOrientationQuat = Engine.MatrixHelper.QuaternionFromMatrix( ref m_simulatedBodyState.m_currentTransform4x4 );
        Quaternion orientationCorrectionQuat;
            
        Engine.QuaternionHelper.calculateOrientationBetweenQuaternions( currentOrientationQuat, targetState.orientation, out orientationCorrectionQuat );
            
        Vector3 orientationCorrectionAxis = Vector3.zero;
        float orientationCorrectionAngle = 0.0f;
        Engine.QuaternionHelper.convertQuaternionToAxisAndAngle( orientationCorrectionQuat, out orientationCorrectionAxis, out orientationCorrectionAngle );
        // The axis comes in the current orientation's local frame and is rotated into world space,
        // so the result is a world angular rate.
        Vector3 orientationCorrectionVec = currentOrientationQuat * orientationCorrectionAxis;
        orientationCorrectionVec *= (orientationCorrectionAngle/0.016666668f);
        orientationCorrectionVec *= m_context.m_animationParams.orientationCorrectionStrength;
            
        Vector3 angularVelCorrectionVec = targetState.angularVelocity - m_simulatedBodyState.m_currentAngularVelocity;
        // Angular velocity matching is added per axis in world space, on top of the orientation
        // term.
        orientationCorrectionVec.x += angularVelCorrectionVec.x * m_context.m_animationParams.angVelCorrectionStrength;
        orientationCorrectionVec.y += angularVelCorrectionVec.y * m_context.m_animationParams.angVelCorrectionStrength;
        orientationCorrectionVec.z += angularVelCorrectionVec.z * m_context.m_animationParams.angVelCorrectionStrength;
            
        linearImpulse = linearImpulseTotal;
        angularImpulse = orientationCorrectionVec;
    }

    /// <summary>
    /// determine the corkscrew effect from spinning out, ideally this should be more natural than it currently is, however it 
    /// does look pretty cool
    /// </summary>
    private void getSelfRightingTorque(out Vector3 selfRightImpulse, out Vector3 selfRightTorque, float timeStep)
    {
        selfRightImpulse.x = selfRightImpulse.y = selfRightImpulse.z = 0.0f;
        selfRightTorque.x = selfRightTorque.y = selfRightTorque.z = 0.0f;

        Vector3 ZERO = Vector3.zero;

        VehicleEnum.VehicleDrivingState vehicleState = getDrivingState();

        // Any state other than driving, whether jumping or crashed, takes the in-air branch.
        if( vehicleState != VehicleEnum.VehicleDrivingState.eVDS_DRIVING )
        {
            // in air
            Vector3 localAngVel = m_simulatedBodyState.m_currentInvTransform4x4.MultiplyVector( m_simulatedBodyState.m_currentAngularVelocity );

            Vector3 angularDrag = Vector3.zero;

            // drag on rolling corners when jumping
            if( vehicleState == VehicleEnum.VehicleDrivingState.eVDS_LOW_JUMP || 
                vehicleState == VehicleEnum.VehicleDrivingState.eVDS_HIGH_JUMP || 
                vehicleState == VehicleEnum.VehicleDrivingState.eVDS_CRASHED_JUMP)               
            {
                determineInAirAngularDrag( out angularDrag, localAngVel, timeStep );
            }

            // put this in to global coords
            angularDrag = m_simulatedBodyState.m_currentTransform4x4.MultiplyVector( angularDrag );

            selfRightTorque = angularDrag;

            // roll / pitch, pretty damping
            if( getDrivingState() == VehicleEnum.VehicleDrivingState.eVDS_CRASHED || getDrivingState() == VehicleEnum.VehicleDrivingState.eVDS_CRASHED_JUMP)
            {
                // crashed - only do this if we are doing auto recovery
                if( getUseManualRecovery() == false )
                {
                    // apply a little bit of force to try to line up with the ground at all times
                    Vector3 crashRightingTorque = ZERO;
                    // Each body axis is scaled separately by the configured strength, using the
                    // rotation needed to align with the ground.
                    crashRightingTorque[0] = getVehicleConfig().m_CrashedGroundAlignmentStrength[0] * m_simulationState.m_rotationRequired[0];
                    crashRightingTorque[1] = getVehicleConfig().m_CrashedGroundAlignmentStrength[1] * m_simulationState.m_rotationRequired[1];
                    crashRightingTorque[2] = getVehicleConfig().m_CrashedGroundAlignmentStrength[2] * m_simulationState.m_rotationRequired[2];

                    selfRightTorque += m_simulatedBodyState.m_currentTransform4x4.MultiplyVector(crashRightingTorque);
                }
            }
            else
            {
                // preliminary control... we want something better than this tho.
                Vector3 inairCorrection = ZERO;

                Vector3 desiredAngVel = m_simulationState.m_rotationRequired; // now we have the world is flat rotation required

                // once speed is derived make it frame rate compensated            
                float fraction = timeStep * 60.0f;
                
                for(int i=0; i<3; i++)
                {
                    float gain = getVehicleConfig().m_InAirAlignmentStrength[i];
                    float speed = getVehicleConfig().m_InAirAlignmentSpeed[i];
                    // Gain is clamped to 0 to 1 so the lerp cannot overshoot the desired angular
                    // rate.
                    gain = Mathf.Clamp01(gain);

                    float finalAngVel= 0.0f;
                    Engine.LerpHelper.lerpFrameRateCompensated( out finalAngVel, localAngVel[i], desiredAngVel[i]*speed, gain, fraction );

                    inairCorrection[i] = finalAngVel;
                }
             
                // Only the change towards the lerped rate is applied, not the full target rate.
                Vector3 deltaVel = inairCorrection - localAngVel;    
                selfRightTorque += m_simulatedBodyState.m_currentTransform4x4.MultiplyVector( deltaVel );
            }
        }
        else
        {
            // on ground
            Vector3 groundSpinCorrection = ZERO;
            determineOnGroundSpinControl( out groundSpinCorrection, timeStep ); 

            Vector3 angularDragDrivingOnGround = ZERO;
            determineOnGroundRollPitchControl( out angularDragDrivingOnGround, timeStep );

            selfRightTorque = groundSpinCorrection + angularDragDrivingOnGround;
        }
    }
    
    /// <summary>
    /// determine the rotation axis and angle to allign the body with the estimated ground normal
    /// </summary>
    public static void determineRotationRequired( out Vector3 rotationRequiredOut, GroundInfo groundInfo, BodyState bodyState )
    {
        rotationRequiredOut = Vector3.zero;
        Quaternion groundOrientation = Quaternion.identity;

        // Without valid ground, a flat reference orientation is built from the direction of
        // travel, or from the body's facing when nearly stationary.
        if( groundInfo.m_bValid == true )
        {
            groundOrientation = groundInfo.m_orientation;
        }
        else
        {
            Vector3 look = Vector3.zero;
            if( bodyState.m_currentHorizontalVelocity.sqrMagnitude < 0.01f )
            {
                // initializatin
                float dotUpForward = Vector3.Dot( Vector3.up, bodyState.m_currentTransform4x4.GetColumn(1) );
                // close to vertical up
                if( Mathf.Abs( dotUpForward ) < 0.01f )
                {
                    // check which end it is
                    if( bodyState.m_currentTransform4x4[2,1] > 0.0f )
                    {
                        look = -bodyState.m_currentTransform4x4.GetColumn(1);
                    }
                    else
                    {
                        look = bodyState.m_currentTransform4x4.GetColumn(1);
                    }                    
                }
                else
                {
                    // just take the forward projected onto flat.
                    Engine.Plane.projectVectorOnToPlane( out look, bodyState.m_currentTransform4x4.GetColumn(2), Vector3.up );
                }
            }
            else
            {
                // project current velocity onto plane with normal same as bodyState up.
                Engine.Plane.projectVectorOnToPlane( out look, bodyState.m_currentVelocity, Vector3.up );
            }
            // LookRotation needs a look direction that is neither zero nor parallel to up.
            groundOrientation = Quaternion.LookRotation( look.normalized, Vector3.up );
        }
        Quaternion orientationCorrection = new Quaternion();

        Quaternion rbOrientation = Engine.MatrixHelper.QuaternionFromMatrix( ref bodyState.m_currentTransform4x4 );

        // difference in both orientations, from the rigidbody to this...
        Engine.QuaternionHelper.calculateOrientationBetweenQuaternions( rbOrientation, groundOrientation, out orientationCorrection );

        rotationRequiredOut = Vector3.zero;
        float angle = 0.0f;
        // ToAngleAxis gives degrees. The result is axis times angle in radians, so its length is
        // the angle still to turn.
        orientationCorrection.ToAngleAxis( out angle, out rotationRequiredOut );
        angle *= Mathf.Deg2Rad;
        rotationRequiredOut = rotationRequiredOut * angle;
    }

    /// <summary>
    /// tweak the vehicle back in to its orientation intended to be using arcade style controls
    /// </summary>
    private void getFlightControlImpulse(out Vector3 flightControlImpulse, out Vector3 flightControlTorque, float timeStep)
    {
        flightControlImpulse.x = flightControlImpulse.y = flightControlImpulse.z = 0.0f;
        flightControlTorque.x = flightControlTorque.y = flightControlTorque.z = 0.0f;

        if( needsFlightControlImpulse() == true )
        {
            // preliminary flight sidways push factor...
            
            float handling = -getVehicleConfig().m_SidewaysPush;   
            float controlInput = getControlInput().m_inAirSteering;
            // The side push scales with horizontal speed and the in-air steering input, opposing
            // the configured push sign.
            flightControlImpulse = handling * m_simulatedBodyState.m_currentTransform4x4.GetColumn(0) // sidewaysPush
                                           * m_simulatedBodyState.m_currentHorizontalSpeedTween 
                                           * controlInput * timeStep;

            Vector3 localAngVel = m_simulatedBodyState.m_currentInvTransform4x4.MultiplyVector( m_simulatedBodyState.m_currentAngularVelocity );
            float desiredAngularXVel = -controlInput * getVehicleConfig().m_InAirRotation;
            // The target is named after the X axis but is compared against local Y, the yaw rate,
            // and applied about the body's up column.
            float correction = desiredAngularXVel - localAngVel[1];

            flightControlTorque = m_simulatedBodyState.m_currentTransform4x4.GetColumn(1) * correction * timeStep;
        }
    }

    /// <summary>
    /// determine the rotation required to adjust vehicle orientation based upon it's current rate of spin
    /// </summary>
    /// <param name="spinCorrection"></param>
    /// <param name="timeStep"></param>
    private void determineOnGroundSpinControl(out Vector3 spinCorrection, float timeStep)
    {
        VehiclePhysicsConfigurationData config = getVehicleConfig();

        // Spin control works in the ground frame, so yaw is measured about the ground normal
        // rather than the body's up.
        Vector3 localAngVel = m_simulatedGroundInfo.m_invMatrix3x3.MultiplyVector( m_simulatedBodyState.m_currentAngularVelocity );
        
        // rateOfSpinTween is 0 at low speed and 1 at speed. It blends between the stationary and
        // full-speed spin controllers.
        float rateOfSpinTween     = 1.0f - m_simulatedBodyState.m_lowSpeedTween;
        float steeringStationaryControlFactor = 1.0f - Mathf.Abs( m_context.m_controlInput.m_steering );

        float skiddingDamping = 0.0f;

        // Velocity alignment only acts going forward and fades out completely at full steering
        // input.
        if( m_context.m_reverseEngaged == false && config.VelocityAlignmentStrenth > 0.0f && steeringStationaryControlFactor > 0.0f )
        {
            Vector3 horzVelNormalised = m_simulatedBodyState.m_currentHorizontalVelocity.normalized;
            Vector3 chassisForward = Engine.MatrixHelper.GetRight3( ref m_simulatedBodyState.m_currentTransform4x4 );
            skiddingDamping = config.VelocityAlignmentStrenth * Vector3.Dot( horzVelNormalised, chassisForward ) 
                * steeringStationaryControlFactor * rateOfSpinTween;
        }

        float fullSpeedSpinRate = 0.0f;
        float spinRateController = 0.0f;
        if( m_context.m_reverseEngaged == true )
        {
            // Reverse uses its own spin limits, with the steering sign kept unflipped.
            fullSpeedSpinRate = m_context.m_controlInput.m_steering * config.ReverseMaxSpinSpeed;
            float spinError = fullSpeedSpinRate - localAngVel.y;
            spinRateController = spinError * config.ReverseSpinControlStrength;
        }
        else
        {
            fullSpeedSpinRate = m_context.m_controlInput.m_steering * -config.MaxSpinSpeed;
            float spinError = fullSpeedSpinRate - localAngVel.y;
            spinRateController = spinError * config.SpinControlStrength;
        }

        float stationarySpinRate = m_context.m_controlInput.m_steering * -config.LowSpeedSpinRate;
        float stationarySpinError = stationarySpinRate - localAngVel.y;
        float stationarySpinController = stationarySpinError * config.LowSpeedSpinStrength;

        // lerp between the two spin controller based upon the forward velocity of the vehicle, with zero velocity being max and vice versa
        float finalSpinController = stationarySpinController + (spinRateController - stationarySpinController) * rateOfSpinTween;

        spinCorrection.x = 0.0f;
        spinCorrection.y = skiddingDamping + finalSpinController;
        spinCorrection.z = 0.0f;
        spinCorrection = m_simulatedGroundInfo.m_matrix3x3.MultiplyVector( spinCorrection );
    }

    /// <summary>
    /// determine torque required to orientate back to level flying state
    /// </summary>
    private void determineInAirAngularDrag(out Vector3 angularDragOut, Vector3 localAngVel, float timeStep)
    {
        float angVelMagSqr = localAngVel.sqrMagnitude;
        // Capping the squared rate at 1000 keeps the quadratic drag from blowing up under extreme
        // spin.
        angVelMagSqr = Mathf.Clamp( angVelMagSqr, 0.0f, 1000.0f ); // <-- just to ensure were on the safe side
		Vector3 invDir = localAngVel.normalized;
		float cDrag = -0.5f * timeStep * angVelMagSqr;
		Vector3 angularDragFactor = cDrag * invDir;
		angularDragOut = angularDragFactor;
        
        for( int i=0; i<3; i++ )
        {
            // Rotation away from the ground's alignment uses the away damping. Rotation towards
            // it, or with no rotation required, uses the towards damping.
            if( (localAngVel[i] > 0.0f && m_simulationState.m_rotationRequired[i] <= 0.0f)
                || (localAngVel[i] < 0.0f && m_simulationState.m_rotationRequired[i] >= 0.0f) ) 
            {
                angularDragOut[i] *= getVehicleConfig().m_AngularDampingAwayFromGround[i];
            }
            else
            {
                angularDragOut[i] *= getVehicleConfig().m_AngularDampingTowardsGround[i];
            }

            // The drag is capped at 99 percent of the current rate, so it can slow a rotation but
            // never reverse it within one step.
            float localAngularDrag = Mathf.Min( Mathf.Abs(angularDragOut[i]), Mathf.Abs(localAngVel[i]*0.99f) );
            if( angularDragFactor[i] > 0.0f )
            {            
                angularDragOut[i] = localAngularDrag;
            }
            else
            {
                angularDragOut[i] = -localAngularDrag;
            }
        }

        // With flipping off, roll and pitch drag switch on past half the clamp angle. It reaches
        // 99 percent cancellation when the full angle is reached. Example: a 30 degree clamp
        // starts acting at 15 degrees.
        if( getAllowFlipping() == false )
        {
            float rollMax = Mathf.Deg2Rad * getVehicleConfig().m_RollClampMaxAngle;
            if( Mathf.Abs( m_simulationState.m_rotationRequired[2] ) > rollMax*0.5f )
            {
                float angVelTween = Mathf.Clamp01( Mathf.Abs( m_simulationState.m_rotationRequired[2] ) / rollMax );
                angularDragOut[2] = localAngVel[2] * -0.99f * angVelTween;
            }

            float pitchMax = Mathf.Deg2Rad * getVehicleConfig().m_PitchClampMaxAngle;
            if( Mathf.Abs( m_simulationState.m_rotationRequired[0] ) > pitchMax*0.5f )
            {
                float angVelTween = Mathf.Clamp01( Mathf.Abs( m_simulationState.m_rotationRequired[0] ) / pitchMax );
                angularDragOut[0] = localAngVel[0] * -0.99f * angVelTween;
            }
        }
    }

    /// <summary>
    /// determine torque required to correct vehicle roll / pitch
    /// </summary>
    private void determineOnGroundRollPitchControl(out Vector3 angularDragOut, float timeStep)
    {
        angularDragOut = Vector3.zero;// <-- doesn't use timeStep

        Vector3 localAngVel = m_simulatedBodyState.m_currentInvTransform4x4.MultiplyVector( m_simulatedBodyState.m_currentAngularVelocity );

        float rollMax = Mathf.Deg2Rad * getVehicleConfig().m_RollClampMaxAngle;

        //z axis
        bool accelRoll = true;
        // Roll damping is dropped while already rolling towards alignment, so it only resists
        // rotation away from the ground.
        if( localAngVel[2] > 0.0f && m_simulationState.m_rotationRequired[2] > 0.0f ||
            localAngVel[2] < 0.0f && m_simulationState.m_rotationRequired[2] < 0.0f )
        {
            accelRoll = false;
        }

        float angVelTween = Mathf.Clamp01( Mathf.Abs( m_simulationState.m_rotationRequired[2] ) / rollMax );

        if( accelRoll == true )
        {
            angularDragOut[2] = localAngVel[2] * -0.99f * angVelTween;
        }

        // The alignment pull scales with the misalignment fraction, so it is weaker near level.
        angularDragOut[2] += getVehicleConfig().m_DrivingGroundAlignmentStrength[2] * angVelTween * m_simulationState.m_rotationRequired[2];

        bool accelPitch = true;
        if( localAngVel[0] > 0.0f && m_simulationState.m_rotationRequired[0] > 0.0f ||
            localAngVel[0] < 0.0f && m_simulationState.m_rotationRequired[0] < 0.0f )
        {
            accelPitch = false;
        }

        float pitchMax = Mathf.Deg2Rad * getVehicleConfig().m_PitchClampMaxAngle;
        angVelTween = Mathf.Clamp01( Mathf.Abs( m_simulationState.m_rotationRequired[0] ) / pitchMax );

        if( accelPitch == true )
        {
            angularDragOut[0] = localAngVel[0] * -0.99f * angVelTween;
        }

        angularDragOut[0] += getVehicleConfig().m_DrivingGroundAlignmentStrength[0] * angVelTween * m_simulationState.m_rotationRequired[0];

        angularDragOut = m_simulatedBodyState.m_currentTransform4x4.MultiplyVector( angularDragOut );
    }

    /// <summary>
    /// determines whether flight control impulse is required or not, arcade style
    /// </summary>
    private bool needsFlightControlImpulse()
    {

        // Flight control applies only while airborne in a jump state, moving at least 1, and not
        // manually recovering.
        bool needsImpulse = m_simulationState.m_isOnGround == false 
                         && m_simulationState.m_bodyState.m_currentSpeed >= 1.0f 
                         && (getDrivingState() == VehicleEnum.VehicleDrivingState.eVDS_HIGH_JUMP || getDrivingState() == VehicleEnum.VehicleDrivingState.eVDS_LOW_JUMP)
                         && isManuallyRecovering() == false;

        return needsImpulse;
    }

    /// <summary>
    /// apply continuous collision detection impact against terrain
    /// </summary>
    /// <param name="subStepFraction"></param>
    private void DoTerrainCollisionResponse(float subStepFraction)
    {
        if( m_context.m_postPhysicsContactInfo.m_numTerrainContacts > 0 )
        {
            float collisionRelVelSpeed = Vector3.Dot( m_simulatedBodyState.m_previousVelocity, m_context.m_postPhysicsContactInfo.m_avrgTerrainContactNormal );

            Vector3 contactPointInVehicle = m_simulatedBodyState.m_currentInvTransform4x4.MultiplyPoint( m_context.m_postPhysicsContactInfo.m_avrgTerrainContactPosition );

            // The response only applies for contacts ahead of the centre, not far below it, and
            // while the previous velocity was moving into the surface.
            if( contactPointInVehicle.z > 0.0f && contactPointInVehicle.y > -0.2f && collisionRelVelSpeed < 0.0f )
            {
                Vector3 ZERO = Vector3.zero;

                Vector3 slideVel = -m_context.m_postPhysicsContactInfo.m_relativeVel;
                Vector3 slideDir = slideVel.normalized;
                Vector3 contactNorm = m_context.m_postPhysicsContactInfo.m_avrgTerrainContactNormal;
                // The double cross product projects the slide direction onto the contact plane.
                // Flattening it to horizontal keeps the push from lifting the car.
                Vector3 colImp = Vector3.Cross( contactNorm, slideDir );
                colImp = Vector3.Cross( colImp, contactNorm );
                colImp.y = 0.0f;
                colImp.Normalize();

                VehiclePhysicsConfigurationData config = getVehicleConfig();
                
                // ok we need to be dicing with some different behaviours.
                // 1) when the vehicle is going flat out and hits a slope, we want to present the maximum possible resistance so it stops
                // 2) when the vehicle is slideing and hits a small slope, we want to accellerate it sliding in the direction of the slope
                
                // provide a tiny bit of assistance except when we're steering which means to me that we really WANT to steer in that direction.
                float minimumSpeed = 0.0f;
                // Minimum slide speed help only applies with throttle and almost no steering, so
                // deliberate steering into the slope is left alone.
                if( Mathf.Abs( m_context.m_controlInput.m_steering ) < 0.1f && m_context.m_controlInput.m_throttle > 0.1f )
                {
                    // then we have a quick case which is the vehicle isn't being steered and is being driven... are we sliders
                    minimumSpeed = config.m_antiSnagMinimumSlideSpeed;
                }
                
                float maximumSpeed = config.m_antiSnagMaximumSlideSpeed;

                float dotSlideImp = Mathf.Abs( Vector3.Dot( slideVel, colImp ) );
                float accelerationFactor = 0.0f;
                // Below the minimum the slide is sped up, and above the maximum it is slowed.
                // Example: minimum 5 with a slide of 1 gives a factor of 2.
                if( dotSlideImp < minimumSpeed )
                {
                    accelerationFactor = (minimumSpeed - dotSlideImp)*0.5f;
                }
                else if( dotSlideImp > maximumSpeed )
                {
                    accelerationFactor = (maximumSpeed - dotSlideImp)* 0.1f;
                }
                // else we don't alter the impact velocity 
                
                accelerationFactor = Mathf.Clamp( accelerationFactor, -20.0f, 20.0f );
                colImp = colImp * accelerationFactor;

                Vector3 uglyCollisionImpulse = ZERO;
                Vector3 uglyCollisionImpulseTorque = ZERO;
                m_simulatedBodyState.getDeltaVelocityForImpulse( ref uglyCollisionImpulse, ref uglyCollisionImpulseTorque, ref colImp, ref m_context.m_postPhysicsContactInfo.m_avrgTerrainContactPosition );
                m_subStepAccumulators.accumulateSubStepDeltaV( ref colImp, ref uglyCollisionImpulseTorque );
            }
        }
    }
        
    /// <summary>
    /// apply collision vehicle response impulse
    /// </summary>
    /// <param name="subStepFraction"></param>
    private void PostPhysicsExtraVehicleCollisionImpulse(float subStepFraction)
    {           
        Vector3 ZERO = Vector3.zero;
        if( m_context.m_postPhysicsContactInfo.m_numVehicleContacts == 0 )
            return;

        // Car-to-car pushes only apply while driving. Airborne or crashed cars get none.
        if( getDrivingState() != VehicleEnum.VehicleDrivingState.eVDS_DRIVING )
        {
            return;
        }

        BodyState curBodyState = m_simulatedBodyState;

        // remove spin on out
		Vector3 removeSpin = curBodyState.m_currentAngularVelocity - curBodyState.m_previousAngularVelocity;
        // Removes the angular velocity gained since the last update, cancelling the spin a
        // collision added.
        m_subStepAccumulators.accumulateSubStepDeltaV( ZERO, -removeSpin );
            
        Vector3 posImpulse = ZERO;
        for( int i=0; i<m_context.m_postPhysicsContactInfo.m_numVehicleContacts; i++ )
        {
            VehicleContactData vehContact = m_context.m_postPhysicsContactInfo.m_vehicleContactData[i];
            
            // this character's parameters
            GameDesign.GDVehicleObject gdChar = vehContact.m_vehicleObject;
            // Push tuning comes from the other vehicle's handling asset, so a heavier-tuned
            // opponent shoves harder.
            VehicleHandlingAsset.collisionClass collParams = gdChar.VehiclePhysics.VehicleSimulatonContext.m_handlingAsset.collision;

            // push impulse
            Vector3 b_to_a_unit = vehContact.m_vehicleVelocity.normalized;
            float signed_rel_vel_along_normal = Vector3.Dot( vehContact.m_relativeVelocity, vehContact.m_normal );
            float signed_rel_vel_along_b_to_a = Vector3.Dot( vehContact.m_relativeVelocity, b_to_a_unit );
            
            bool penetrating = signed_rel_vel_along_normal < 0.1f;
            bool frontHit = signed_rel_vel_along_b_to_a >= 0.0f;

            // Contacts that are penetrating, or that are not struck from the front, fall back to
            // the minimum push speed.
            if( penetrating == true || frontHit == false )
			{
				signed_rel_vel_along_b_to_a = 0.0f;
			}

            // InverseLerp clamps to 0 to 1, so the push stays between the configured minimum and
            // maximum.
            float velocityTween = Mathf.InverseLerp( (float)collParams.VehicleToVehicleMinPushSpeed, (float)collParams.VehicleToVehicleMaxPushSpeed, signed_rel_vel_along_b_to_a );
            float magnitude = Mathf.Lerp( (float)collParams.VehicleToVehicleMinPush, (float)collParams.VehicleToVehicleMaxPush, velocityTween );

            Vector3 shoveDirection = vehContact.m_normal;
            // The shove is horizontal only. A contact normal that is nearly vertical normalizes to
            // zero and gives no push.
            shoveDirection.y = 0.0f;
            shoveDirection.Normalize();
            
            posImpulse += shoveDirection * magnitude;
        }

        // The summed push from several contacts is capped at a length of 40.
        float maxTol = 40.0f;
        if( posImpulse.sqrMagnitude > maxTol * maxTol )
        {
            posImpulse = posImpulse.normalized * maxTol;
        }

        Vector3 posDelt = ZERO;
        Vector3 posDeltTorque = ZERO;
        m_simulatedBodyState.getDeltaVelocityForImpulse( ref posDelt, ref posDeltTorque, ref posImpulse, ref ZERO );

        // Only the linear change is used, so pushes never add spin.
        m_subStepAccumulators.accumulateSubStepDeltaV( ref posDelt, ref ZERO );
    }

    #endregion
}
