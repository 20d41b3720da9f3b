/*
 * Holds serializable tuning for a local deathmatch camera: tilt, field of view and clip planes, a
 * minimum distance, margins in both screen and world space, separate smoothing strengths for
 * zooming in, zooming out and lateral motion, a respawn zoom-out duration, and audio listener
 * settings. Each value is read-only through a getter.
 */
using System;
using Engine;
using Engine.GVDB;
using Engine.Audio;
using UnityEngine;

[Serializable]
public class LocalDeathmatchCameraProperties
{
    // Exposed
    [SerializeField, Range(0.0f, 0.45f)] private float m_screenSpaceVerticalMargin = 0.0f;
    /// <summary>
    /// Range limits both screen-space margins to 0..0.45, but Range only constrains the inspector
    /// slider, not values set from code or in saved data.
    /// </summary>
    [SerializeField, Range(0.0f, 0.45f)] private float m_screenSpaceHorizontalMargin = 0.0f;

    /// <summary>
    /// Tilt is the only setting with a GVDBRange bound, 0 to 90 degrees; field of view is a
    /// GVDBType_Float with no bound.
    /// </summary>
    [SerializeField, GVDBRange(0.0f, 90.0f)]
    GVDBType_Float m_tiltAngle = (GVDBType_Float)15.0f;

    [SerializeField] 
    GVDBType_Float m_fieldOfView = (GVDBType_Float)60.0f;

    [SerializeField] private float m_nearClip = 0.3f;
    [SerializeField] private float m_farClip = 1000.0f;

    [SerializeField] private float m_minDistance = 50.0f;
    [SerializeField] private float m_worldSpaceVerticalMargin = 10.0f;
    [SerializeField] private float m_worldSpaceHorizontalMargin = 10.0f;

    /// <summary>
    /// Zoom-in and zoom-out smoothing are separate values, defaulting to 2 and 10.
    /// </summary>
    [SerializeField] private float m_zoomInSmoothingStrength = 2.0f;
    [SerializeField] private float m_zoomOutSmoothingStrength = 10.0f;

    [SerializeField] private float m_lateralSmoothingStrength = 10.0f;
    [SerializeField] private float m_respawnZoomOutDuration = 2.0f;

    [SerializeField] private ListenerProperties m_listenerProperties = new ListenerProperties();

    // Getters
    public GVDBType_Float TiltAngle
    {
        get { return m_tiltAngle; }
    }

    public GVDBType_Float FieldOfView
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

    public float MinDistance
    {
        get { return m_minDistance; }
    }

    public float WorldSpaceVerticalMargin
    {
        get { return m_worldSpaceVerticalMargin; }
    }

    public float WorldSpaceHorizontalMargin
    {
        get { return m_worldSpaceHorizontalMargin; }
    }

    public float ScreenSpaceVerticalMargin
    {
        get { return m_screenSpaceVerticalMargin; }
    }

    public float ScreenSpaceHorizontalMargin
    {
        get { return m_screenSpaceHorizontalMargin; }
    }

    public float ZoomInSmoothingStrength
    {
        get { return m_zoomInSmoothingStrength; }
    }

    public float ZoomOutSmoothingStrength
    {
        get { return m_zoomOutSmoothingStrength; }
    }

    public float LateralSmoothingStrength
    {
        get { return m_lateralSmoothingStrength; }
    }

    public float RespawnZoomOutDuration
    {
        get { return m_respawnZoomOutDuration; }
    }

    public ListenerProperties ListenerProperties
    {
        get { return m_listenerProperties; }
    }
}
