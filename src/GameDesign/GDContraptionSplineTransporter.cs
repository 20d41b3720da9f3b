/*
 * Configures a transporter that drags objects along a spline: travel speed, a curve remapping
 * normalised time to distance along the spline, an ease-in period, attraction strength, an offset
 * curve and how exit speed is chosen. GDSplineTransporter reads these through TransporterAsset
 * during its fixed-step updates and on release, and CreateTransporter is how an instance of that
 * class is obtained.
 */
using System;
using UnityEngine;

namespace GameDesign
{
//====================================================================================================
// Template Class
//====================================================================================================
public class GDContraptionSplineTransporter : GDContraptionTransporter
{
#region Enums

	/// <summary>
	/// Automatic keeps the velocity sampled on the object's last fixed step; Custom, and any value
	/// outside the enum, sets velocity to ExitSpeed along the exit node's forward axis or, with no
	/// node, along the spline tangent at its end.
	/// </summary>
	public enum EExitSpeedMode
	{
		Automatic = 0,
		Custom = 1
	}

#endregion // Enums

#region Serialized Fields

	/// <summary>
	/// Motion time is spline length divided by this speed, e.g. a 40-unit spline at 20 takes 2
	/// seconds; the position curve then decides where on the spline each moment falls.
	/// </summary>
	[Tooltip("Speed (in units/s) at which the attractor goes along the spline")]
	[SerializeField] private float m_baseSpeed = 20.0f;
	[Tooltip("The position of the attractor on the spline in relation with normalised time")]
	[SerializeField] private AnimationCurve m_positionCurve = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 1.0f);
	[Tooltip("Time it takes to interpolate from the current position to the driven position")]
	[SerializeField] private float m_initialLerpDuration = 1.0f;
	/// <summary>
	/// Each fixed step moves the object this fraction of the way to its target, e.g. 0.9 takes it
	/// from 0 to 9 when the target is 10 units away.
	/// </summary>
	[Range(0.0f, 1.0f)]
	[Tooltip("Defines how strong the attractor is. 0 = no attraction, 1 = rigid movement")]
	[SerializeField] private float m_motionConstraint = 0.9f;
	/// <summary>
	/// Scales the offset the object had from the spline start; Vector3.Lerp clamps the curve value
	/// to 0..1, so 1 keeps the full offset and 0 pulls the object onto the spline.
	/// </summary>
	[Tooltip("How the offset to the spline gets affected over the duration of travel")]
	[SerializeField] private AnimationCurve m_offsetCurve = AnimationCurve.Linear(0.0f, 1.0f, 1.0f, 1.0f);

	[Tooltip("How the exit speed is calculated. Automatic calculates the exit speed depending on the travel speed.")]
	[SerializeField] private EExitSpeedMode m_exitSpeedMode = EExitSpeedMode.Automatic;
	[Tooltip("The speed at which the object will be flung out of the transporter. Used only if 'Exit Speed Mode' is set to Custom.")]
	[SerializeField] private float m_exitSpeed = 0.0f;
	/// <summary>
	/// Read only in the Automatic exit branch; Custom mode always sets the rotation from the exit
	/// node or tangent.
	/// </summary>
	[SerializeField][Tooltip("Whether the object should be aligned to the exit velocity on exit.")] private bool m_alignToVelocityOnExit = false;

#endregion // Serialized Fields

#region Properties

	public float BaseSpeed
	{
		get
		{
			return m_baseSpeed;
		}
	}

	public AnimationCurve PositionCurve
	{
		get
		{
			return m_positionCurve;
		}
	}

	public float InitialLerpDuration
	{
		get
		{
			return m_initialLerpDuration;
		}
	}

	public float MotionConstraint
	{
		get
		{
			return m_motionConstraint;
		}
	}
	public AnimationCurve OffsetCurve
	{
		get
		{
			return m_offsetCurve;
		}
	}

	public EExitSpeedMode ExitSpeedMode
	{
		get
		{
			return m_exitSpeedMode;
		}
	}

	public float ExitSpeed
	{
		get
		{
			return m_exitSpeed;
		}
	}

	public bool AlignToVelocityOnExit
	{
		get
		{
			return m_alignToVelocityOnExit;
		}
	}

#endregion // Properties

#region Public Methods

	public override GDTransporter CreateTransporter()
	{
		return new GDSplineTransporter();
	}

#endregion // Public Methods
}
}
