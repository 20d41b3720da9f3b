using Engine;
using UnityEngine;

/// <summary>
/// Places a wheel on the ground by raycast, then spins and steers it or scrolls a track texture.
/// </summary>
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
		// Radius is half the mesh height plus an offset.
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
		// Reset zeroes suspension and steering and treats the previous frame as airborne, so no
		// rolling jump comes from a stale ground position.
		if (reset)
		{
			this.m_currentTravel = 0f;
			this.m_currentSteering = 0f;
			this.m_lastGroundHit = false;
		}
		else
		{
			this.m_lastGroundHit = this.m_groundHit;
			this.m_lastGroundPos = this.m_groundPos;
		}
		GenericTransform parent = new GenericTransform(this.m_parentTransform);
		// Parent Y scale, floored at 0.01 so distances never collapse to zero.
		float d = Mathf.Max(0.01f, this.m_parentTransform.lossyScale.y);
		GenericTransform initialLocalTransform = base.InitialLocalTransform;
		// Rest pose in world space, built from the initial pose rather than the current one so the
		// wheel's own travel never feeds back into the cast.
		GenericTransform genericTransform = new GenericTransform(parent.TransformPoint(initialLocalTransform.Position), parent.Rotation * base.InitialTransform.Rotation, Vector3.one * d);
		float num = 2f;
		// Ray starts 2 units above the top of travel so it can find ground even when the wheel
		// sinks into it.
		Vector3 vector = genericTransform.TransformPoint((this.TravelMax + num) * Vector3.up);
		RaycastHit raycastHit;
		// With the defaults, radius 0.5 and scale 1: (0.333 + 0.333 + 0.5 + 2) * 1.25 ≈ 3.96.
		float maxDistance = (this.TravelMax - this.TravelMin + this.m_wheelRadius + num) * d * 1.25f;
		this.m_groundHit = Physics.Raycast(vector, -genericTransform.Up, out raycastHit, maxDistance, this.m_layerMask, QueryTriggerInteraction.Ignore);
		this.m_groundPos = raycastHit.point;
		if (this.WheelType == ModelNodeVerletWheel.EWheelType.Rolling)
		{
			if (this.m_groundHit)
			{
				Vector3 vector2 = genericTransform.InverseTransformPoint(this.m_groundPos);
				float num2 = vector2.y + this.m_wheelRadius;
				// Upward travel snaps to the ground at once; a drop below TravelMin eases down at
				// rate 3.
				if (num2 >= this.TravelMin)
				{
					this.m_currentTravel = Mathf.Clamp(num2, this.TravelMin, this.TravelMax);
				}
				else
				{
					num2 = Mathf.Clamp(num2, this.TravelMin, this.TravelMax);
					this.m_currentTravel = Tween.FramerateCompensatedTween(this.m_currentTravel, num2, 3f, GameTime.DeltaTime);
				}
			}
			else
			{
				this.m_currentTravel = Tween.FramerateCompensatedTween(this.m_currentTravel, this.TravelMin, 3f, GameTime.DeltaTime);
			}
			Vector3 a = initialLocalTransform.Up;
			this.Transform.localPosition = initialLocalTransform.Position + this.m_currentTravel * a;
		}
	}

	/// <summary>
	/// HiDetailTrack wheels are neither rotated nor scrolled here.
	/// </summary>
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
			// Each call to material makes a per-renderer copy, so track scrolling never affects
			// other wheels.
			this.m_meshRenderer.material.mainTextureOffset = new Vector2(trackScrolling, 0f);
			break;
		}
		}
	}

	private Quaternion GetWheelOrientation(ref Vector3 forward, float steeringAngle, float timeScale)
	{
		Vector3 normalized = Vector3.zero;
		if (this.m_groundHit && this.m_lastGroundHit)
		{
			// Ground movement since last frame is used as the wheel's travel, so both frames need
			// a hit.
			normalized = (this.m_groundPos - this.m_lastGroundPos) * timeScale;
			float wheelCircumference = this.m_wheelRadius * 2f * 3.14159274f;
			float magnitude = normalized.magnitude;
			if (magnitude > 0f)
			{
				float num = Vector3.Dot(normalized / magnitude, forward);
				// Forward part of the movement, in full turns: 0.314 forward on a 0.05 radius
				// gives 1 turn.
				magnitude = num * magnitude / wheelCircumference;
			}
			this.m_lastDistanceTravelled = magnitude;
		}
		else
		{
			// In the air the last spin rate eases to zero rather than stopping dead.
			this.m_lastDistanceTravelled = Tween.FramerateCompensatedTween(this.m_lastDistanceTravelled, 0f, 3f, GameTime.DeltaTime * timeScale);
		}
		this.m_wheelDistanceTravelled += this.m_lastDistanceTravelled;
		Quaternion quaternion = Quaternion.Euler(this.m_wheelDistanceTravelled * 360f, 0f, 0f);
		Quaternion quaternion2 = Quaternion.identity;
		float maxSteeringAngle = this.MaxSteeringAngle;
		steeringAngle = Mathf.Clamp(steeringAngle, -maxSteeringAngle, maxSteeringAngle);
		this.m_currentSteering = Tween.FramerateCompensatedTween(this.m_currentSteering, steeringAngle, 5f, GameTime.DeltaTime * timeScale);
		quaternion2 = Quaternion.Euler(0f, this.m_currentSteering, 0f);
		// Steering is applied after the spin, so the wheel turns about its up axis without tilting
		// its spin axis.
		quaternion = quaternion2 * quaternion;
		return quaternion;
	}

	private float GetTrackScrolling(ref Vector3 forward, float timeScale)
	{
		Vector3 lhs = Vector3.zero;
		if (this.m_groundHit && this.m_lastGroundHit)
		{
			lhs = (this.m_groundPos - this.m_lastGroundPos) * timeScale;
		}
		// Zero movement normalizes to zero, so the track holds still.
		float num = Vector3.Dot(lhs.normalized, forward);
		float d = num * lhs.magnitude;
		this.m_wheelDistanceTravelled += d;
		// Wraps the offset into [0, 1) so it stays small however far the vehicle drives.
		float num2 = FloatExtensions.Mod(this.m_wheelDistanceTravelled * this.ScrollingFactor, 1f);
		return num2;
	}
}
