using UnityEngine;
using System;

namespace Engine
{
    /// <summary>
    /// Runtime cache of a TrackSpaceComponent. For each line it stores its endpoints, its track
    /// distance, its section length and the intersection with the next line. It maps world points
    /// to distance along the track.
    /// </summary>
    public class TrackSpace
    {
        struct Checkpoint
        {
            public float m_distance;            //Distance in trackspace
            public float m_length;
            public Vector3 m_innerPoint;
            public Vector3 m_outerPoint;
            public Vector3 m_intersectionPoint; //Point where the inner and outer lines for this section intersect
        }

        /// <summary>
        /// The component may hold at most this many AI splines. Unused slots stay null.
        /// </summary>
        private const int c_maxAISplines = 6;

        private static TrackSpace s_instance = null;
        private TrackSpaceComponent m_trackSpaceObject;
        private float m_trackLength;
        private Checkpoint[] m_checkpoints;
        private TrackSpaceZone[] m_zones;
        protected AISplineComponent[] m_AISplines = new AISplineComponent[c_maxAISplines];
        
        public TrackSpace( TrackSpaceComponent trackSpaceObject )
        {
            // A second instance only logs an error and is not registered. Instance keeps returning
            // the first one until OnDestroy clears it.
            if (s_instance != null)
            {
                Debug.LogError("Should never create multiple instances of TrackSpace");
            }
            else
            {
                s_instance = this;
            }

            m_trackSpaceObject = trackSpaceObject;
            m_trackLength = m_trackSpaceObject.GetTrackLength();

            int numCheckpoints = m_trackSpaceObject.LineList.Count;
            m_checkpoints = new Checkpoint[numCheckpoints];
            for( int i=0; i<numCheckpoints; ++i )
            {
                TrackSpaceComponent.TrackSpaceLine line = m_trackSpaceObject.LineList[i];
                m_checkpoints[i].m_innerPoint = m_trackSpaceObject.InnerSpline.GetPosition(line.m_innerDistance);
                m_checkpoints[i].m_outerPoint = m_trackSpaceObject.OuterSpline.GetPosition(line.m_outerDistance);
                m_checkpoints[i].m_distance = m_trackSpaceObject.GetTrackDistanceOfLine( i );
            }

            // Setup intersections and lengths seperately so we don't have to recalculate point data
            for(int i=0; i<numCheckpoints; ++i)
            {
                // The last checkpoint pairs with the first, closing the loop.
                int nextIndex = (i + 1) % numCheckpoints;
                bool isValid;
                m_checkpoints[i].m_intersectionPoint = TrackSpaceUtils.Intersect2DLines(m_checkpoints[i].m_innerPoint, m_checkpoints[i].m_outerPoint, m_checkpoints[nextIndex].m_innerPoint, m_checkpoints[nextIndex].m_outerPoint, out isValid );
                m_checkpoints[i].m_length = (nextIndex == 0 ? m_trackLength : m_checkpoints[nextIndex].m_distance) - m_checkpoints[i].m_distance;
            }

            // Indexed by zone type, so each type holds at most one zone. A later zone of the same
            // type replaces an earlier one.
            m_zones = new TrackSpaceZone[EnumUtils.Count<TrackSpaceZoneType>()];
            for(int i=0; i<m_trackSpaceObject.ZoneList.Count; ++i)
            {
                TrackSpaceZone zone = m_trackSpaceObject.ZoneList[i];
                m_zones[ (int)zone.Type ] = zone;
            }

            m_AISplines = new AISplineComponent[c_maxAISplines];
            for (int i = 0; i < m_trackSpaceObject.AISplines.Count; ++i)
            {
                AISplineComponent spline = m_trackSpaceObject.AISplines[i];
                m_AISplines[i] = spline;
            }
            
        }

        public static TrackSpace Instance()
        {
            return s_instance;
        }

        public void OnDestroy()
        {
            s_instance = null;
        }

        public float GetTrackLength()
        {
            return m_trackLength;
        }

        /// <summary>
        /// Returns the tweened distance of the closest track piece to the given point in the world.
        /// </summary>
        /// <param name="point">The point in world space</param>
        /// <param name="distance">The tweened distance between the two closest points on the Track Space</param>
        /// <returns>Whether a distance was found</returns>
        public bool GetTrackSpaceDistanceExhaustive( Vector3 point, out float distance )
        {
            // Tests every section and keeps the one with the lowest error. Returns false only if
            // no section reports a match.
            bool distanceSet = false; 
            float bestError = 0;
            distance = 0;

            // Loop over the whole track to find the best match
            for( int i=0; i<m_checkpoints.Length; ++i )
            {
                Checkpoint seg1 = m_checkpoints[i];
                Checkpoint seg2 = m_checkpoints[ (i+1) % m_checkpoints.Length ];

                float error;
                bool found;
                float length = TrackSpaceUtils.GetTween(point, seg1.m_innerPoint, seg1.m_outerPoint, seg2.m_innerPoint, seg2.m_outerPoint, seg1.m_intersectionPoint, out found, out error );

                //Found the best plane for representing this track space point
                //Does multiple tests, but I see no obvious way to simplify it any further without reducing accuracy
                if( found )
                {
                    // Only set anything if its less inaccurate than the previous results
                    if( !distanceSet || error < bestError )
                    {
                        // The tween is a fraction along the section. For example, a section
                        // starting at 40 with length 20 and a tween of 0.25 gives 45.
                        distance = seg1.m_distance + length * seg1.m_length;
                        bestError = error;
                        distanceSet = true;
                    }
                }
            }

            return distanceSet;
        }

        /// <summary>
        /// Returns the tweened distance of the closest track piece to the given point in the world.
        /// Starts the search at the given distance, and iterates forwards until it finds the answer.
        /// </summary>
        /// <param name="point">The point in world space</param>
        /// <param name="distance">The tweened distance between the two closest points on the Track Space</param>
        /// <returns>Whether a distance was found</returns>
        public bool GetTrackSpaceDistanceForward( Vector3 point, float startingDistance, out float distance )
        {
            distance = 0;

            // Returns the first section that matches, not the best one. The search starts with the
            // section containing startingDistance and wraps around.
            int startCheckpoint = GetCheckpoint( startingDistance );

            // Same as GetTrackSpaceDistanceExhaustive but iterates forwards from current distance and returns as soon as found
            for (int j = 0; j < m_checkpoints.Length; ++j)
            {
                int i = j + startCheckpoint;
                Checkpoint seg1 = m_checkpoints[i % m_checkpoints.Length];
                Checkpoint seg2 = m_checkpoints[(i + 1) % m_checkpoints.Length];

                float val;
                bool found;
                float length = TrackSpaceUtils.GetTween(point, seg1.m_innerPoint, seg1.m_outerPoint, seg2.m_innerPoint, seg2.m_outerPoint, seg1.m_intersectionPoint, out found, out val);

                if (found)
                {
                    distance = seg1.m_distance + length * seg1.m_length;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the tweened distance of the closest track piece to the given point in the world.
        /// Starts the search at the given distance, and iterates backwards until it finds the answer.
        /// </summary>
        /// <param name="point">The point in world space</param>
        /// <param name="distance">The tweened distance between the two closest points on the Track Space</param>
        /// <returns>Whether a distance was found</returns>
        public bool GetTrackSpaceDistanceBackwards( Vector3 point, float startingDistance, out float distance )
        {
            distance = 0;

            int startCheckpoint = GetCheckpoint( startingDistance );

            // j runs from Length down to 1, so (start + j) % Length visits start first, then
            // start-1, start-2, and ends at start+1. Because j > 0 the index is never negative.
            for (int j = m_checkpoints.Length; j > 0; --j)
            {
                int i = j + startCheckpoint;
                Checkpoint seg1 = m_checkpoints[i % m_checkpoints.Length];
                Checkpoint seg2 = m_checkpoints[(i + 1) % m_checkpoints.Length];

                float val;
                bool found;
                float length = TrackSpaceUtils.GetTween(point, seg1.m_innerPoint, seg1.m_outerPoint, seg2.m_innerPoint, seg2.m_outerPoint, seg1.m_intersectionPoint, out found, out val);

                if (found)
                {
                    distance = seg1.m_distance + length * seg1.m_length;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the tweened distance of the closest track piece to the given point in the world.
        /// Starts the search outward from the given distance.
        /// Outward means quasi-circularly without crossing the centre.
        /// </summary>
        /// <param name="point">The point in world space</param>
        /// <param name="distance">The tweened distance between the two closest points on the Track Space</param>
        /// <returns>Whether a distance was found</returns>
        public bool GetTrackSpaceDistanceSeeded( Vector3 point, float startingDistance, out float distance )
        {
            distance = 0;

            int startCheckpoint = GetCheckpoint( startingDistance );

            for (int j = 0; j < m_checkpoints.Length; ++j)
            {
                // Offsets alternate outward from the start checkpoint: j = 0, 1, 2, 3, 4 gives 0,
                // +1, -1, +2, -2. The offset can be negative here, unlike in the forward and
                // backward searches.
                int i = (j + 1) / 2 * (-2 * ((j + 1) % 2) + 1);
                Checkpoint seg1 = m_checkpoints[(i + startCheckpoint).Mod(m_checkpoints.Length)];
                Checkpoint seg2 = m_checkpoints[(i + startCheckpoint + 1).Mod(m_checkpoints.Length)];

                float val;
                bool found;
                float length = TrackSpaceUtils.GetTween(point, seg1.m_innerPoint, seg1.m_outerPoint, seg2.m_innerPoint, seg2.m_outerPoint, seg1.m_intersectionPoint, out found, out val);

                if (found)
                {
                    distance = seg1.m_distance + length * seg1.m_length;
                    return true;
                }
            }

            return false;
        }

        public void GetEndpointsAndTangentsForDistance( float distance, out Vector3 innerPosition, out Vector3 outerPosition, out Vector3 innerTangent, out Vector3 outerTangent )
        {
            m_trackSpaceObject.GetEndpointsAndTangentsForDistance(distance, out innerPosition, out outerPosition, out innerTangent, out outerTangent);
        }

        public bool IsInZone( float distance, TrackSpaceZoneType zoneType )
        {
            float dummy1, dummy2;
            return IsInZone(distance, zoneType, out dummy1, out dummy2);
        }

        public bool IsInZone( float distance, TrackSpaceZoneType zoneType, out float sectionStart, out float sectionEnd )
        {
            TrackSpaceZone zone = m_zones[ (int)zoneType ];
            if( zone != null )
            {
                distance = distance.Mod( m_trackLength );

                for( int i=0; i<zone.SectionList.Count; ++i )
                {
                    TrackSpaceZone.TrackSpaceZoneSection section = zone.SectionList[i];
                    bool inZone;
                    // A section whose end is below its start wraps over the start line. For
                    // example, with a length of 100, start 90 and end 10, the distances 95 and 5
                    // are inside and 50 is not.
                    if( section.m_endDistance >= section.m_startDistance )
                    {
                        // The comparisons are strict, so a distance exactly on a section boundary
                        // counts as outside.
                        inZone = (distance > section.m_startDistance && distance < section.m_endDistance);
                    }
                    else
                    {
                        inZone = (distance > section.m_startDistance && distance < m_trackLength ) || ( distance >= 0.0f && distance < section.m_endDistance );
                    }

                    if( inZone )
                    {
                        sectionStart = section.m_startDistance;
                        sectionEnd = section.m_endDistance;
                        return true;
                    }
                }
            }
            // Both outputs are zero when there is no zone of this type or the distance lies in
            // none of its sections.
            sectionStart = 0;
            sectionEnd = 0;
            return false;
        }

        /// <summary>
        /// Gets the lower checkpoint number before or at the given distance
        /// </summary>
        /// <param name="distance">The current distance</param>
        /// <returns>Checkpoint number</returns>
        private int GetCheckpoint( float distance )
        {
            distance = distance.Mod( m_trackLength );
            // Default for distances at or past the final checkpoint. With a single checkpoint, the
            // result is always 0.
            int tempIndex = m_checkpoints.Length - 1;
            for( int i=1; i<m_checkpoints.Length; ++i )
            {
                if( m_checkpoints[i].m_distance > distance )
                {
                    tempIndex = i-1;
                    break;
                }
            }
            return tempIndex;
        }
    }
}
