/*
 * Holds one vehicle's simulation inputs and configuration, and refreshes them each step through
 * UpdateContext. That method first updates reverse engagement using the control input left over
 * from the previous step. It then rebuilds both configurations from the handling asset and reads
 * fresh player or AI input into m_controlInput through UpdateStandardSteering. Last, it applies
 * vehicle modifications to m_vehicleConfig only. Wheels read m_controlInput,
 * m_controlInputPerWheel and m_reverseEngaged from here.
 */
using UnityEngine;

public class VehicleSimulationContext
{
	public bool m_animateToTarget;

	public GameDesign.AnimationParams m_animationParams;

	public bool m_disableDrive;

	public bool m_disableGrip;

	public float m_boostValue;

	public bool m_allowFlipping;

	public bool m_useManualRecovery;

	public bool m_isManuallyRecovering;

	public float m_reverseTimer;

	public bool m_reverseEngaged;

	/// <summary>
	/// Auto quick-turn state: the timer, whether it is running, and the forward direction when it
	/// started.
	/// </summary>
	public float m_autoQuickTurnTimer;

	public bool m_autoQuickTurnEngaged;

	public Vector3 m_quickTurnInitialForward;

	public bool m_externalSpeedApplied;

	public float m_externalSpeed;

	public float m_vehicleCollisionCooldownTimer;

	public VehicleControlInput m_controlInput;

	public VehiclePhysicsConfigurationData m_vehicleConfig;

	public VehicleHandlingAsset m_handlingAsset;

	public GameDesign.GDVehiclePhysicsComponent m_vehiclePhysics;

	public PostPhysicsCollisionData m_postPhysicsContactInfo = new PostPhysicsCollisionData();

	/// <summary>
	/// Rebuilt from the handling asset every update but never modified, unlike m_vehicleConfig.
	/// </summary>
	public VehiclePhysicsConfigurationData m_vehicleBluePrintConfig = new VehiclePhysicsConfigurationData();

	/// <summary>
	/// One input per wheel, indexed by the wheel's fixing point value.
	/// </summary>
	public VehicleControlInput[] m_controlInputPerWheel = new VehicleControlInput[4];

	public VehicleSimulationContext(VehicleHandlingAsset handlingAsset, GameDesign.GDVehiclePhysicsComponent vehiclePhysics)
	{
		m_vehicleConfig = new VehiclePhysicsConfigurationData();
		m_controlInput = new VehicleControlInput();
		m_handlingAsset = handlingAsset;
		m_vehiclePhysics = vehiclePhysics;
		for (int i = 0; i < 4; i++)
		{
			m_controlInputPerWheel[i] = new VehicleControlInput();
		}
	}

	/// <summary>
	/// Returns false whatever m_allowFlipping holds; getUseManualRecovery likewise ignores its
	/// field.
	/// </summary>
	public bool getAllowFlipping()
	{
		return false;
	}

	public bool getUseManualRecovery()
	{
		return false;
	}

	private void ResetInput()
	{
		m_controlInput.Reset();
		for (int i = 0; i < 4; i++)
		{
			m_controlInputPerWheel[i].Reset();
		}
	}

	private void UpdateStandardSteering(BodyState bodyState)
	{
		// Input is cleared first, so each early return below leaves the vehicle with neutral
		// controls.
		m_controlInput.Reset();
		if (m_vehiclePhysics.Vehicle == null || !m_vehiclePhysics.IsLocallyControlled || !m_vehiclePhysics.Vehicle.IsDrivable)
		{
			return;
		}
		Engine.VehicleInputTransformer vehicleInput = m_vehiclePhysics.Vehicle.Entrant.getVehicleInput();
		if (vehicleInput == null)
		{
			return;
		}
		GameDesign.GDVehicleAIComponent vehicleAI = m_vehiclePhysics.Vehicle.VehicleAI;
		if (vehicleAI == null)
		{
			return;
		}
		// AI values are written into the shared input transformer, so they replace the standard
		// inputs read just after.
		if (vehicleAI.AILogic != null && vehicleAI.IsAIControlled)
		{
			vehicleInput.m_standardThrottle = vehicleAI.AILogic.Throttle;
			vehicleInput.m_standardSteering = 0f - vehicleAI.AILogic.Steering;
			vehicleInput.m_standardBrake = vehicleAI.AILogic.Brake;
		}
		m_controlInput.m_throttle = vehicleInput.m_standardThrottle;
		m_controlInput.m_brake = vehicleInput.m_standardBrake;
		m_controlInput.m_handBrake = vehicleInput.m_standardHandBrake;
		m_controlInput.m_steering = 0f - vehicleInput.m_standardSteering;
		m_controlInput.m_inAirSteering = 0f - vehicleInput.m_standardSteering;
		float quickTurnMaxTime = 1f;
		float steeringAmount = Mathf.Abs(m_controlInput.m_steering);
		if (steeringAmount > 0.01f)
		{
			float rpmTween = m_vehiclePhysics.VehicleSimulator.getRPMTween();
			// Steering while coasting at high revs, and not reversing, starts a quick turn and
			// records the current forward direction.
			if (rpmTween > 0.5f && !m_reverseEngaged)
			{
				if (m_controlInput.m_throttle < 0.1f && !m_autoQuickTurnEngaged)
				{
					m_autoQuickTurnTimer = 0f;
					m_autoQuickTurnEngaged = true;
					m_quickTurnInitialForward = Engine.MatrixHelper.GetForward3(ref bodyState.m_currentTransform4x4);
				}
			}
			else if (m_controlInput.m_throttle < 0.1f && m_controlInput.m_brake < 0.1f || (m_controlInput.m_throttle > 0f && m_controlInput.m_brake > 0f))
			{
				// Low-speed assist toward LowSpeedForwardSpeed, for example 5: at speed 3 with
				// steering 0.5, throttle becomes 1.0, and at speed 7 the brake becomes 1.0. Values
				// can exceed 1.
				float speedShortfall = m_vehicleConfig.LowSpeedForwardSpeed - bodyState.m_currentHorizontalSpeed;
				m_reverseEngaged = false;
				if (speedShortfall > 0f)
				{
					m_controlInput.m_throttle = steeringAmount * speedShortfall;
					m_controlInput.m_brake = 0f;
				}
				else
				{
					m_controlInput.m_throttle = 0f;
					m_controlInput.m_brake = steeringAmount * (0f - speedShortfall);
				}
			}
		}
		// Any real pedal input cancels a quick turn.
		if (m_controlInput.m_throttle > 0.1f || m_controlInput.m_brake > 0.1f)
		{
			m_autoQuickTurnEngaged = false;
		}
		if (!m_autoQuickTurnEngaged)
		{
			return;
		}
		// Advances by Engine.GameTime.DeltaTime, not the physics timeStep.
		m_autoQuickTurnTimer += Engine.GameTime.DeltaTime;
		float forwardDot = Vector3.Dot(m_quickTurnInitialForward, Engine.MatrixHelper.GetForward3(ref bodyState.m_currentTransform4x4));
		// Ends after one second, or once the heading has swung past about 154 degrees (dot below
		// -0.9).
		if (m_autoQuickTurnTimer > quickTurnMaxTime || forwardDot < -0.9f)
		{
			m_autoQuickTurnEngaged = false;
		}
		else
		{
			m_controlInput.m_throttle = 0.25f;
			m_controlInput.m_brake = 0f;
			// Full handbrake until the car has turned 90 degrees, then it eases toward 0.1 as the
			// dot falls to -0.9.
			if (forwardDot > 0f)
			{
				m_controlInput.m_handBrake = 1f;
			}
			else
			{
				m_controlInput.m_handBrake = 1f + forwardDot;
			}
		}
	}

	public void UpdateContext(float timeStep, BodyState bodyState)
	{
		if (m_vehiclePhysics.Vehicle != null && m_vehiclePhysics.Vehicle.Modifications != null && m_vehiclePhysics.Vehicle.Modifications.IsEnabled(GameDesign.GDModification.DisableVehicleReverse))
		{
			m_reverseEngaged = false;
		}
		else
		{
			float rpm = m_vehiclePhysics.VehicleSimulator.getRPM();
			// Runs before UpdateStandardSteering, so these checks see last step's input. The
			// forced 0.25 quick-turn throttle therefore also disengages reverse on the following
			// step.
			if (m_controlInput.m_handBrake == 0f && m_controlInput.m_brake > 0f && (bodyState.m_currentHorizontalSpeed <= 5f || rpm <= 600f))
			{
				m_reverseEngaged = true;
			}
			if (m_controlInput.m_throttle > 0.1f || m_controlInput.m_brake < 0.1f)
			{
				m_reverseEngaged = false;
			}
		}
		// Both configurations are rebuilt from the asset every step, so modification effects never
		// build up.
		VehiclePhysicsConfigurationData.UpdateConfigFromHandlingAsset(m_vehicleConfig, m_handlingAsset);
		VehiclePhysicsConfigurationData.UpdateConfigFromHandlingAsset(m_vehicleBluePrintConfig, m_handlingAsset);
		UpdateStandardSteering(bodyState);
		if (m_vehiclePhysics.Vehicle != null)
		{
			GameDesign.GDModificationComponent modifications = m_vehiclePhysics.Vehicle.Modifications;
			VehiclePhysicsConfigurationData.ApplyModifications(m_vehicleConfig, modifications);
		}
	}
}
