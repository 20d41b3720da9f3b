/*
 * Simulates one of a vehicle's four wheels each physics step, turning body state and control input
 * into impulses for the body. updatePositionAndSteering eases the steering angle and builds the
 * wheel's world transform and point velocity. findGround casts a splayed ray down from the
 * suspension top to find contact. The suspension, bump-stop, friction and drive methods then
 * produce impulses. The later methods read fields filled by the earlier ones (m_linearVel,
 * m_worldTransform, m_groundNormal, m_onGround, m_springImpulse), so within a step they depend on
 * that order. initialise must run before any update because most methods go through
 * m_simulationState.
 */
using System;
using UnityEngine;

public class VehiclePhysicsWheel
{
	/// <summary>
	/// Capacity of m_rayHits, so RaycastNonAlloc reports at most five hits per ground probe.
	/// </summary>
	private const int kMaxNumHits = 5;

	private RaycastHit[] m_rayHits;

	/// <summary>
	/// Downward probe directions tilted sideways and lengthways by m_splayAmount, one per corner.
	/// They are indexed by the fixing point's integer value, so that value must lie in 0..3. The
	/// array is static and each constructor rewrites it with the same values.
	/// </summary>
	private static Vector3[] sm_normalisedSplayVectors = new Vector3[4];

	public VehiclePhysicsConfigurationData m_vehicleConfig;

	private VehicleSimulationState m_simulationState;

	public Matrix4x4 m_localTransform;

	public Matrix4x4 m_worldTransform;

	private Vector3 m_linearVel;

	private Vector3 m_offset;

	private Vector3 m_suspensionTopPos;

	/// <summary>
	/// Wheel-space displacement over one step (ground-plane velocity times timeStep), set in
	/// updateFrictionForces; x is across the wheel and z along it.
	/// </summary>
	private Vector3 m_tyreSpaceLoad;

	public bool m_wasOnGround;

	/// <summary>
	/// Holds the previous contact point only when the wheel was on ground last step, and zero
	/// otherwise.
	/// </summary>
	private Vector3 m_oldGroundPos;

	public bool m_onGround;

	/// <summary>
	/// Set when the probe hits a surface no steeper than about 70 degrees, even beyond spring
	/// reach; m_onGround also needs the hit within rest length plus maximum extension.
	/// </summary>
	public bool m_nearGround;

	private Vector3 m_groundPos;

	private Vector3 m_groundNormal;

	private Vector3 m_groundVel;

	private Engine.Plane m_groundPlane;

	public bool m_onMovingPlatform;

	public GameDesign.GDMovingPlatform m_movingPlatform;

	public VehicleSpring m_spring;

	public float m_steeringAngle;

	private VehicleEnum.eVehiclePhysicsFixingPoint m_whichWheel;

	private float m_splayAmount;

	/// <summary>
	/// Zero while airborne; updateFrictionForces subtracts its in-ground-plane part from the side
	/// impulse.
	/// </summary>
	public Vector3 m_springImpulse;

	/// <summary>
	/// Weight from 0 to 1 of how deep the spring is into its bump-stop zone, computed in
	/// updateSuspensionSpring.
	/// </summary>
	public float m_hasHitBumpStopTween;

	public float m_axleAngularVelocity;

	/// <summary>
	/// Assigned from outside; updateDriveForces sums this with m_brakeForce to get the force along
	/// the wheel.
	/// </summary>
	public float m_tractionForce;

	public float m_brakeForce;

	private VehicleHandlingAsset.suspensionClass2 m_suspensionParams;

	private PhysicMaterial m_surfaceMaterial;

	private Collider m_surfaceCollider;

	/// <summary>
	/// Cached once in the constructor so the hit comparison does not build a new delegate on every
	/// probe.
	/// </summary>
	private Comparison<RaycastHit> m_rayCastComparison;

	/// <summary>
	/// Ground probes only see colliders on the "Default" and "GameplayObjects" layers.
	/// </summary>
	private int m_layerMask;

	private float getSteeringAngle()
	{
		return m_steeringAngle;
	}

	public Vector3 getGroundPos()
	{
		return m_groundPos;
	}

	public Vector3 getGroundNormal()
	{
		return m_groundNormal;
	}

	private VehicleEnum.VehicleDrivingState getDrivingState()
	{
		return m_simulationState.m_vehicleDrivingState;
	}

	private GroundInfo getGroundInfo()
	{
		return m_simulationState.m_groundInfo;
	}

	private VehicleControlInput getControlInput()
	{
		return m_simulationState.m_simulator.Context.m_controlInput;
	}

	private VehicleControlInput getControlInput(VehicleEnum.eVehiclePhysicsFixingPoint whichWheel)
	{
		return m_simulationState.m_simulator.Context.m_controlInputPerWheel[(int)whichWheel];
	}

	private bool getReverseEngaged()
	{
		return m_simulationState.m_simulator.Context.m_reverseEngaged;
	}

	private VehicleHandlingAsset.setupClass getSetUpProperties()
	{
		return m_simulationState.m_simulator.Context.m_handlingAsset.setup;
	}

	public bool getDebugEnabled()
	{
		return m_simulationState.m_debugEnabled;
	}

	public Vector3 getLinearVel()
	{
		return m_linearVel;
	}

	public Vector3 getDistanceTravelled()
	{
		return m_groundPos - m_oldGroundPos;
	}

	public Vector3 getGroundVel()
	{
		return m_groundVel;
	}

	public Vector3 getTyreSpaceLoad()
	{
		return m_tyreSpaceLoad;
	}

	public bool IsDrivingWheel()
	{
		if (m_whichWheel == VehicleEnum.eVehiclePhysicsFixingPoint.eVPFP_FrontLeft || m_whichWheel == VehicleEnum.eVehiclePhysicsFixingPoint.eVPFP_FrontRight)
		{
			return m_vehicleConfig.m_FrontWheelDrive;
		}
		return m_vehicleConfig.m_RearWheelDrive;
	}

	public Vector3 getSuspensionTopPos()
	{
		return m_suspensionTopPos;
	}

	public bool IsRearWheel
	{
		get
		{
			return m_whichWheel == VehicleEnum.eVehiclePhysicsFixingPoint.eVPFP_BackLeft || m_whichWheel == VehicleEnum.eVehiclePhysicsFixingPoint.eVPFP_BackRight;
		}
	}

	public VehicleHandlingAsset.suspensionClass2 SuspensionParams
	{
		get
		{
			return m_suspensionParams;
		}
	}

	public PhysicMaterial SurfaceMaterial
	{
		get
		{
			return m_surfaceMaterial;
		}
	}

	public Collider SurfaceCollider
	{
		get
		{
			return m_surfaceCollider;
		}
	}

	public VehiclePhysicsWheel()
	{
		m_simulationState = null;
		m_offset.Set(0f, 0f, 0f);
		m_surfaceMaterial = null;
		m_hasHitBumpStopTween = 0f;
		m_spring = new VehicleSpring();
		m_rayHits = new RaycastHit[kMaxNumHits];
		m_rayCastComparison = RaySortMethod;
		m_layerMask = LayerMask.GetMask("Default", "GameplayObjects");
		m_axleAngularVelocity = 0f;
		m_splayAmount = 0.25f;
		// For example, (-0.25, -1, 0.25) has length sqrt(1.125) ≈ 1.061 and normalises to about
		// (-0.236, -0.943, 0.236), leaning roughly 14 degrees off vertical on each horizontal
		// axis.
		sm_normalisedSplayVectors[0] = new Vector3(0f - m_splayAmount, -1f, m_splayAmount).normalized;
		sm_normalisedSplayVectors[1] = new Vector3(m_splayAmount, -1f, m_splayAmount).normalized;
		sm_normalisedSplayVectors[2] = new Vector3(0f - m_splayAmount, -1f, 0f - m_splayAmount).normalized;
		sm_normalisedSplayVectors[3] = new Vector3(m_splayAmount, -1f, 0f - m_splayAmount).normalized;
	}

	/// <summary>
	/// Chooses rear or front suspension parameters from the fixing point, then clears per-step
	/// state through reset.
	/// </summary>
	public void initialise(VehicleSimulationState simulationState, VehicleEnum.eVehiclePhysicsFixingPoint whichWheel)
	{
		m_simulationState = simulationState;
		m_whichWheel = whichWheel;
		m_suspensionParams = (IsRearWheel ? simulationState.m_simulator.getVehicleHandlingAsset().suspensionRear : simulationState.m_simulator.getVehicleHandlingAsset().suspensionFront);
		reset();
	}

	public void setOffset(Vector3 offset)
	{
		m_offset = offset;
		// The local transform is a pure translation; steering rotation is added on top of it each
		// step in updatePositionAndSteering.
		m_localTransform = Matrix4x4.identity;
		Engine.MatrixHelper.SetPosition(ref m_localTransform, m_offset);
	}

	public void reset()
	{
		// Re-applying the stored offset keeps m_localTransform valid even if setOffset has never
		// been called.
		setOffset(m_offset);
		m_steeringAngle = 0f;
		m_onGround = false;
		m_nearGround = false;
		m_groundPos = Vector3.zero;
		m_groundVel = Vector3.zero;
		m_axleAngularVelocity = 0f;
		m_surfaceMaterial = null;
	}

	public void updatePositionAndSteering(float timeStep, BodyState bodyState)
	{
		float targetSteeringAngle = 0f;
		float steeringSpeed = 0f;
		if (m_whichWheel == VehicleEnum.eVehiclePhysicsFixingPoint.eVPFP_BackLeft || m_whichWheel == VehicleEnum.eVehiclePhysicsFixingPoint.eVPFP_BackRight)
		{
			targetSteeringAngle = Mathf.Deg2Rad * m_vehicleConfig.m_RearSteering;
			steeringSpeed = m_vehicleConfig.m_RearSteeringSpeed;
			// At low speed, m_lowSpeedTween blends toward fixed limits: 0.08726646 rad is 5
			// degrees for the rear, 0.87266463 rad is 50 degrees for the front, and steering speed
			// goes to 20 for both.
			targetSteeringAngle = Mathf.Lerp(targetSteeringAngle, 0.08726646f, bodyState.m_lowSpeedTween);
			steeringSpeed = Mathf.Lerp(steeringSpeed, 20f, bodyState.m_lowSpeedTween);
		}
		else
		{
			targetSteeringAngle = Mathf.Deg2Rad * m_vehicleConfig.m_FrontSteering;
			steeringSpeed = m_vehicleConfig.m_FrontSteeringSpeed;
			targetSteeringAngle = Mathf.Lerp(targetSteeringAngle, 0.87266463f, bodyState.m_lowSpeedTween);
			steeringSpeed = Mathf.Lerp(steeringSpeed, 20f, bodyState.m_lowSpeedTween);
		}
		float steering = getControlInput().m_steering;
		targetSteeringAngle *= steering;
		float absTargetSteeringAngle = Mathf.Abs(targetSteeringAngle);
		// Targets of 0.01 rad or less skip the per-wheel geometry, which also keeps tan of a zero
		// angle out of the turn-radius division.
		if (Mathf.Abs(targetSteeringAngle) > 0.01f)
		{
			switch (m_whichWheel)
			{
			case VehicleEnum.eVehiclePhysicsFixingPoint.eVPFP_FrontLeft:
			case VehicleEnum.eVehiclePhysicsFixingPoint.eVPFP_FrontRight:
			{
				VehicleHandlingAsset vehicleHandlingAsset = m_simulationState.m_simulator.getVehicleHandlingAsset();
				Vector3 frontAttachmentPoint = vehicleHandlingAsset.suspensionFront.AttachmentPoint;
				Vector3 rearAttachmentPoint = vehicleHandlingAsset.suspensionRear.AttachmentPoint;
				// Worked example: front z 1.3 and rear z -1.2 give a wheelbase of 2.5. At a 30
				// degree target, turnRadius = 2.5 / 0.577 ≈ 4.33. With x = 0.8, one wheel gets
				// radius 3.53 → atan(0.708) ≈ 35.3 degrees, and the other gets 5.13 → atan(0.487)
				// ≈ 26.0 degrees.
				float wheelbase = frontAttachmentPoint.z + Mathf.Abs(rearAttachmentPoint.z);
				float turnRadius = wheelbase / Mathf.Tan(absTargetSteeringAngle);
				float wheelTurnRadius = 0f;
				if (steering < 0f)
				{
					if (m_whichWheel == VehicleEnum.eVehiclePhysicsFixingPoint.eVPFP_FrontRight)
					{
						wheelTurnRadius = turnRadius - frontAttachmentPoint.x;
					}
					else
					{
						wheelTurnRadius = turnRadius + frontAttachmentPoint.x;
					}
					// Each front wheel takes the angle that points it at the shared turn centre
					// from its own radius, so the wheel on the smaller radius steers harder.
					float tanWheelAngle = wheelbase / wheelTurnRadius;
					targetSteeringAngle = Mathf.Atan(tanWheelAngle);
				}
				else
				{
					if (m_whichWheel == VehicleEnum.eVehiclePhysicsFixingPoint.eVPFP_FrontLeft)
					{
						wheelTurnRadius = turnRadius - frontAttachmentPoint.x;
					}
					else
					{
						wheelTurnRadius = turnRadius + frontAttachmentPoint.x;
					}
					float tanWheelAngle = wheelbase / wheelTurnRadius;
					targetSteeringAngle = 0f - Mathf.Atan(tanWheelAngle);
				}
				break;
			}
			}
		}
		float angleDifference = targetSteeringAngle - m_steeringAngle;
		// The gap closes by a fraction of timeStep times steeringSpeed per step. With dt 0.02 and
		// speed 20, 40 percent of the gap is closed. Once that product passes 1, the step is
		// clamped to the full gap so the angle never overshoots.
		float steeringStep = angleDifference * timeStep * steeringSpeed;
		if (Mathf.Abs(steeringStep) > Mathf.Abs(angleDifference))
		{
			steeringStep = angleDifference;
		}
		m_steeringAngle += steeringStep;
		float wheelAngle = m_steeringAngle;
		if (m_whichWheel == VehicleEnum.eVehiclePhysicsFixingPoint.eVPFP_BackLeft || m_whichWheel == VehicleEnum.eVehiclePhysicsFixingPoint.eVPFP_BackRight)
		{
			wheelAngle = m_steeringAngle;
		}
		Quaternion steeringRotation = Quaternion.Euler(0f, wheelAngle * Mathf.Rad2Deg, 0f);
		Matrix4x4 steeringMatrix = Matrix4x4.TRS(Vector3.zero, steeringRotation, Vector3.one);
		// The steering rotation is applied before the local translation, so the wheel turns about
		// its own centre; the result is then placed by the body transform.
		m_worldTransform = m_localTransform * steeringMatrix;
		m_worldTransform = bodyState.m_currentTransform4x4 * m_worldTransform;
		// Column 3 is the wheel centre in world space, so m_linearVel is the body's velocity at
		// that point.
		bodyState.getLinearVelocityOfPoint(out m_linearVel, m_worldTransform.GetColumn(3));
	}

	private int RaySortMethod(RaycastHit hitA, RaycastHit hitB)
	{
		return hitA.distance.CompareTo(hitB.distance);
	}

	/// <summary>
	/// Returns the nearest hit along the ray, or false with a default hit when nothing on the
	/// masked layers is within length.
	/// </summary>
	public bool getRayHits(out RaycastHit firstHit, Vector3 start, Vector3 direction, float length)
	{
		int hitCount = Physics.RaycastNonAlloc(start, direction, m_rayHits, length, m_layerMask);
		if (hitCount > 0)
		{
			if (hitCount > 1)
			{
				// A single pass swaps any nearer hit into slot 0, so only slot 0 ends up ordered
				// and the other slots stay in whatever order they were returned.
				for (int i = 1; i < hitCount; i++)
				{
					if (m_rayCastComparison(m_rayHits[i], m_rayHits[0]) < 0)
					{
						RaycastHit nearerHit = m_rayHits[i];
						m_rayHits[i] = m_rayHits[0];
						m_rayHits[0] = nearerHit;
					}
				}
			}
			firstHit = m_rayHits[0];
			return true;
		}
		firstHit = new RaycastHit();
		return false;
	}

	public void findGround(float timeStep, BodyState bodyState)
	{
		Vector3 zero = Vector3.zero;
		// The suspension top sits at the wheel's x and z offset but at strut height, transformed
		// by the current body matrix; it is both the ray origin and the spring's upper end.
		Engine.MatrixHelper.GetPositionWithScaledLocalOffset(ref m_suspensionTopPos, m_offset.x, m_suspensionParams.StrutHeight, m_offset.z, ref bodyState.m_currentTransform4x4);
		Vector3 rayDirection = zero;
		// The corner's splay vector is rotated by the body orientation, so the probe tilts with
		// the vehicle.
		Engine.MatrixHelper.GetRotatedPositionOffset(ref rayDirection, sm_normalisedSplayVectors[(int)m_whichWheel].x, sm_normalisedSplayVectors[(int)m_whichWheel].y, sm_normalisedSplayVectors[(int)m_whichWheel].z, ref bodyState.m_currentTransform4x4);
		m_oldGroundPos = zero;
		m_wasOnGround = false;
		// Keep the last contact point only if the wheel was grounded, so ground velocity is never
		// derived from a stale point after a jump.
		if (m_onGround)
		{
			m_oldGroundPos = m_groundPos;
			m_wasOnGround = true;
		}
		// Contact flags and surface are cleared every step and set again only by a qualifying hit
		// below; the platform fields are refreshed only when the ray hits something.
		m_onGround = false;
		m_nearGround = false;
		m_surfaceMaterial = null;
		m_surfaceCollider = null;
		RaycastHit firstHit;
		if (getRayHits(out firstHit, m_suspensionTopPos, rayDirection, m_suspensionParams.RayCastLength))
		{
			bool isGroundSurface = true;
			// For example, a maximum extension of 0.2 and a rest length of 0.5 give 0.7: a hit 0.6
			// from the suspension top grounds the wheel, while one at 0.8 only marks it as near
			// ground.
			float groundContactLength = (float)m_suspensionParams.SpringMaxExtension + (float)m_suspensionParams.SpringRestLength;
			m_onMovingPlatform = false;
			m_movingPlatform = null;
			if (firstHit.transform != null)
			{
				GameDesign.GDMovingPlatform cachedMovingPlatform = GameDesign.GDMovingPlatform.GetCachedMovingPlatform(firstHit.collider);
				if (cachedMovingPlatform != null)
				{
					m_onMovingPlatform = true;
					m_movingPlatform = cachedMovingPlatform;
				}
			}
			// 0.342 is about cos 70 degrees, so surfaces tilted more than about 70 degrees from
			// horizontal count as walls and give no contact.
			if (Vector3.Dot(firstHit.normal, Vector3.up) < 0.342f)
			{
				isGroundSurface = false;
			}
			if (isGroundSurface)
			{
				m_nearGround = true;
				Vector3 toHitPoint = firstHit.point - m_suspensionTopPos;
				float sqrMagnitude = toHitPoint.sqrMagnitude;
				// Comparing squared lengths avoids a square root; 0.6 squared is 0.36, which is
				// below 0.7 squared, 0.49.
				if (sqrMagnitude < groundContactLength * groundContactLength)
				{
					m_onGround = true;
					m_surfaceCollider = firstHit.collider;
					m_surfaceMaterial = firstHit.collider.sharedMaterial;
				}
				// Position, normal and plane are stored for near-ground hits too, so callers can
				// use them before the wheel actually touches down.
				m_groundPos = firstHit.point;
				m_groundNormal = firstHit.normal;
				m_groundPlane.generate(m_groundPos, firstHit.normal);
				if (m_wasOnGround)
				{
					// timeStep must be positive here; the result is the contact point's
					// displacement per second since the last grounded step.
					m_groundVel = (m_groundPos - m_oldGroundPos) / timeStep;
				}
				else
				{
					m_groundVel = zero;
				}
			}
		}
	}

	/// <summary>
	/// The world-space vector from the suspension top to the far end of the ground probe: the same
	/// direction findGround uses, scaled to RayCastLength.
	/// </summary>
	public void getSplayOffset(out Vector3 offset, BodyState bodyState)
	{
		offset = Vector3.zero;
		Engine.MatrixHelper.GetRotatedPositionOffset(ref offset, sm_normalisedSplayVectors[(int)m_whichWheel].x, sm_normalisedSplayVectors[(int)m_whichWheel].y, sm_normalisedSplayVectors[(int)m_whichWheel].z, ref bodyState.m_currentTransform4x4);
		offset = offset * (float)m_suspensionParams.RayCastLength;
	}

	/// <summary>
	/// Builds spring parameters from the suspension asset each call, with the same strength for
	/// compression and rebound, and turns the spring force into an impulse over timeStep. The
	/// result is kept in m_springImpulse rather than returned.
	/// </summary>
	public void updateSuspensionSpring(float timeStep)
	{
		if (!m_onGround)
		{
			m_hasHitBumpStopTween = 0f;
			m_springImpulse = Vector3.zero;
		}
		else
		{
			Vector3 force = Vector3.zero;
			Vector3 linVel = Vector3.zero;
			m_simulationState.m_bodyState.getLinearVelocityOfPoint(out linVel, m_suspensionTopPos);
			VehicleSpring.SpringParams springParams = default(VehicleSpring.SpringParams);
			springParams.m_compressionStrength = m_suspensionParams.SpringStrength;
			springParams.m_compressionDamping = m_suspensionParams.CompressionDamping;
			springParams.m_reboundStrength = m_suspensionParams.SpringStrength;
			springParams.m_reboundDamping = m_suspensionParams.ReboundDamping;
			springParams.m_idealLength = m_suspensionParams.SpringRestLength;
			m_spring.setUp(springParams);
			// The ground velocity takes the suspension top's horizontal velocity, so the spring's
			// relative velocity, and with it the damping, is purely vertical.
			m_groundVel.x = linVel.x;
			m_groundVel.z = linVel.z;
			m_spring.calcForce(out force, m_suspensionTopPos, m_groundPos, linVel, m_groundVel);
			float bumpStopBlendFraction = 0.25f;
			float bumpStopFullFraction = 0.1f;
			float bumpStopFullLength = springParams.m_idealLength * bumpStopFullFraction;
			float bumpStopBlendLength = springParams.m_idealLength * bumpStopBlendFraction;
			// Example with rest length 0.5: full length is 0.05 and blend length is 0.125. Current
			// length 0.1 gives 1 - 0.4 = 0.6; 0.05 or shorter gives 1; 0.175 or longer gives 0.
			m_hasHitBumpStopTween = 1f - Mathf.Clamp01((m_spring.m_currentLength - bumpStopFullLength) / bumpStopBlendLength);
			Vector3 impulse = Vector3.zero;
			impulse = force * timeStep;
			float impulseAlongAxis = Vector3.Dot(impulse, m_spring.m_springAxis);
			// Only impulses with no positive component along the spring axis are kept.
			if (impulseAlongAxis > 0f)
			{
				impulse = Vector3.zero;
			}
			m_springImpulse = impulse;
		}
	}

	/// <summary>
	/// Gives this wheel's share of an impulse that cancels motion into the combined bump axis.
	/// totalNumWheelsHitBumpStop must be at least 1 whenever the tween is 0.01 or more, since it is
	/// a divisor.
	/// </summary>
	public void updateSuspensionBumpStop(out Vector3 impusleOut, uint totalNumWheelsHitBumpStop, Vector3 combinedBumpAxis, float timeStep)
	{
		impusleOut = Vector3.zero;
		if (!(m_hasHitBumpStopTween < 0.01f))
		{
			Vector3 pointVelocity = Vector3.zero;
			m_simulationState.m_bodyState.getLinearVelocityOfPoint(out pointVelocity, m_suspensionTopPos);
			// Adds one step of local gravity to the vertical velocity so the stop also resists the
			// speed gravity is about to add.
			pointVelocity[1] += timeStep * m_simulationState.getLocalGravity();
			float closingSpeed = m_hasHitBumpStopTween * Vector3.Dot(pointVelocity, combinedBumpAxis);
			if (closingSpeed > 0f)
			{
				float fullShare = 1f;
				// For example, a tween of 0.5 and a velocity of 2 along the axis give a closing
				// speed of 1; with two wheels on their stops each returns 0.5 opposite the spring
				// axis.
				float impulseMagnitude = closingSpeed * (fullShare / (float)totalNumWheelsHitBumpStop);
				impusleOut = impulseMagnitude * (-m_spring.m_springAxis);
			}
		}
	}

	/// <summary>
	/// Computes the sideways grip impulse from the slip angle between the wheel's heading and its
	/// ground-plane velocity. An airborne wheel outside the driving state returns zero and clears
	/// m_tyreSpaceLoad. An airborne wheel in the driving state borrows the plane from GroundInfo
	/// and carries on.
	/// </summary>
	public void updateFrictionForces(out Vector3 impulseOut, float timeStep)
	{
		if (!m_onGround)
		{
			impulseOut = Vector3.zero;
			if (getDrivingState() == VehicleEnum.VehicleDrivingState.eVDS_DRIVING)
			{
				GroundInfo groundInfo = getGroundInfo();
				m_groundPlane = groundInfo.m_plane;
				m_groundNormal = groundInfo.m_plane.m_planeNormal;
			}
			else
			{
				m_tyreSpaceLoad = Vector3.zero;
				return;
			}
		}
		Vector3 sideImpulse = Vector3.zero;
		Vector3 planeVelocity = Vector3.zero;
		Engine.Plane.projectVectorOnToPlane(out planeVelocity, m_linearVel, m_groundNormal);
		float handBrake = getControlInput().m_handBrake;
		float brake = getControlInput().m_brake;
		if (m_onMovingPlatform)
		{
			// On a moving platform, only velocity relative to the platform under the wheel
			// produces slip.
			planeVelocity -= m_movingPlatform.GetVeclocityAtPoint(Engine.MatrixHelper.GetPosition(ref m_worldTransform));
		}
		float maxSlipAngle = 0f;
		float sideGrip = 1f;
		if (m_whichWheel == VehicleEnum.eVehiclePhysicsFixingPoint.eVPFP_BackLeft || m_whichWheel == VehicleEnum.eVehiclePhysicsFixingPoint.eVPFP_BackRight)
		{
			maxSlipAngle = m_vehicleConfig.m_RearMaxSlipAngle;
			sideGrip = m_vehicleConfig.m_RearSideGrip;
		}
		else
		{
			maxSlipAngle = m_vehicleConfig.m_FrontMaxSlipAngle;
			sideGrip = m_vehicleConfig.m_FrontSideGrip;
		}
		float lowSpeedTween = m_simulationState.m_bodyState.m_lowSpeedTween;
		// At full low-speed tween the maximum slip angle reaches zero, so any slip gives full side
		// grip.
		maxSlipAngle *= 1f - lowSpeedTween;
		Matrix4x4 worldToWheel = m_worldTransform.inverse;
		m_tyreSpaceLoad = timeStep * worldToWheel.MultiplyVector(planeVelocity);
		float slipAngle = 0f;
		float slipFraction = 0f;
		// For example, x 0.01 and z 0.1 give atan(0.1) ≈ 5.7 degrees, and a maximum of 10 gives a
		// slip fraction of 0.57. With z at exactly zero, the slip angle stays 0.
		if (Mathf.Abs(m_tyreSpaceLoad.z) > 0f)
		{
			slipAngle = Mathf.Abs(m_tyreSpaceLoad.x) / Mathf.Abs(m_tyreSpaceLoad.z);
			slipAngle = Mathf.Rad2Deg * Mathf.Atan(slipAngle);
		}
		// The 0.0001 keeps the division finite when maxSlipAngle is zero.
		slipFraction = Mathf.Clamp01(slipAngle / (maxSlipAngle + 0.0001f));
		float gripModifier = 1f;
		// The handbrake only weakens rear grip, for example handbrake 1 with modifier 0.8 gives
		// 0.2. Every other case gets up to four times grip at low speed instead.
		if (handBrake > 0f && IsRearWheel)
		{
			gripModifier = 1f - handBrake * m_vehicleConfig.HandbrakeGripModifier;
		}
		else
		{
			gripModifier = Mathf.Lerp(1f, 4f, lowSpeedTween);
		}
		float sideImpulseMagnitude = sideGrip * slipFraction * gripModifier * VehicleSimulator.GetBrakingForce(m_tyreSpaceLoad.x, timeStep, 0.3f, 0.3f);
		// Braking harder than 0.1 replaces the slip-scaled value with the configured braking
		// strength, so slip angle no longer matters.
		if (brake > 0.1f)
		{
			sideImpulseMagnitude = m_vehicleConfig.m_brakingStrength * VehicleSimulator.GetBrakingForce(m_tyreSpaceLoad.x, timeStep, 0.3f, 0.3f);
		}
		sideImpulseMagnitude = Mathf.Clamp(sideImpulseMagnitude, -100f, 100f);
		// Column 0 is the wheel's sideways axis, and the impulse is flattened onto the ground
		// plane.
		sideImpulse = m_worldTransform.GetColumn(0) * sideImpulseMagnitude;
		Engine.Plane.projectVectorOnToPlane(out sideImpulse, sideImpulse, m_groundNormal);
		if (m_onGround)
		{
			Vector3 springImpulseOnPlane = Vector3.zero;
			Engine.Plane.projectVectorOnToPlane(out springImpulseOnPlane, m_springImpulse, m_groundNormal);
			// The in-plane part of the spring impulse is removed so suspension does not add
			// sideways push on slopes.
			sideImpulse -= springImpulseOnPlane;
		}
		impulseOut = sideImpulse;
	}

	/// <summary>
	/// Pushes along the wheel's heading with m_tractionForce plus m_brakeForce, scaled by timeStep.
	/// An airborne wheel only drives in the driving state, and only while the required x rotation
	/// is within 5 degrees.
	/// </summary>
	public void updateDriveForces(out Vector3 impulseOut, BodyState bodyState, float timeStep)
	{
		impulseOut = Vector3.zero;
		if (!m_onGround)
		{
			impulseOut = Vector3.zero;
			if (getDrivingState() == VehicleEnum.VehicleDrivingState.eVDS_DRIVING)
			{
				GroundInfo groundInfo = getGroundInfo();
				m_groundPlane = groundInfo.m_plane;
				m_groundNormal = groundInfo.m_plane.m_planeNormal;
				float rotationRequiredX = Mathf.Abs(m_simulationState.m_rotationRequired.x);
				if (rotationRequiredX * Mathf.Rad2Deg > 5f)
				{
					return;
				}
			}
			else
			{
				return;
			}
		}
		bool canDrive = true;
		if (m_whichWheel == VehicleEnum.eVehiclePhysicsFixingPoint.eVPFP_FrontLeft || m_whichWheel == VehicleEnum.eVehiclePhysicsFixingPoint.eVPFP_FrontRight)
		{
			if (!m_vehicleConfig.m_FrontWheelDrive)
			{
				canDrive = false;
			}
		}
		else
		{
			if (!m_vehicleConfig.m_RearWheelDrive)
			{
				canDrive = false;
			}
		}
		// Uses this wheel's own brake input, so a braked wheel loses positive drive independently
		// of the others.
		float brakeAmount = m_vehicleConfig.m_Braking * getControlInput(m_whichWheel).m_brake;
		if (brakeAmount > 0.01f)
		{
			canDrive = false;
		}
		float driveForce = m_tractionForce;
		driveForce += m_brakeForce;
		// Only positive totals are dropped for a wheel that cannot drive; negative totals still
		// apply.
		if (driveForce > 0f && !canDrive)
		{
			driveForce = 0f;
		}
		if (driveForce == 0f)
		{
			return;
		}
		driveForce *= timeStep;
		// Column 2 is the wheel's forward axis after steering.
		Vector3 driveImpulse = m_worldTransform.GetColumn(2) * driveForce;
		Engine.Plane.projectVectorOnToPlane(out impulseOut, driveImpulse, m_groundNormal);
	}
}
