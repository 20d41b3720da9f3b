using UnityEngine;
using Engine;

/// <summary>
/// Drive-train model: averages driving wheel spin into one drive shaft, derives RPM from it,
/// applies engine torque against wheel traction and braking, then locks driving wheels back to the
/// shaft speed.
/// </summary>
public class VehiclePhysicsEngine
{
    // engine properties

    // these properties don't change
    // variables to cache some stuff
    private float m_currentRPM;
    private float m_currentRPMTween;
    private float m_totalTractionForce;
    private float m_wheelRadius;
    private float m_gearing;
    private float m_efficiency;
    private float m_wheelInertia;
    private float m_ooNumDrivingWheels;
    private float m_throttle;
    private float m_brake;
    private float m_handbrake;
    private bool m_handbraking;

    private float m_driveShaftAngularVelocity;
    private bool m_rpmLimitHit;
    private bool m_idling;

    private float m_tractionConstant;
    private float m_tractionLimit;
    private float m_torqueRatio;
    private float m_theoreticalTopSpeed;

    private VehicleSimulationState m_simulationState;

    // values relating to game state

    public float m_slipRatio;
    VehiclePhysicsConfigurationData m_vehicleConfig;

    /// <summary>
    /// Converts rad/s to RPM; e.g. a shaft at 100 rad/s with gearing 3 gives about 2865 RPM.
    /// </summary>
    readonly float ConvertToRPM = 9.549296f; // 60 / (2 * pi)

	public VehiclePhysicsEngine(VehiclePhysicsConfigurationData vehicleConfig)
    {
        m_currentRPM = 0.0f;
        m_slipRatio = 0.0f;
        m_vehicleConfig = vehicleConfig;

        Reset();
	}

    public float RPM
    {
        get { return m_currentRPM; }
    }

    public float RPMTween
    {
        get { return m_currentRPMTween; }
    }

    public float TotalTractionForce
    {
        get { return m_totalTractionForce; }
    }

    public float SlipRatio
    {
        get { return m_slipRatio; }
    }

    public float TorqueRatio
    {
        get { return m_torqueRatio; }
    }

    public float TheoreticalTopSpeed
    {
        get { return m_theoreticalTopSpeed; }
    }

    public void Reset()
    {
        m_throttle = 0;
        m_brake = 0;
        m_handbrake = 0;
        m_handbraking = false;
        m_totalTractionForce = 0.0f;
        m_slipRatio = 0.0f;
        m_currentRPM = 0.0f;
        // Starts at 1 rather than 0 so anything dividing by it before the first update does not
        // divide by zero.
        m_theoreticalTopSpeed = 1.0f;
    }

    public float GetTorqueForRPM(float rpmTween)
    {
        // Torque falls linearly with normalised RPM, from full max power at tween 0 to a quarter
        // of it at tween 1; e.g. power 400 at tween 0.5 gives 250.
        float torqueForRPM = m_vehicleConfig.m_maxPower - (m_vehicleConfig.m_maxPower * 0.75f * rpmTween);
        return torqueForRPM;
    }

    private void InitialiseInternalState(VehicleSimulationState simulationState)
    {
        // cache the stuff we need during engine update
        m_simulationState = simulationState;

        m_wheelRadius = m_vehicleConfig.m_wheelRadius;
        m_gearing = m_vehicleConfig.m_gearing;
        m_efficiency = m_vehicleConfig.m_efficiency;
        m_wheelInertia = m_vehicleConfig.m_wheelInertia;

        // Divides by the driving wheel count; zero driving wheels gives infinity, which then
        // spreads through shaft speed and RPM.
        m_ooNumDrivingWheels = 1.0f / m_simulationState.m_numDrivingWheels;

        m_throttle = m_simulationState.m_simulator.Context.m_controlInput.m_throttle;
        m_brake = m_simulationState.m_simulator.Context.m_controlInput.m_brake;
        // Brake past half travel cancels throttle so both are never applied together in forward
        // gear.
        if (m_brake > 0.5f)
        {
            m_throttle = 0.0f;
        }
        m_handbrake = m_simulationState.m_simulator.Context.m_controlInput.m_handBrake;
        m_handbraking = m_handbrake > 0.0f;

        m_tractionConstant = m_vehicleConfig.m_tractionConstant;
        m_tractionLimit = m_vehicleConfig.m_tractionLimit;

        // need to reset this because it's an output
        m_totalTractionForce = 0.0f;

        // debug statistics we want to output
        m_slipRatio = 0.0f;
    }

    /// <summary>
    /// Per-step entry: recaches config and input first, so gearing and throttle changes from
    /// reverse only last for this step.
    /// </summary>
    public void UpdateDriveForceAndRPM(VehicleSimulationState simulationState, float timeStep)
    {
        InitialiseInternalState(simulationState);

        if (m_simulationState.m_simulator.Context.m_reverseEngaged)
        {
            SelectReverse();
        }
        // Top speed from max RPM; e.g. 6000 RPM, gearing 3, radius 0.35 gives 6000 / 28.65 * 0.35,
        // about 73.3.
        m_theoreticalTopSpeed = m_vehicleConfig.m_maxRPM / (m_gearing * ConvertToRPM) * m_wheelRadius;

        UpdateDriveShaftAngularVelocity(m_simulationState);
        UpdateRPM();

        // pitch based on normalised RPM
        m_currentRPMTween = Mathf.Clamp01(m_currentRPM / m_vehicleConfig.m_maxRPM);

		float torque = GetTorqueForRPM(m_currentRPMTween);
        if(m_rpmLimitHit)
        {
            // Halving torque at the limiter lets the shaft clamp hold without fully cutting drive.
            torque *= 0.5f;
        }

        float driveTorque = torque * Mathf.Clamp01(m_throttle);

        // Engine torque is computed before the wheel loop but applied only after every wheel's
        // traction and brake force is known.
        float engineTorque = driveTorque * m_gearing * m_efficiency;

        for (int i = 0; i < 4; ++i)
        {
            VehiclePhysicsWheel thisWheel = m_simulationState.m_wheels[i];
            CalculateTorquePerWheel(thisWheel, timeStep);
        }

        // apply net torques on wheels! D:
        UpdateDriveShaftVelocityWithNetTorque(engineTorque, timeStep);
    }

    void SelectReverse()
    {
        // don't want to be going backwards too quickly
        m_gearing *= -1.2f;
        float temp = m_throttle;
        m_throttle = m_brake;
        m_brake = temp;
    }

    void UpdateDriveShaftAngularVelocity(VehicleSimulationState simulationState)
    {
        m_driveShaftAngularVelocity = 0;

        for (int i = 0; i < 4; ++i)
        {
            VehiclePhysicsWheel thisWheel = simulationState.m_wheels[i];

            if (simulationState.m_simulator.Context.m_externalSpeedApplied)
            {
                // External speed overwrites every wheel's axle spin before averaging, so the shaft
                // follows it instead of the simulation.
                thisWheel.m_axleAngularVelocity = simulationState.m_simulator.Context.m_externalSpeed / m_wheelRadius;
            }

            if (thisWheel.IsDrivingWheel())
            {
                m_driveShaftAngularVelocity += thisWheel.m_axleAngularVelocity;
            }
        }
        m_driveShaftAngularVelocity *= m_ooNumDrivingWheels;
    }

	void UpdateRPM()
    {
        m_currentRPM = m_driveShaftAngularVelocity * m_gearing * ConvertToRPM;
        m_idling = false;
        m_rpmLimitHit = false;

        // If we're over or under, reflect back to equalibrium velocity
		if (m_currentRPM > m_vehicleConfig.m_maxRPM)
		{
            m_rpmLimitHit = true;

	        // Clamping also rewrites shaft speed so RPM and shaft stay consistent; both directions
	        // set the limiter flag.
	        m_currentRPM = m_vehicleConfig.m_maxRPM;
            m_driveShaftAngularVelocity = m_currentRPM / (m_gearing * ConvertToRPM);
        }
        else if (m_currentRPM < -m_vehicleConfig.m_maxRPM)
		{
            m_rpmLimitHit = true;

	        m_currentRPM = -m_vehicleConfig.m_maxRPM;
            m_driveShaftAngularVelocity = m_currentRPM / (m_gearing * ConvertToRPM);
        }
	}

    void CalculateTorquePerWheel(VehiclePhysicsWheel thisWheel, float timeStep)
    {
        thisWheel.m_tractionForce = 0.0f;
        thisWheel.m_brakeForce = 0.0f;

        // Airborne wheels keep zero traction and brake force and add nothing to the total.
        if (!thisWheel.m_onGround) 
        {
            return;
        }

        // default the angular velocity of the wheel
        // NOTE: we're using the direction of movement to determine the axle slip; is this going to react badly with engine braking? 
        // NOTE: (more generally when zoomy)
        Vector3 forward = MatrixHelper.GetForward3(ref thisWheel.m_worldTransform);

		Vector3 distance = thisWheel.getDistanceTravelled();

		//NOTE: RAMP DRIVING
		//NOTE: RAMP DRIVING
		//NOTE: RAMP DRIVING

		//subtract the movingPlatformVelocity to avoid Wheelspin

		if(thisWheel.m_onMovingPlatform )
		{
			Vector3 movingPlatformVelocityAtWheel = thisWheel.m_movingPlatform.GetVeclocityAtPoint(MatrixHelper.GetPosition(ref thisWheel.m_worldTransform));

			// Removing platform motion keeps a wheel resting on a moving platform from registering
			// wheelspin.
			distance -= movingPlatformVelocityAtWheel * timeStep;
		}

		//NOTE: END RAMP DRIVING
		//NOTE: END RAMP DRIVING
		//NOTE: END RAMP DRIVING

        // angular velocity.. since we travelled in a straight line and slip takes care of other low speed snaps
        float planarMovement = Vector3.Dot(distance, forward);
        // Divides by timeStep, so a zero step gives infinity or NaN here.
        float planarVelocity = planarMovement / timeStep;

        // this might be a bit wobbly at low speeds, sometimes the components are flipping like crazy
		if ( !thisWheel.IsDrivingWheel() )
        {
            // Non-driving wheels just roll at ground speed; driving wheels keep the shaft speed
            // from the previous step.
            thisWheel.m_axleAngularVelocity = planarVelocity / m_wheelRadius;
        }
        else if (m_idling && m_throttle == 0.0f && m_brake == 0.0f)
        {
            // mark as idling
            thisWheel.m_axleAngularVelocity = 0.5f * (planarVelocity / m_wheelRadius);
        }
        
        // work out the velocity of the wheel in the forwards direction
        float linearVelocity = thisWheel.m_axleAngularVelocity * m_wheelRadius;

        // we need to account for the fact that velocities are never going to be quite
        // the same no matter what you do, so you've got to find the slip in one direction,
        //  to stop the forces pulling the chassis in the wrong direction
        float timeStepLinearVelocity = timeStep * linearVelocity;

        // force doesn't equal force, it equals torque over wheel radius

        // only do traction on driving wheels (so check we are a driving wheel)

        // calculate traction
        if (thisWheel.IsDrivingWheel())
        {
            float slip = 0.0f;

            // basically, if we're accelerating, we need to overcompensate for the slip and vice verse for braking
            // (or the wheel/bike speed will trail when we brake, or warp ahead of the bike when we accelerate)
            float denom1 = Mathf.Abs(timeStepLinearVelocity) + 1.0f;
            float denom2 = Mathf.Abs(planarMovement) + 1.0f;

            if (denom2 > denom1)
            {
                slip = -((planarMovement - timeStepLinearVelocity) / denom2);
            }
            else
            {
                slip = (timeStepLinearVelocity - planarMovement) / denom1;
            }

            // calculate traction we apply to the chassis through teh wheels
            float tractionForce = 0.0f;

            // the more slip, the harder we're turning the wheel to reduce it, 
            // with some constant strength (tuning needed)

            tractionForce = slip;
            tractionForce *= m_tractionConstant;

            // increase slip of (only) driving wheels for miscellaneous reasons
            m_slipRatio += slip * m_ooNumDrivingWheels;

            // limit traction
            thisWheel.m_tractionForce = Mathf.Clamp(tractionForce, -m_tractionLimit, m_tractionLimit);
        }


        // calculate brake forces
        // work out the force applied to the chassis
        // limit the brakes to be less than the traction (or you'll jsut do a wheelie)

        float tempBrakeForce = 0.0f;

        if (m_brake > 0.0f || m_handbraking)
        {
            // find scaling on brake force
            float brakingMultipler = VehicleSimulator.GetBrakingForce(planarVelocity, timeStep, 0.3f, 0.3f);

            // Basic 'rear wheel and front wheel brake bias' system
            float brakeRearFrontBalance = m_vehicleConfig.m_brakingRearFrontBalance;
            float permanentBrakeStrength = m_brake * m_vehicleConfig.m_brakingStrength * brakingMultipler;

            if (thisWheel.IsRearWheel)
            {
                if (m_handbraking)
                {
                    // Handbrake replaces normal braking on rear wheels and ignores the brake pedal
                    // amount and balance.
                    tempBrakeForce = m_vehicleConfig.m_handbrakeBrakeStrength * brakingMultipler;
                }
                else
                {
                    tempBrakeForce = (1.0f - brakeRearFrontBalance) * permanentBrakeStrength;
                }
            }
            else
            {
                tempBrakeForce = brakeRearFrontBalance * permanentBrakeStrength;
            }
        }

        // limit brakes
        thisWheel.m_brakeForce = Mathf.Clamp(tempBrakeForce, -m_tractionLimit, m_tractionLimit);
        m_totalTractionForce += thisWheel.m_tractionForce + thisWheel.m_brakeForce;
    }

    void UpdateDriveShaftVelocityWithNetTorque(float driveTorque, float timeStep)
    {
        // drive torque joint reaction is the same as the force, because we're basically applying the same forces
        float finalReactionTorque = driveTorque;
        float finalDiaggTorque = driveTorque;

        for (int i = 0; i < 4; ++i)
        {
            VehiclePhysicsWheel thisWheel = m_simulationState.m_wheels[i];

            // default to 0
            float reactionTorque = 0.0f;
            float diaggTorque = 0.0f;

            // if we have traction, there is torque on the wheel
            if (thisWheel.IsDrivingWheel())
            {
                // Brake force is added against traction so braking slows the shared shaft;
                // non-driving wheels never feed torque back.
                reactionTorque = (-thisWheel.m_tractionForce + thisWheel.m_brakeForce) * m_wheelRadius;
                diaggTorque = (-thisWheel.m_tractionForce) * m_wheelRadius;
            }

            // sum the reactionTorque for all wheels
            finalReactionTorque += reactionTorque;
            finalDiaggTorque += diaggTorque;
        }
        // calculate the angular acceleration imparted by the torques
        float driveShaftInertia = m_wheelInertia * m_simulationState.m_numDrivingWheels;
        float angAccel = finalReactionTorque / driveShaftInertia;

        // update the speed
        m_driveShaftAngularVelocity += angAccel * timeStep;

        if (Mathf.Abs(driveTorque) > Mathf.Epsilon)
        {
            // Share of drive torque not cancelled by traction reaction; zero when no drive torque
            // to avoid dividing by zero.
            m_torqueRatio = 1.0f - (finalDiaggTorque / driveTorque);
        }
        else
        {
            m_torqueRatio = 0.0f;
        }

        // internal friction
        float internalFriction = Mathf.Lerp(m_vehicleConfig.m_internalFriction, 0.0f, m_throttle);
        m_driveShaftAngularVelocity *= 1.0f - internalFriction;

        for (int i = 0; i < 4; ++i)
        {
            VehiclePhysicsWheel wheel = m_simulationState.m_wheels[i];

            // driving wheel shaft is locked
            if (wheel.IsDrivingWheel())
            {
                // All driving wheels share one locked shaft speed, so there is no differential
                // between them.
                wheel.m_axleAngularVelocity = m_driveShaftAngularVelocity;
            }
        }
    }
}
