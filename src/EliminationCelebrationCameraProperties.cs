/*
 * Holds the serializable tuning for a camera that animates toward a winning vehicle: the final
 * vertical and horizontal tilt angles and distance it reaches, the curves shaping how distance and
 * each rotation progress, the full, minimum and blend durations, the obstruction probing settings,
 * and the lens values. Each field is private and exposed only through a read-only getter, so
 * values come from serialized data or from the initializers here.
 */
using System;
using Engine.GVDB;
using UnityEngine;

/// <summary>
/// [Serializable] lets Unity store an instance inline inside whatever asset or component declares a
/// field of this type, so renaming a private field here loses its saved value.
/// </summary>
[Serializable]
public class EliminationCelebrationCameraProperties
{    
    [Tooltip("The angle the final camera orientation makes with the ground")] 
	[SerializeField, GVDBRange(0.0f, 90.0f)] 
	private GVDBType_Float m_verticalTiltAngle = (GVDBType_Float)15.0f;

    /// <summary>
    /// Unlike the vertical angle, this range is symmetric, -90 to 90, so the sign of the value
    /// chooses which side of the facing direction the camera ends on.
    /// </summary>
    [Tooltip("The angle the final camera orientation makes relative to the vehicle facing direction")] 
	[SerializeField, GVDBRange(-90.0f, 90.0f)] 
	private GVDBType_Float m_horizontalTiltAngle = (GVDBType_Float)15.0f;

    [Tooltip("An offset that gets applied when a raycast determines there is something between the camera and the target (gets applied in multiple directions to find best fit)")] 
	[SerializeField, GVDBRange(0.0f, 90.0f)] 
	private GVDBType_Float m_obstructionOffsetAngle = (GVDBType_Float)15.0f;

    [Tooltip("The radius of the sphere to case when test the final position of the animated camera")] 
	[SerializeField, GVDBRange(0.0f, 20.0f)] 
	private GVDBType_Float m_obstructionTestRadius = (GVDBType_Float)1.0f;

    /// <summary>
    /// This is a plain float rather than a GVDBType_Float and has no range attribute, so any value,
    /// including zero or a negative one, can be serialized.
    /// </summary>
    [Tooltip("The distance between the center of the winning vehicle and the camera")]
    [SerializeField]
    private float m_distance = 45.0f;
    
    [Tooltip("How long it takes for zoom and rotate animation")]
    [SerializeField]
    float m_animationDuration = 2.0f;

    [Tooltip("The minimum duration of the animation before it just snaps (animations are offset if the vehicle needs to be respawned")]
    [SerializeField]
    float m_minimumAnimDuration = 0.25f;

    [Tooltip("How long it takes for the game camera to transition to the (animating) dance camera")]
    [SerializeField]
    float m_animationBlendDuration = 0.5f;

    /// <summary>
    /// The default distance curve eases in and out from (0,0) to (1,1), while both rotation curves
    /// below default to a straight line over the same unit range.
    /// </summary>
    [Tooltip("Curve that controls how the distance to the winner gets animated")] 
    [SerializeField]
    AnimationCurve m_animatedDistanceCurve = AnimationCurve.EaseInOut(0.0f, 0.0f, 1.0f, 1.0f);

    [Tooltip("Curve that controls how the vertical rotation to the winner gets animated")] 
    [SerializeField]
    AnimationCurve m_animatedVerticalRotationCurve = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 1.0f);

    [Tooltip("Curve that controls how the horizontal rotation to the winner gets animated")] 
    [SerializeField]
    AnimationCurve m_animatedHorizontalRotationCurve = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 1.0f);

    /// <summary>
    /// Range only limits the inspector slider to 0..180; values set from code or edited directly in
    /// saved data are not clamped.
    /// </summary>
    [SerializeField, Range(0.0f, 180.0f)]
    private float m_fieldOfView = 60.0f;

    [SerializeField]
    float m_nearClip = 0.3f;

    [SerializeField]
    float m_farClip = 1000.0f;

    // Getters
    public GVDBType_Float VerticalTiltAngle
    {
        get { return m_verticalTiltAngle; }
    }

    public GVDBType_Float HorizontalTiltAngle
    {
        get { return m_horizontalTiltAngle; }
    }

    public GVDBType_Float ObstructionOffsetAngle
    {
        get { return m_obstructionOffsetAngle; }
    }

    public GVDBType_Float ObstructionTestRadius
    {
        get { return m_obstructionTestRadius; }
    }

    public float Distance
    {
        get { return m_distance; }
    }

    public AnimationCurve AnimatedDistanceCurve
    {
        get { return m_animatedDistanceCurve; }
    }

    public AnimationCurve AnimatedVerticalRotationCurve
    {
        get { return m_animatedVerticalRotationCurve; }
    }

    public AnimationCurve AnimatedHorizontalRotationCurve
    {
        get { return m_animatedHorizontalRotationCurve; }
    }

    public float AnimationDuration
    {
        get { return m_animationDuration; }
    }

    public float AnimationMinimumDuration
    {
        get { return m_minimumAnimDuration; }
    }

    public float AnimationBlendDuration
    {
        get { return m_animationBlendDuration; }
    }

     /// <summary>
     /// Lens values are returned unchanged; the near and far clips default to 0.3 and 1000.
     /// </summary>
     public float FieldOfView
     {
         get { return m_fieldOfView; }
     }

     public float NearClip
     {
         get { return m_nearClip; }
     }

     public float FarClip
     {
         get { return m_farClip; }
     }
}
