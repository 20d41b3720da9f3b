/*
 * Drives the visible motion of a vehicle wheel or track from ground raycasts. Each UpdateNode call
 * samples the ground under the wheel's rest pose and keeps the previous sample; for Rolling wheels
 * it also moves the wheel along its initial local up axis as suspension travel.
 * UpdateWheelRollingAndSteering then uses the change between the last two samples to spin and
 * steer a Rolling wheel or to scroll a ScrollableTrack's texture. HiDetailTrack matches neither
 * branch. The stored ground position is read only when its hit flag is set.
 */
using Engine;
using UnityEngine;

public class ModelNodeVerletWheel : ModelNodeVehicle
{
	public enum EWheelType
	{
		Rolling,
		ScrollableTrack,
		HiDetailTrack
	}

	public ModelNodeVerletWheel.EWheelType WheelType;

	public float TravelMin = -0.333f;

	public float TravelMax = 0.333f;

	public float MaxSteeringAngle = 35f;

	public float ScrollingFactor = 0.1f;

	public float WheelRadiusOffset;

	private float m_currentTravel;

	private float m_currentSteering;

	private float m_wheelRadius;

	private bool m_groundHit;

	private bool m_lastGroundHit;

	private Vector3 m_groundPos;

	private Vector3 m_lastGroundPos;

	private float m_wheelDistanceTravelled;

	private float m_lastDistanceTravelled;

	private int m_layerMask;

	private Transform m_parentTransform;

	public ModelNodeVerletWheel()
	{
	}

	public override void Awake()
	{
		base.Awake();
		this.m_currentTravel = 0f;
		// The wheel radius is the half-height of the bounds (extents.y) plus a tunable offset.
		this.m_wheelRadius = base.Bounds.extents.y + this.WheelRadiusOffset;
		this.m_parentTransform = base.Transform.parent;
		this.m_layerMask = LayerMask.GetMask(new string[]
		{
			"Default",
			"GameplayObjects"
		});
	}

	public override void UpdateNode(bool reset)
	{
		if (reset)
		{
			this.m_currentTravel = 0f;
			this.m_currentSteering = 0f;
			// Clearing the previous hit means the next rolling or scrolling step sees no ground
			// change, so it does not use a stale position.
			this.m_lastGroundHit = false;
		}
		else
		{
			this.m_lastGroundHit = this.m_groundHit;
			this.m_lastGroundPos = this.m_groundPos;
		}
		GenericTransform parent = new GenericTransform(this.m_parentTransform);
		// The scale is floored at 0.01 so the ray length and rest scale stay positive.
		float parentScaleY = Mathf.Max(0.01f, this.m_parentTransform.lossyScale.y);
		GenericTransform initialLocalTransform = base.InitialLocalTransform;
		// The rest pose is the initial local position placed in the parent's space, with uniform
		// scale taken from the parent's Y scale.
		GenericTransform restTransform = new GenericTransform(parent.TransformPoint(initialLocalTransform.Position), parent.Rotation * base.InitialTransform.Rotation, Vector3.one * parentScaleY);
		float rayStartHeight = 2f;
		Vector3 rayStart = restTransform.TransformPoint((this.TravelMax + rayStartHeight) * Vector3.up);
		RaycastHit raycastHit;
		// With the defaults (travel ±0.333), a 0.5 radius and unit scale, the ray starts 2.333
		// above rest and reaches (0.666 + 0.5 + 2) × 1.25 ≈ 3.96.
		float maxDistance = (this.TravelMax - this.TravelMin + this.m_wheelRadius + rayStartHeight) * parentScaleY * 1.25f;
		this.m_groundHit = Physics.Raycast(rayStart, -restTransform.Up, out raycastHit, maxDistance, this.m_layerMask, QueryTriggerInteraction.Ignore);
		this.m_groundPos = raycastHit.point;
		if (this.WheelType == ModelNodeVerletWheel.EWheelType.Rolling)
		{
			if (this.m_groundHit)
			{
				Vector3 localGroundPos = restTransform.InverseTransformPoint(this.m_groundPos);
				// The target travel is the travel at which the wheel's rim touches the ground:
				// ground 0.7 below rest with radius 0.5 gives -0.2.
				float targetTravel = localGroundPos.y + this.m_wheelRadius;
				// The wheel compresses at once when the ground is within travel. Ground below full
				// droop, or no ground at all, only eases the wheel down toward TravelMin.
				if (targetTravel >= this.TravelMin)
				{
					this.m_currentTravel = Mathf.Clamp(targetTravel, this.TravelMin, this.TravelMax);
				}
				else
				{
					targetTravel = Mathf.Clamp(targetTravel, this.TravelMin, this.TravelMax);
					this.m_currentTravel = Tween.FramerateCompensatedTween(this.m_currentTravel, targetTravel, 3f, GameTime.DeltaTime);
				}
			}
			else
			{
				this.m_currentTravel = Tween.FramerateCompensatedTween(this.m_currentTravel, this.TravelMin, 3f, GameTime.DeltaTime);
			}
			Vector3 travelAxis = initialLocalTransform.Up;
			// Travel is applied along the initial local up axis, measured from the saved initial
			// local position.
			this.Transform.localPosition = initialLocalTransform.Position + this.m_currentTravel * travelAxis;
		}
	}

	public override void UpdateWheelRollingAndSteering(Vector3 forward, float steeringAngle, float timeScale)
	{
		switch (this.WheelType)
		{
		case ModelNodeVerletWheel.EWheelType.Rolling:
		{
			Quaternion wheelOrientation = this.GetWheelOrientation(ref forward, steeringAngle, timeScale);
			this.Transform.localRotation = wheelOrientation;
			break;
		}
		case ModelNodeVerletWheel.EWheelType.ScrollableTrack:
		{
			float trackScrolling = this.GetTrackScrolling(ref forward, timeScale);
			// Renderer.material gives this renderer its own material instance, and only the X
			// texture offset scrolls.
			this.m_meshRenderer.material.mainTextureOffset = new Vector2(trackScrolling, 0f);
			break;
		}
		}
	}

	private Quaternion GetWheelOrientation(ref Vector3 forward, float steeringAngle, float timeScale)
	{
		Vector3 groundMovement = Vector3.zero;
		if (this.m_groundHit && this.m_lastGroundHit)
		{
			// The ground movement between the two most recent samples is scaled by timeScale; it
			// is used only when both samples hit.
			groundMovement = (this.m_groundPos - this.m_lastGroundPos) * timeScale;
			float wheelCircumference = this.m_wheelRadius * 2f * Mathf.PI;
			float distanceTravelled = groundMovement.magnitude;
			if (distanceTravelled > 0f)
			{
				float forwardFraction = Vector3.Dot(groundMovement / distanceTravelled, forward);
				// The movement is projected onto forward and turned into revolutions: with radius
				// 0.5 the circumference is about 3.14, so moving 0.314 forward gives 0.1 turns, or
				// 36°.
				distanceTravelled = forwardFraction * distanceTravelled / wheelCircumference;
			}
			this.m_lastDistanceTravelled = distanceTravelled;
		}
		else
		{
			// Without two valid samples the last per-step spin eases toward zero, so the wheel
			// slows down instead of stopping at once.
			this.m_lastDistanceTravelled = Tween.FramerateCompensatedTween(this.m_lastDistanceTravelled, 0f, 3f, GameTime.DeltaTime * timeScale);
		}
		this.m_wheelDistanceTravelled += this.m_lastDistanceTravelled;
		Quaternion wheelRotation = Quaternion.Euler(this.m_wheelDistanceTravelled * 360f, 0f, 0f);
		Quaternion steeringRotation = Quaternion.identity;
		float maxSteeringAngle = this.MaxSteeringAngle;
		steeringAngle = Mathf.Clamp(steeringAngle, -maxSteeringAngle, maxSteeringAngle);
		// The steering angle is clamped to ±MaxSteeringAngle and then eased, so the wheel turns
		// gradually toward the requested angle.
		this.m_currentSteering = Tween.FramerateCompensatedTween(this.m_currentSteering, steeringAngle, 5f, GameTime.DeltaTime * timeScale);
		steeringRotation = Quaternion.Euler(0f, this.m_currentSteering, 0f);
		// The spin about the wheel's X axis is applied first, then the yaw from steering.
		return steeringRotation * wheelRotation;
	}

	private float GetTrackScrolling(ref Vector3 forward, float timeScale)
	{
		Vector3 groundMovement = Vector3.zero;
		if (this.m_groundHit && this.m_lastGroundHit)
		{
			groundMovement = (this.m_groundPos - this.m_lastGroundPos) * timeScale;
		}
		// A zero movement normalizes to zero, so missing samples add no distance; moving backwards
		// gives a negative projection and scrolls the track in reverse.
		float forwardFraction = Vector3.Dot(groundMovement.normalized, forward);
		float forwardDistance = forwardFraction * groundMovement.magnitude;
		this.m_wheelDistanceTravelled += forwardDistance;
		// The scroll is the distance in world units times ScrollingFactor, wrapped with period 1:
		// 12.5 × 0.1 = 1.25 gives 0.25.
		return FloatExtensions.Mod(this.m_wheelDistanceTravelled * this.ScrollingFactor, 1f);
	}
}
