/*
 * Builds the per-frame physics picture of a four-wheeled vehicle: the body state from the
 * rigidbody, each wheel's position and ground contact, an averaged ground plane, and a driving
 * state such as driving, jumping or crashed. determineCurrentState runs these steps in a fixed
 * order, because the ground plane needs every wheel's ground query and the driving state needs the
 * wheel counts and the ground plane. The simulator supplies the configuration and handling data,
 * and each wheel is initialised with this object and reads the shared BodyState. The time spent in
 * the current driving state carries across calls and restarts at zero whenever the state changes.
 */
using UnityEngine;

public class VehicleSimulationState
{
	/// <summary>
	/// Creates the four wheels in array order and passes each index as its fixing point, so array
	/// slot i and the wheel's fixing point agree.
	/// </summary>
	public VehicleSimulationState(VehicleSimulator simulator)
	{
		this.m_simulator = simulator;
		this.m_bodyState = new BodyState();
		this.m_groundInfo = new GroundInfo();
		this.m_wheels = new VehiclePhysicsWheel[4];
		for (int i = 0; i < 4; i++)
		{
			this.m_wheels[i] = new VehiclePhysicsWheel();
			this.m_wheels[i].initialise(this, (VehicleEnum.eVehiclePhysicsFixingPoint)i);
		}
	}

	public VehicleSimulator m_simulator { get; private set; }

	private VehiclePhysicsConfigurationData getVehicleConfig()
	{
		return this.m_simulator.getVehicleConfig();
	}

	private VehicleHandlingAsset getVehicleHandlingAsset()
	{
		return this.m_simulator.getVehicleHandlingAsset();
	}

	/// <summary>
	/// With Unity's default gravity y of -9.81, an extra gravity of 2 gives -11.81, a stronger
	/// downward pull.
	/// </summary>
	public float getLocalGravity()
	{
		return Physics.gravity.y - this.getVehicleConfig().m_ExtraGravity;
	}

	/// <summary>
	/// Clears the per-frame ground results and defaults the driving state to high jump with zero
	/// time, so the counts in determineCurrentState start from zero on each call.
	/// </summary>
	public void resetGroundState()
	{
		this.m_isOnGround = false;
		this.m_numWheelsOnGround = 0;
		this.m_numWheelsNearGround = 0;
		this.m_groundInfo.reset();
		this.m_rotationRequired = Vector3.zero;
		this.m_vehicleDrivingState = VehicleEnum.VehicleDrivingState.eVDS_HIGH_JUMP;
		this.m_timeInDrivingState = 0f;
	}

	public void determineCurrentState(float timeSinceLastFrame, VehicleSimulationContext context, Rigidbody rigidbody, bool wasReset)
	{
		VehiclePhysicsConfigurationData vehicleConfig = this.getVehicleConfig();
		this.m_bodyState.m_lowSpeedThreshold = vehicleConfig.LowSpeedThreshold;
		this.m_bodyState.updateFromRigidBody(rigidbody, wasReset);
		// The wheel offsets are rebuilt from the handling asset on every call, before any wheel is
		// updated.
		this.setUpWheelBase();
		// Both values are saved here because resetGroundState overwrites them with high jump and
		// zero.
		VehicleEnum.VehicleDrivingState previousDrivingState = this.m_vehicleDrivingState;
		float previousTimeInDrivingState = this.m_timeInDrivingState;
		this.resetGroundState();
		// Each driven axle adds two wheels, so the count is 0, 2 or 4.
		this.m_numDrivingWheels = 0;
		if (this.getVehicleConfig().m_FrontWheelDrive)
		{
			this.m_numDrivingWheels += 2;
		}
		if (this.getVehicleConfig().m_RearWheelDrive)
		{
			this.m_numDrivingWheels += 2;
		}
		Vector3 accumulatedNormal = Vector3.zero;
		int numWheelsOnPlatform = 0;
		GameDesign.GDMovingPlatform movingPlatform = null;
		for (int i = 0; i < 4; i++)
		{
			VehiclePhysicsWheel vehiclePhysicsWheel = this.m_wheels[i];
			vehiclePhysicsWheel.m_vehicleConfig = this.getVehicleConfig();
			// Each wheel moves and steers first, then queries the ground from its new position.
			vehiclePhysicsWheel.updatePositionAndSteering(timeSinceLastFrame, this.m_bodyState);
			vehiclePhysicsWheel.findGround(timeSinceLastFrame, this.m_bodyState);
			if (vehiclePhysicsWheel.m_onGround)
			{
				this.m_numWheelsOnGround++;
				this.m_isOnGround = true;
			}
			// Only near-ground wheels feed the summed ground position and normal, and on-ground
			// wheels are counted separately above.
			if (vehiclePhysicsWheel.m_nearGround)
			{
				this.m_groundInfo.m_pos += vehiclePhysicsWheel.getGroundPos();
				accumulatedNormal += vehiclePhysicsWheel.getGroundNormal();
				this.m_numWheelsNearGround++;
			}
			if (vehiclePhysicsWheel.m_onMovingPlatform)
			{
				numWheelsOnPlatform++;
				movingPlatform = vehiclePhysicsWheel.m_movingPlatform;
			}
		}
		// The body follows a moving platform only when at least three wheels are on one, and with
		// several such wheels the last one in array order picks the platform.
		this.m_bodyState.SetRelativeToMovingPlatform(null);
		if (numWheelsOnPlatform > 2)
		{
			this.m_bodyState.SetRelativeToMovingPlatform(movingPlatform);
		}
		// The ground plane comes first because the state checks read m_groundInfo.m_bValid.
		this.determineSourceGroundState(accumulatedNormal);
		this.determineSourceVehicleState(context);
		// A state change restarts the timer at zero; otherwise it grows by this frame's time, e.g.
		// 0.5 plus 0.02 gives 0.52.
		if (previousDrivingState != this.m_vehicleDrivingState)
		{
			this.m_timeInDrivingState = 0f;
			return;
		}
		this.m_timeInDrivingState = previousTimeInDrivingState + timeSinceLastFrame;
	}

	private void setUpWheelBase()
	{
		// The handling asset gives one attachment point per axle, and negating x gives the other
		// side, e.g. a front x of 0.8 puts wheel 0 at -0.8 and wheel 1 at 0.8.
		Vector3 frontAttachment = this.getVehicleHandlingAsset().suspensionFront.AttachmentPoint.Value;
		Vector3 rearAttachment = this.getVehicleHandlingAsset().suspensionRear.AttachmentPoint.Value;
		this.m_wheels[0].setOffset(new Vector3(-frontAttachment[0], frontAttachment[1], frontAttachment[2]));
		this.m_wheels[1].setOffset(new Vector3(frontAttachment[0], frontAttachment[1], frontAttachment[2]));
		this.m_wheels[2].setOffset(new Vector3(-rearAttachment[0], rearAttachment[1], rearAttachment[2]));
		this.m_wheels[3].setOffset(new Vector3(rearAttachment[0], rearAttachment[1], rearAttachment[2]));
	}

	private void determineSourceGroundState(Vector3 accumulatedGroundNormal)
	{
		// At least two near-ground wheels are needed to build a plane; otherwise m_groundInfo
		// stays as reset left it.
		if (this.m_numWheelsNearGround > 1)
		{
			Vector3 avrgNormal = accumulatedGroundNormal.normalized;
			this.m_groundInfo.m_bValid = true;
			// m_pos holds the sum of the near-ground positions, so this division turns it into
			// their mean.
			this.m_groundInfo.m_pos /= (float)this.m_numWheelsNearGround;
			this.determineSourceGroundPlane(avrgNormal);
			this.m_groundInfo.generateGroundPlane();
		}
	}

	private void determineSourceVehicleState(VehicleSimulationContext context)
	{
		// Driving is the default, and the branches below only override it.
		this.m_vehicleDrivingState = VehicleEnum.VehicleDrivingState.eVDS_DRIVING;
		// This branch covers a slow vehicle with two or three wheels on the ground: terrain
		// contact points to a possible crash, and no contact points to a flipped or airborne body.
		if (this.m_bodyState.m_currentHorizontalSpeed < 5f && this.m_numWheelsOnGround < 4 && this.m_numWheelsOnGround > 1)
		{
			if (context.m_postPhysicsContactInfo.m_numTerrainContacts > 0)
			{
				// A contact normal with y above 0.7 counts as floor-like, and the Vector3 becomes
				// a Vector4 with w set to 0, so only the xyz of the body's up column matter; a dot
				// of 0.85 is below 0.9 and crashes, while 0.95 keeps driving.
				if (context.m_postPhysicsContactInfo.m_avrgTerrainContactNormal[1] > 0.7f)
				{
					float upDot = Vector4.Dot(context.m_postPhysicsContactInfo.m_avrgTerrainContactNormal, this.m_bodyState.m_currentTransform4x4.GetColumn(1));
					if (upDot < 0.9f)
					{
						this.m_vehicleDrivingState = VehicleEnum.VehicleDrivingState.eVDS_CRASHED;
					}
				}
				else
				{
					// A steep or downward-facing terrain contact while slow and partly grounded
					// counts as a crash.
					this.m_vehicleDrivingState = VehicleEnum.VehicleDrivingState.eVDS_CRASHED;
				}
			}
			else if (context.getAllowFlipping() && this.m_bodyState.m_currentTransform4x4.GetColumn(1).y < 0f)
			{
				// Flipping is allowed and the body's up axis points downward, so the vehicle is in
				// a crashed jump.
				this.m_vehicleDrivingState = VehicleEnum.VehicleDrivingState.eVDS_CRASHED_JUMP;
			}
			else if (this.m_numWheelsNearGround == 0)
			{
				// With no wheel near the ground, the vehicle is treated as airborne.
				this.m_vehicleDrivingState = VehicleEnum.VehicleDrivingState.eVDS_HIGH_JUMP;
			}
		}
		else if (this.m_numWheelsNearGround > 1)
		{
			// This is reached when the slow, partly grounded test fails; exactly two near-ground
			// wheels together with a terrain contact counts as a crash.
			if (this.m_numWheelsNearGround < 3 && context.m_postPhysicsContactInfo.m_numTerrainContacts > 0)
			{
				this.m_vehicleDrivingState = VehicleEnum.VehicleDrivingState.eVDS_CRASHED;
			}
			else if (this.m_numWheelsOnGround == 0 && this.m_groundInfo.m_bValid && this.m_bodyState.m_currentSpeedTween > 0.1f)
			{
				// The vehicle is near the ground with a valid plane but has no wheel touching and
				// some speed, which gives a low jump; otherwise driving stands.
				this.m_vehicleDrivingState = VehicleEnum.VehicleDrivingState.eVDS_LOW_JUMP;
			}
		}
		else if (context.m_postPhysicsContactInfo.m_numTerrainContacts == 0)
		{
			// With zero or one near-ground wheel and no terrain contact the vehicle is airborne: a
			// crashed jump when flipped and flipping is allowed, otherwise a high jump.
			if (context.getAllowFlipping() && this.m_bodyState.m_currentTransform4x4.GetColumn(1).y < 0f)
			{
				this.m_vehicleDrivingState = VehicleEnum.VehicleDrivingState.eVDS_CRASHED_JUMP;
			}
			else
			{
				this.m_vehicleDrivingState = VehicleEnum.VehicleDrivingState.eVDS_HIGH_JUMP;
			}
		}
		else
		{
			// Zero or one near-ground wheel while touching terrain is a crash.
			this.m_vehicleDrivingState = VehicleEnum.VehicleDrivingState.eVDS_CRASHED;
		}
		Vector3 rotationRequired = Vector3.zero;
		// This result is only used by the manual recovery check below.
		VehicleSimulator.determineRotationRequired(out rotationRequired, this.m_groundInfo, this.m_bodyState);
		if (context.getUseManualRecovery() && this.m_vehicleDrivingState == VehicleEnum.VehicleDrivingState.eVDS_DRIVING)
		{
			for (int i = 0; i < 3; i++)
			{
				// Any axis that needs a quarter turn or more turns driving into crashed, e.g. 1.6
				// radians against pi/2, which is about 1.571.
				if (Mathf.Abs(rotationRequired[i]) >= Mathf.PI * 0.5f)
				{
					this.m_vehicleDrivingState = VehicleEnum.VehicleDrivingState.eVDS_CRASHED;
					break;
				}
			}
		}
	}

	private void determineSourceGroundPlane(Vector3 avrgNormal)
	{
		// Ground axes come from edges between adjacent near-ground wheels: the front and back
		// edges run from the left wheel to the right wheel, and the left and right edges run from
		// back to front.
		int numEdges = 0;
		Vector3 frontEdge = Vector3.zero;
		Vector3 backEdge = Vector3.zero;
		Vector3 leftEdge = Vector3.zero;
		Vector3 rightEdge = Vector3.zero;
		bool frontLeftNear = this.m_wheels[VehiclePhysicsFixingPoint.eVPFP_FrontLeft].m_nearGround;
		bool frontRightNear = this.m_wheels[VehiclePhysicsFixingPoint.eVPFP_FrontRight].m_nearGround;
		bool backLeftNear = this.m_wheels[VehiclePhysicsFixingPoint.eVPFP_BackLeft].m_nearGround;
		bool backRightNear = this.m_wheels[VehiclePhysicsFixingPoint.eVPFP_BackRight].m_nearGround;
		if (frontLeftNear)
		{
			if (frontRightNear)
			{
				frontEdge = -(this.m_wheels[VehiclePhysicsFixingPoint.eVPFP_FrontLeft].getGroundPos() - this.m_wheels[VehiclePhysicsFixingPoint.eVPFP_FrontRight].getGroundPos());
				numEdges++;
			}
			if (backLeftNear)
			{
				leftEdge = this.m_wheels[VehiclePhysicsFixingPoint.eVPFP_FrontLeft].getGroundPos() - this.m_wheels[VehiclePhysicsFixingPoint.eVPFP_BackLeft].getGroundPos();
				numEdges++;
			}
		}
		if (backRightNear)
		{
			if (backLeftNear)
			{
				backEdge = -(this.m_wheels[VehiclePhysicsFixingPoint.eVPFP_BackLeft].getGroundPos() - this.m_wheels[VehiclePhysicsFixingPoint.eVPFP_BackRight].getGroundPos());
				numEdges++;
			}
			if (frontRightNear)
			{
				rightEdge = this.m_wheels[VehiclePhysicsFixingPoint.eVPFP_FrontRight].getGroundPos() - this.m_wheels[VehiclePhysicsFixingPoint.eVPFP_BackRight].getGroundPos();
				numEdges++;
			}
		}
		// With two or more edges, forward and side are the normalized sums of the parallel edges
		// and are not made orthogonal here.
		Vector3 forward = (leftEdge + rightEdge).normalized;
		Vector3 side = (frontEdge + backEdge).normalized;
		// One edge fixes one axis, and the other comes from a cross product with the averaged
		// normal; e.g. with only the front pair near, side comes from the front edge and forward
		// is side crossed with the normal.
		if (numEdges == 1)
		{
			if (forward.sqrMagnitude > 1.0000001E-06f)
			{
				side = Vector3.Cross(avrgNormal, forward).normalized;
			}
			else if (side.sqrMagnitude > 1.0000001E-06f)
			{
				forward = Vector3.Cross(side, avrgNormal).normalized;
			}
		}
		else if (numEdges == 0)
		{
			// With no adjacent pair, the near wheels lie on a diagonal: forward comes from wheel
			// positions along one side, and the diagonal is the ground vector between the two near
			// wheels.
			Vector3 diagonal = Vector3.zero;
			if (backLeftNear && frontRightNear)
			{
				forward = this.m_wheels[VehiclePhysicsFixingPoint.eVPFP_FrontRight].m_worldTransform.GetColumn(3) - this.m_wheels[VehiclePhysicsFixingPoint.eVPFP_BackRight].m_worldTransform.GetColumn(3);
				diagonal = this.m_wheels[VehiclePhysicsFixingPoint.eVPFP_FrontRight].getGroundPos() - this.m_wheels[VehiclePhysicsFixingPoint.eVPFP_BackLeft].getGroundPos();
				numEdges++;
			}
			else if (backRightNear && frontLeftNear)
			{
				forward = this.m_wheels[VehiclePhysicsFixingPoint.eVPFP_FrontLeft].m_worldTransform.GetColumn(3) - this.m_wheels[VehiclePhysicsFixingPoint.eVPFP_BackLeft].m_worldTransform.GetColumn(3);
				diagonal = this.m_wheels[VehiclePhysicsFixingPoint.eVPFP_FrontLeft].getGroundPos() - this.m_wheels[VehiclePhysicsFixingPoint.eVPFP_BackRight].getGroundPos();
				numEdges++;
			}
			if (numEdges > 0)
			{
				// Up is made perpendicular to the diagonal while staying close to the averaged
				// normal, then side and forward are rebuilt around that up.
				diagonal = diagonal.normalized;
				Vector3 up = Vector3.Cross(diagonal, avrgNormal).normalized;
				up = Vector3.Cross(up, diagonal).normalized;
				side = Vector3.Cross(up, forward).normalized;
				forward = Vector3.Cross(side, up).normalized;
			}
		}
		// With neither an edge nor a diagonal pair, the plane is marked invalid and the
		// orientation is left unchanged.
		if (numEdges == 0)
		{
			this.m_groundInfo.m_bValid = false;
			return;
		}
		// In Unity, forward crossed with side gives the plane's up, which LookRotation uses as the
		// up direction.
		Vector3 groundUp = Vector3.Cross(forward, side).normalized;
		this.m_groundInfo.m_orientation = Quaternion.LookRotation(forward, groundUp);
	}

	public BodyState m_bodyState;

	public GroundInfo m_groundInfo;

	public VehicleEnum.VehicleDrivingState m_vehicleDrivingState;

	public int m_numDrivingWheels;

	public Vector3 m_rotationRequired;

	/// <summary>
	/// Accumulated timeSinceLastFrame since the driving state last changed.
	/// </summary>
	public float m_timeInDrivingState;

	/// <summary>
	/// True when at least one wheel reported m_onGround on the latest call.
	/// </summary>
	public bool m_isOnGround;

	/// <summary>
	/// The number of wheels touching the ground, as opposed to m_numWheelsNearGround below; the
	/// state checks use both counts.
	/// </summary>
	public int m_numWheelsOnGround;

	public int m_numWheelsNearGround;

	/// <summary>
	/// Four wheels created in the constructor, indexed by fixing point.
	/// </summary>
	public VehiclePhysicsWheel[] m_wheels;

	public bool m_debugEnabled;
}
