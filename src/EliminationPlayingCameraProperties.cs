/*
 * Holds serializable tuning for a camera used during elimination play. It carries the same tilt,
 * centre offset and look-ahead settings as the top-down camera properties, plus spread thresholds,
 * a distance range, an overtime zoom floor, a choice of spread measurement method, per-archetype
 * settings and audio listener settings. Each field is private and is reached only through a
 * read-only getter.
 */
using System;
using Engine;
using Engine.GVDB;
using Engine.Audio;
using Gameplay;
using UnityEngine;

[Serializable]
public class EliminationPlayingCameraProperties
{        
    /// <summary>
    /// Unity serializes enum fields by their integer value, so reordering or inserting members
    /// changes which method saved data selects; Variance is pinned to 0 and the other members
    /// follow in declaration order.
    /// </summary>
    public enum SpreadMeasurementMethod
    {
        Variance=0,
        MaxDistanceToCenter, 
        MaxDistanceBetweenCars, 
        DistanceBetweenFirstAndLast
    }

    // Exposed
    [SerializeField] private Vector2 m_cameraCentreOffset = new Vector2(0.0f, 0.0f);

    /// <summary>
    /// GVDBRange bounds the tilt to 0..90 degrees; the other GVDBType_Float fields below carry no
    /// range, so their thresholds and distances accept any value.
    /// </summary>
    [SerializeField, GVDBRange(0.0f, 90.0f)] GVDBType_Float 
        m_tiltAngle = (GVDBType_Float)15.0f;

    [SerializeField] GVDBType_Float 
        m_lookAheadMaxDistance = (GVDBType_Float)10.0f;

    [SerializeField] GVDBType_Float 
        m_lookAheadStrength = (GVDBType_Float)5.0f;

    [SerializeField] GVDBType_Float 
        m_recenterStrength = (GVDBType_Float)5.0f;

    /// <summary>
    /// The Threshod spelling is shared by the field and getter names; serialized data is keyed by
    /// the field name, so renaming the field drops saved values.
    /// </summary>
    [SerializeField] GVDBType_Float 
        m_forwardAccelerationThreshod = (GVDBType_Float)20.0f;

    [SerializeField] GVDBType_Float 
        m_lateralAccelerationThreshod = (GVDBType_Float)10.0f;

    [SerializeField] GVDBType_Float 
        m_speedThreshold = (GVDBType_Float)10.0f;

    [SerializeField] GVDBType_Float 
        m_speedLookAheadMultiplier = (GVDBType_Float)0.5f;

    [SerializeField] GVDBType_Float 
        m_minSpreadThreshold = (GVDBType_Float)0.0f;

    [SerializeField] GVDBType_Float 
        m_maxSpreadThreshold = (GVDBType_Float)1000.0f;
    
    [SerializeField] GVDBType_Float 
        m_minDistance = (GVDBType_Float)0.0f;

    [SerializeField] GVDBType_Float 
        m_maxDistance = (GVDBType_Float)1000.0f;
    
    /// <summary>
    /// This is a plain float, so unlike the GVDBType_Float settings around it, it needs no cast and
    /// defaults to 0.2.
    /// </summary>
    [SerializeField] float 
        m_overtimeZoomMinScalar = 0.2f;

    [SerializeField] SpreadMeasurementMethod 
        m_spreadMeasurementMethod = SpreadMeasurementMethod.MaxDistanceToCenter;

    // Game archetype
    [SerializeField] 
    EliminationPlayingCameraPropertiesGameArchetypeSpecificArray
        m_gameArchetypeSpecific = new EliminationPlayingCameraPropertiesGameArchetypeSpecificArray();

    // Audio
    [SerializeField] private ListenerProperties m_listenerProperties = new ListenerProperties();

    // Getters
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

    public GVDBType_Float MinSpreadthreshold
    {
        get { return m_minSpreadThreshold; }
    }

    public GVDBType_Float MaxSpreadthreshold
    {
        get { return m_maxSpreadThreshold; }
    }

    public GVDBType_Float MinDistance
    {
        get { return m_minDistance; }
    }

    public GVDBType_Float MaxDistance
    {
        get { return m_maxDistance; }
    }

    public float OvertimeZoomMinScalar
    {
        get { return m_overtimeZoomMinScalar; }
    }

    /// <summary>
    /// This getter is named differently from its field; it returns the serialized choice, which
    /// defaults to MaxDistanceToCenter.
    /// </summary>
    public SpreadMeasurementMethod ActiveSpreadMeasurementMethod
    {
        get { return m_spreadMeasurementMethod; }
    }

    public EliminationPlayingCameraPropertiesGameArchetypeSpecificArray GameArchetypeSpecific
    {
        get { return m_gameArchetypeSpecific; }
    }

    public ListenerProperties ListenerProperties
    {
        get { return m_listenerProperties; }
    }
}
