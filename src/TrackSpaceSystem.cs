/*
 * Builds the level's track space from the scene's TrackSpaceComponent and answers where, and
 * facing which way, to respawn a vehicle at a given distance along the track. Initialise must run
 * before the queries. It creates the TrackSpace, a mapping from track-space distance onto the
 * respawn spline when one is set, and a mapping on every AI spline. With no component, or no
 * respawn spline, the respawn queries return neutral defaults.
 */
using UnityEngine;
using System.Collections.Generic;
using GameDesign;

public class TrackSpaceSystem : GameSubsystem
{
    //===========================================================================
    // Public methods:
    //===========================================================================
    public TrackSpaceSystem()
    {
        s_instance = this;
    }
    
    new public static TrackSpaceSystem Instance()
    {
        return s_instance;   
    }
    
    public override void OnDestroy()
    {
        if (m_trackSpace != null)
        {
            m_trackSpace.OnDestroy();
        }
        
        s_instance = null;
    }

    /// <summary>
    /// Null when Initialise found no component or the component has no AI splines. Otherwise it is
    /// the component's own list, and each entry has had its Mapping assigned.
    /// </summary>
    public List<Engine.AISplineComponent> AISplines
    {
        get
        {
            return m_AISplines;
        }
    }
    
    public Engine.TrackSpace GetTrackSpace()
    {
        return m_trackSpace;
    }
    
    public Vector3 GetRespawnPosition(float trackSpaceDistance)
    {
        if (m_respawnSplineMapping != null)
        {
            // The mapping converts a distance measured along the track space into a distance along
            // the respawn spline, and the spline turns that into a world position.
            float distance = m_respawnSplineMapping.GetSplineDistance(trackSpaceDistance);
            return m_respawnSpline.GetPosition(distance);
        }
        return Vector3.zero;
    }
    
    public Engine.GenericTransform GetRespawnTransform(float trackSpaceDistance)
    {
        if (m_respawnSplineMapping != null)
        {
            float distance = m_respawnSplineMapping.GetSplineDistance(trackSpaceDistance);
            Vector3 position = m_respawnSpline.GetPosition(distance);
            Vector3 tangent = m_respawnSpline.GetTangent(distance);
            // Zeroing y keeps the rotation level: for a tangent of (0.6, 0.8, 0), the vehicle
            // faces along +x instead of pitching up the slope.
            tangent.y = 0.0f;
            Quaternion rotation = Quaternion.LookRotation(tangent);

            return new Engine.GenericTransform(position, rotation, Vector3.one);
        }
        return Engine.GenericTransform.Identity;
    }
    
    //===========================================================================
    // Public overrides:
    //===========================================================================
    public override void Initialise()
    {
        // FindObjectOfType returns a single component, so only one track space per scene is used.
        Engine.TrackSpaceComponent trackSpaceComponent = GameObject.FindObjectOfType<Engine.TrackSpaceComponent>();
        if (trackSpaceComponent != null)
        {
            m_trackSpace = new Engine.TrackSpace(trackSpaceComponent);

            if(trackSpaceComponent.RespawnSpline != null)
            {
                m_respawnSpline = trackSpaceComponent.RespawnSpline;
                m_respawnSplineMapping = new Engine.TrackSpaceMapping(m_trackSpace, m_respawnSpline);
            }

            if (trackSpaceComponent.AISplines != null)
            {
                m_AISplines = trackSpaceComponent.AISplines;
                for (int i = 0; i < m_AISplines.Count; i += 1)
                {
                    Engine.AISplineComponent AISpline = m_AISplines[i];
                    AISpline.Mapping = new Engine.TrackSpaceMapping(m_trackSpace, AISpline);
                }
            }
        }
        else
        {
            m_trackSpace = null;
        }
    }

    //===========================================================================
    // Private data:
    //===========================================================================
    private static TrackSpaceSystem s_instance = null;
    private Engine.TrackSpace m_trackSpace = null;
    
    private Engine.SplineComponent m_respawnSpline;
    private Engine.TrackSpaceMapping m_respawnSplineMapping;
    
    private List<Engine.AISplineComponent> m_AISplines;
}
