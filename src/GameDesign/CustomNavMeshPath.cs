using System.Collections.Generic;
using UnityEngine;

namespace GameDesign
{
    /// <summary>
    /// This class stores a single navmeshpath with a bunch of extra bits for navigation
    /// </summary>
    public class CustomNavMeshPath
    {
        // Sets the main path and copies its corners and status
        public NavMeshPath Path
        {
            set
            {
                // Corners are copied into the list, so removing corners later leaves the stored
                // NavMeshPath untouched.
                m_path = value;
                m_corners.Clear();
                m_corners.AddRange(m_path.corners);
                m_status = m_path.status;
            }
        }

        public void Reset()
        {
            // Reports PathComplete with no corners. The empty corner list is what makes the next
            // calculation run immediately.
            m_path.ClearCorners();
            m_corners.Clear();
            m_status = NavMeshPathStatus.PathComplete;
        }
        
        // Gets or sets the corners for this navmshpath
        public List<Vector3> Corners { get { return m_corners; } set{ m_corners = value; } }

        // Gets or sets the status this path
        public NavMeshPathStatus Status { get { return m_status; } set { m_status = value; } }

        NavMeshPath m_path = null;
        List<Vector3> m_corners = null;
        NavMeshPathStatus m_status = default(NavMeshPathStatus);
        
        // Constructor
        public CustomNavMeshPath(NavMeshPath newPath)
        {
            m_path = newPath;
            // The list starts as a copy of the given path's corners.
            m_corners = new List<Vector3>(m_path.corners); 
        }
    }
}
