/*
 * Moves one object along the contraption's path spline during fixed updates, building on
 * GDTransporter's state flow. StartTransportation records the object's offset from the spline
 * start, StartMotion works out how long the run lasts from spline length and speed, and each fixed
 * step places the object through UpdatePosition: held at the start in PreMotion, advanced by a
 * 0..1 tween in Motion, held at the end in PostMotion. UpdatePosition also samples the velocity
 * that StopTransportation applies on release, unless a custom exit speed replaces it.
 */
using Engine;
using UnityEngine;

namespace GameDesign
{
//====================================================================================================
// Class
//====================================================================================================
public class GDSplineTransporter : GDTransporter
{
#region Member Data

	/// <summary>
	/// Set only in Initialise and dereferenced by every later method, so Initialise must first be
	/// given a GDContraptionSplineTransporterObject; any other type leaves this null.
	/// </summary>
	private GDContraptionSplineTransporterObject 	m_transporterContraption;

	/// <summary>
	/// Runs from m_motionDuration down to zero and drives the Motion tween.
	/// </summary>
	private float 									m_motionCountdownTimer;
	private float 									m_motionDuration;
	/// <summary>
	/// Counts the ease-in from InitialLerpDuration to zero across all three states; while above
	/// zero, UpdatePosition reshapes m_initialOffset.
	/// </summary>
	private float 									m_initialLerpCountdownTimer;
	private Vector3 								m_initialOffset;
	private Vector3 								m_currentOffset;
	/// <summary>
	/// Position seen on the previous UpdatePosition call, used to sample m_currentVelocity as a
	/// difference over one fixed step.
	/// </summary>
	private Vector3									m_previousPosition;
	private Vector3									m_currentVelocity;

#endregion // Member Data

#region Public Methods

	public override void Initialise(GDContraptionTransporterObject contraption)
	{
		base.Initialise(contraption);
			
		m_transporterContraption = contraption as GDContraptionSplineTransporterObject;
	}

	public override void StartTransportation(GDObject obj)
	{
		base.StartTransportation(obj);

		GDContraptionSplineTransporter transporterAsset = m_transporterContraption.TransporterAsset;
		m_initialLerpCountdownTimer = transporterAsset.InitialLerpDuration;

		// Offset from the spline start, so an object entering beside the path starts from where it
		// is instead of snapping onto the spline.
		m_currentOffset = m_object.CachedPosition - m_transporterContraption.PathSpline.GetStart();
		m_initialOffset = m_currentOffset;
		// Seeds the velocity sample so the first UpdatePosition measures movement from the entry
		// point.
		m_previousPosition = m_object.CachedPosition;
	}

	public override void StartMotion(double startTime, float ejectionDelay = 0.0f)
	{
		base.StartMotion(startTime, ejectionDelay);

		GDContraptionSplineTransporter transporterAsset = m_transporterContraption.TransporterAsset;

		float splineLength = m_transporterContraption.PathSpline.GetLength();
		double duration = splineLength / transporterAsset.BaseSpeed;
		// This is the absolute end time; subtracting the current game time keeps late starts in
		// step, e.g. a 2 second run started 0.5 seconds ago leaves 1.5, and a start older than the
		// run leaves 0.
		double remainingDuration = m_startTime + duration;

		float timeDiff = (float)(remainingDuration - GameTime.Time);
		m_motionDuration = Mathf.Max(timeDiff, 0.0f);
		m_motionCountdownTimer = m_motionDuration;
	}

	public override void StopTransportation(bool force = false)
	{
		// Kept in a local because base.StopTransportation clears m_object, and UpdatePosition must
		// run before that call while the object is still set.
		GDObject currentObject = m_object;

		// Set the transform to the exit of the spline
		UpdatePosition(1.0f);

		// It's easier to force update the object position here, as it is not trivial to tell what behaviour expects the new position value now
		if (force)
		{
			currentObject.UpdateCachedTransformFromRigidBody();
		}

		base.StopTransportation();

		GDContraptionSplineTransporter transporterAsset = m_transporterContraption.TransporterAsset;
		float splineLength = m_transporterContraption.PathSpline.GetLength();

		Rigidbody rigidbody = currentObject.GetRigidBody();

		// Starts from the rigidbody pose when there is one, since UpdatePosition wrote the end
		// position into the rigidbody rather than the cached transform.
		GenericTransform transform = GenericTransform.Identity;

		if (rigidbody != null)
		{
			transform.Position = rigidbody.position;
			transform.Rotation = rigidbody.rotation;
		}
		else
		{
			transform.Position = currentObject.CachedPosition;
			transform.Rotation = currentObject.CachedRotation;
		}
		switch (transporterAsset.ExitSpeedMode)
		{
		case GDContraptionSplineTransporter.EExitSpeedMode.Automatic:
		{
				// m_currentVelocity still holds the last sampled velocity; LookRotation turns the
				// object to face it while keeping its up vector.
				if (transporterAsset.AlignToVelocityOnExit == true)
				{
					// Set the exit rotation so that it maintains the exit velocity, i.e. that the forward direction of the object is going to align to the direction it's travelling. 
					// If not done the objet will look like it's going back the way it came. As it will for a short time until it can turn around.
					transform.Rotation = Quaternion.LookRotation(m_currentVelocity, transform.Up);
				}
			}
			break;

		case GDContraptionSplineTransporter.EExitSpeedMode.Custom:
		default:
			{
				Vector3 forward;
				if (m_transporterContraption.ExitDirectionNode != null)
				{
					transform.Rotation = m_transporterContraption.ExitDirectionNode.transform.rotation;
					forward = transform.Rotation * Vector3.forward;
				}
				else
				{
					// The tangent is sampled at the full spline length, which is the exit end,
					// since the spline is addressed by distance as in UpdatePosition.
					forward = m_transporterContraption.PathSpline.GetTangent(splineLength);
					transform.Rotation = Quaternion.LookRotation(forward, transform.Up);
				}

				Vector3 velocity = transporterAsset.ExitSpeed * forward;
				m_currentVelocity = velocity;
			}
			break;
		}

		// Without a rigidbody only the pose is applied, not the computed velocity.
		if (rigidbody != null)
		{
			rigidbody.velocity = m_currentVelocity;
		}

		GDContext context = m_transporterContraption.Context;
		currentObject.SetTransform(transform, ref context);
	}

	public override void OnFixedUpdateTransportation()
	{
		switch (m_state)
		{
			case EState.PreMotion:
				UpdatePosition(0.0f);
				m_initialLerpCountdownTimer = Mathf.Max(0.0f, m_initialLerpCountdownTimer - Time.fixedDeltaTime);
				break;

			case EState.Motion:
			{
				float currentTween;
				// A zero duration (a start older than the run, see StartMotion) gives tween 1 and
				// ends motion on the first step without dividing by zero.
				if (m_motionDuration == 0)
				{
					currentTween = 1;
				}
				else
				{
					// The tween is taken before the timer is decremented, so the first Motion step
					// places the object at tween 0; e.g. duration 2 with 0.5 left gives 0.75.
					currentTween = 1.0f - m_motionCountdownTimer / m_motionDuration;
				}

				if (currentTween >= 1.0f)
				{
					UpdatePosition(1.0f);
					// StopMotion either releases the object at once through StopTransportation or
					// switches to PostMotion.
					StopMotion();
				}
				else
				{
					m_motionCountdownTimer -= Time.fixedDeltaTime;
					UpdatePosition(currentTween);

					m_initialLerpCountdownTimer = Mathf.Max(0.0f, m_initialLerpCountdownTimer - Time.fixedDeltaTime);
				}
			}
			break;

			case EState.PostMotion:
				UpdatePosition(1.0f);
				m_initialLerpCountdownTimer = Mathf.Max(0.0f, m_initialLerpCountdownTimer - Time.fixedDeltaTime);
 				break;
		}
	}

	public override void DebugDraw()
	{
		base.DebugDraw();
		if (m_motionDuration > 0)
		{
			float currentTween = 1.0f - m_motionCountdownTimer / m_motionDuration;
			Vector3 position = m_transporterContraption.PathSpline.GetPosition(currentTween);
		}
	}

#endregion // Public Methods

#region Private Methods

	private void UpdatePosition(float currentSplineTween)
	{
		GDContraptionSplineTransporter transporterAsset = m_transporterContraption.TransporterAsset;
		float splineLength = m_transporterContraption.PathSpline.GetLength();

		// The position curve remaps the tween to a fraction of the spline length, which
		// GetPosition takes as a distance.
		float interpolatedSplineValue = transporterAsset.PositionCurve.Evaluate(currentSplineTween);
		float currentSplineDistance = splineLength * interpolatedSplineValue;
		Vector3 position = m_transporterContraption.PathSpline.GetPosition(currentSplineDistance);
		Vector3 currentPosition = m_object.CachedPosition;

		float currentOffsetSplineValue = transporterAsset.OffsetCurve.Evaluate(currentSplineTween);

		float initialWeight = 1.0f;
		// Skipped when InitialLerpDuration is zero, since the countdown then starts at zero and
		// the division below never runs.
		if (m_initialLerpCountdownTimer > 0)
		{
			initialWeight = 1.0f - m_initialLerpCountdownTimer / transporterAsset.InitialLerpDuration;

			Vector3 diff = currentPosition - position;

			// At weight 0 the stored offset becomes the one that keeps the object where it is; as
			// the weight rises to 1 the stored offset is left unchanged, so the object eases from
			// its entry point onto the offset path. Zero or negative curve values skip this rather
			// than divide by them.
			if (currentOffsetSplineValue > 0)
			{
				Vector3 requiredOffset = diff / currentOffsetSplineValue; // The offset required to make it so that when we multiply it by the current curve position we get the current position
				m_initialOffset = Vector3.Lerp(requiredOffset, m_initialOffset, initialWeight);
			}
		}

		// Equals m_initialOffset scaled by the offset curve value, which Lerp clamps to 0..1.
		Vector3 offset = Vector3.Lerp(Vector3.zero, m_initialOffset, currentOffsetSplineValue);

		Vector3 desiredPosition = position + offset;
		// Only MotionConstraint of the gap is covered each step, so below 1 the object trails its
		// target.
		Vector3 targetPosition = Vector3.Lerp(currentPosition, desiredPosition, transporterAsset.MotionConstraint);

		// Set the transform
		Rigidbody rigidbody = m_object.GetRigidBody();
		if (rigidbody != null)
		{
			rigidbody.position = targetPosition;
		}
		else
		{
			GenericTransform transform = new GenericTransform(m_object);
			transform.Position = targetPosition;

			GDContext context = m_object.Context;
			m_object.SetTransform(transform, ref context);
		}

		// Velocity is set in StopTransportation
		m_currentVelocity = (currentPosition - m_previousPosition ) / Time.fixedDeltaTime;

		m_previousPosition = currentPosition;
	}
	
#endregion // Private Methods
}
}
