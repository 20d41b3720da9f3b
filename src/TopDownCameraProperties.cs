/*
 * Holds the serializable tuning read by CameraLogicTopDown: the follow model, tilt and centre
 * offset, look-ahead limits and rates, acceleration and speed thresholds, per-archetype settings
 * indexed by the archetype cast to int, and audio listener settings. Each value is read-only
 * through a getter.
 */
using System;
using Engine;
using Engine.GVDB;
using Engine.Audio;
using UnityEngine;
using Gameplay;

[Serializable]
public class TopDownCameraProperties
{        
    // Exposed
    [SerializeField] private CameraLogicTopDown.Model m_model = CameraLogicTopDown.Model.Speed;
    /// <summary>
    /// The logic scales this by the zoom factor, then moves the camera by x against its own right
    /// axis and by y against its own up axis.
    /// </summary>
    [SerializeField] private Vector2 m_cameraCentreOffset = new Vector2(0.0f, 0.0f);

    /// <summary>
    /// The value is in degrees, bounded 0 to 90. The logic converts it to radians and uses its
    /// cosine for the height part and its sine to pull back along the pan direction, so 0 looks
    /// straight down.
    /// </summary>
    [SerializeField, GVDBRange(0.0f, 90.0f)] GVDBType_Float 
        m_tiltAngle = (GVDBType_Float)15.0f;

    [SerializeField] GVDBType_Float 
        m_lookAheadMaxDistance = (GVDBType_Float)10.0f;

    [SerializeField] GVDBType_Float 
        m_lookAheadStrength = (GVDBType_Float)5.0f;

    [SerializeField] GVDBType_Float 
        m_recenterStrength = (GVDBType_Float)5.0f;

    [SerializeField] GVDBType_Float 
        m_forwardAccelerationThreshod = (GVDBType_Float)20.0f;

    [SerializeField] GVDBType_Float 
        m_lateralAccelerationThreshod = (GVDBType_Float)10.0f;

    /// <summary>
    /// In the Speed model the look-ahead target is (forward speed - threshold) * multiplier. A
    /// speed of 30 with the defaults 10 and 0.5 gives 10, which is the default max distance; below
    /// the threshold the target is 0.
    /// </summary>
    [SerializeField] GVDBType_Float 
        m_speedThreshold = (GVDBType_Float)10.0f;

    [SerializeField] GVDBType_Float 
        m_speedLookAheadMultiplier = (GVDBType_Float)0.5f;

    // Game archetype
    [SerializeField] 
    TopDownCameraPropertiesGameArchetypeSpecificArray 
        m_gameArchetypeSpecific = new TopDownCameraPropertiesGameArchetypeSpecificArray();
    
    [SerializeField] private ListenerProperties m_listenerProperties = new ListenerProperties();

    // Getters
    public CameraLogicTopDown.Model Model
    {
        get { return m_model; }
    }	

    public Vector2 CameraCentreOffset
	{
		get { return m_cameraCentreOffset; }
	}
	
	public GVDBType_Float TiltAngle
    {
        get { return m_tiltAngle; }
    }

    public GVDBType_Float LookAheadMaxDistance
    {
        get { return m_lookAheadMaxDistance; }
    }

    public GVDBType_Float LookAheadStrength
    {
        get { return m_lookAheadStrength; }
    }

    public GVDBType_Float RecenterStrength
    {
        get { return m_recenterStrength; }
    }

    public GVDBType_Float ForwardAccelerationThreshod
    {
        get { return m_forwardAccelerationThreshod; }
    }

    public GVDBType_Float LateralAccelerationThreshod
    {
        get { return m_lateralAccelerationThreshod; }
    }

    public GVDBType_Float SpeedThreshold
    {
        get { return m_speedThreshold; }
    }

    public GVDBType_Float SpeedLookAheadMultiplier 
    { 
        get { return m_speedLookAheadMultiplier; } 
    }

    public TopDownCameraPropertiesGameArchetypeSpecificArray GameArchetypeSpecific
    {
        get { return m_gameArchetypeSpecific; }
    }

    public ListenerProperties ListenerProperties
    {
        get { return m_listenerProperties; }
    }
}
