using System;
using System.Collections.Generic;
using UnityEngine;

namespace Engine
{
    /// <summary>
    /// Runs in edit mode so that Awake creates the default splines and hooks the spline change
    /// events while editing.
    /// </summary>
    [ExecuteInEditMode]
    public class TrackSpaceComponent : MonoBehaviour
    {
        [Serializable]
        public class TrackSpaceLine
        {
            [SerializeField]
            public float m_innerDistance;   //Distance in space of this point in the inner spline

            [SerializeField]
            public float m_outerDistance;   //Distance in space of this point in the outer spline

            public TrackSpaceLine( float innerDistance, float outerDistance )
            {
                m_innerDistance = innerDistance;
                m_outerDistance = outerDistance;
            }
        }

        [SerializeField]
        private SplineComponent m_outerSpline;
        public SplineComponent OuterSpline
        {
            get { return m_outerSpline; }
            set { m_outerSpline = value; }
        }

        [SerializeField]
        private SplineComponent m_innerSpline;
        public SplineComponent InnerSpline
        {
            get { return m_innerSpline; }
            set { m_innerSpline = value; }
        }

        [SerializeField]
        private List<TrackSpaceLine> m_lineList;
        public List<TrackSpaceLine> LineList { get { return m_lineList; } }

        [SerializeField]
        private List<TrackSpaceZone> m_zoneList;
        public List<TrackSpaceZone> ZoneList { get { return m_zoneList; } }

        [SerializeField]
        private SplineComponent m_respawnSpline;
        public SplineComponent RespawnSpline
        {
            get { return m_respawnSpline; }
            set { m_respawnSpline = value; }
        }

        [SerializeField]
        private SplineComponent m_dumbAISpline;
        public SplineComponent DumbAISpline
        {
            get { return m_dumbAISpline; }
            set { m_dumbAISpline = value; }
        }

        [SerializeField]
        private List<AISplineComponent> m_AISplines;
        public List<AISplineComponent> AISplines
        {
            get { return m_AISplines; }
            set { m_AISplines = value; }
        }

        public event EventHandler<TrackSpaceChangedArgs> OnTrackSpaceChanged;

        private static readonly Color s_splineColour = new Color(0.7058824f,0.91764706f,0.101960786f);
        
        public TrackSpaceComponent()
        {
        }

        /// <summary>
        /// Mean of the two spline lengths. For example, inner 400 and outer 600 give 500.
        /// </summary>
        public float GetTrackLength()
        {
            return (m_outerSpline.GetLength() + m_innerSpline.GetLength()) * 0.5f;
        }

        public float GetTrackDistanceOfLine( int lineIndex )
        {
            TrackSpaceLine line = m_lineList[lineIndex];
            float innerPoint = InnerSplineToTrackSpace( line.m_innerDistance );
            float outerPoint = OuterSplineToTrackSpace( line.m_outerDistance );
            return ( innerPoint + outerPoint ) * 0.5f;
        }

        public void GetEndpointsOfLine( int lineIndex, out Vector3 innerPoint, out Vector3 outerPoint )
        {
            TrackSpaceLine line = m_lineList[lineIndex];
            innerPoint = m_innerSpline.GetPosition( line.m_innerDistance );
            outerPoint = m_outerSpline.GetPosition( line.m_outerDistance );
        }

        public void GetTangentsOfLine( int lineIndex, out Vector3 innerTangent, out Vector3 outerTangent )
        {
            TrackSpaceLine line = m_lineList[lineIndex];
            innerTangent = m_innerSpline.GetTangent( line.m_innerDistance );
            outerTangent = m_outerSpline.GetTangent( line.m_outerDistance );
        }

        public void GetEndpointsAndTangentsForDistance( float distance, out Vector3 innerPosition, out Vector3 outerPosition, out Vector3 innerTangent, out Vector3 outerTangent )
        {
            // Make sure we stay in range
            distance = distance.Mod(GetTrackLength()); // Get in range

            // Find the two perimeter lines (indices n and (n + 1) % m_lineList.Count) that m_trackDistance lies between
            int index1 = GetLineIndexForDistance( distance );
            int index2 = (index1 + 1) % m_lineList.Count;

            //Calculate the position and tangent of each point in the tracksplines at those indices
            Vector3 position1, position2;

            // Positions
            GetEndpointsOfLine( index1, out position1, out outerPosition );
            Vector3 endPosition2;
            GetEndpointsOfLine( index2, out position2, out endPosition2 );

            // Tangents
            Vector3 tangent1, tangent2;
            Vector3 outerTangent1, outerTangent2;
            GetTangentsOfLine( index1, out tangent1, out outerTangent1 );
            GetTangentsOfLine( index2, out tangent2, out outerTangent2 );

            // If the index we have just calculated are on opposite sides of the start line we may need reverse them.
            // We need to calculate two pairs of points to find a full closed section to determine the point on a track 
            // line between them.
            bool valid;
            Vector3 intersection = TrackSpaceUtils.Intersect2DLines( position1, outerPosition, position2, endPosition2, out valid );

            // When stated differently, this solves for the distance between the two line segments
            float distance1 = GetTrackDistanceOfLine(index1);
            float distance2 = GetTrackDistanceOfLine(index2);
            // The section crosses the start line, so distance2 is lifted by a lap. For example,
            // with a length of 500, distance1 480 and distance2 20, distance2 becomes 520. A
            // distance of 490 then gives a fraction of 0.25.
            if( distance2 <= distance1 )
            {
                distance2 += GetTrackLength();
            }
            float fraction = (distance - distance1)/(distance2-distance1);

            //Standard linear interpolate each entry
            if( valid )
            {
                // Rotating both offsets about the intersection of the two lines sweeps the points
                // along an arc rather than a chord. Lerp is used when the lines do not intersect.
                innerPosition = intersection + Vector3.SlerpUnclamped( position1 - intersection, position2 - intersection, fraction);
                outerPosition = intersection + Vector3.SlerpUnclamped( outerPosition - intersection, endPosition2 - intersection, fraction );
            }
            else
            {
                innerPosition = Vector3.Lerp( position1, position2, fraction );
                outerPosition = Vector3.Lerp( outerPosition, endPosition2, fraction );
            }
            innerTangent = Vector3.Slerp(tangent1, tangent2, fraction);
            outerTangent = Vector3.Slerp(outerTangent1, outerTangent2, fraction);
        }

        //L(n) < Lc < Lc+1
        public int GetLineIndexForDistance( float distance )
        {
            // Make sure we stay in range
            distance = distance.Mod(GetTrackLength()); // Get in range

            int bestIndex = m_lineList.Count - 1;   // if distance is less than the first line in the list then it must be between the last two lines
            for( int i=1; i<m_lineList.Count; ++i ) // index1 is always less than total lines
            {
                float arcLength = GetTrackDistanceOfLine(i);
                if( arcLength > distance)
                {
                    bestIndex = i-1;
                    break;
                }
            }
            return bestIndex;
        }

        public void InsertLine( int afterIndex )
        {
            afterIndex = Math.Min(afterIndex, m_lineList.Count-1);
            TrackSpaceLine beforeLine = m_lineList[afterIndex];
            TrackSpaceLine afterLine = m_lineList[(afterIndex + 1) % m_lineList.Count];

            float afterInnerPosition = afterLine.m_innerDistance;
            if( afterInnerPosition <= beforeLine.m_innerDistance )
            {
                afterInnerPosition += m_innerSpline.GetLength();
            }

            float afterOuterPosition = afterLine.m_outerDistance;
            if( afterOuterPosition <= beforeLine.m_outerDistance )
            {
                afterOuterPosition += m_outerSpline.GetLength();
            }

            // The new line goes halfway between its neighbours on each spline, allowing for wrap.
            // For example, with a length of 100, before 80 and after 10: after becomes 110, the
            // midpoint is 95.
            float innerPosition = ((beforeLine.m_innerDistance + afterInnerPosition)/2.0f) % m_innerSpline.GetLength();
            float outerPosition = ((beforeLine.m_outerDistance + afterOuterPosition)/2.0f) % m_outerSpline.GetLength();

            TrackSpaceLine newLine = new TrackSpaceLine( innerPosition, outerPosition );
            if ( afterIndex >= m_lineList.Count - 1 )
            {
                m_lineList.Add(newLine);
            }
            else
            {
                m_lineList.Insert(afterIndex+1, newLine);
            }
        }

        public void RemoveLine( int atIndex )
        {
            if( atIndex != 0 )
            {
                m_lineList.RemoveAt(atIndex);
            }
        }

        /// <summary>
        /// Moves a line's inner end while keeping line order. With more than two lines, the end is
        /// clamped between the inner ends of its neighbours.
        /// </summary>
        public void SetInnerValue( float value, int atIndex )
        {
            TrackSpaceLine line = m_lineList[atIndex];
            float oldInnerDistance = line.m_innerDistance;
            if (m_lineList.Count <= 2)
            {
                // If we only have the start and end lines, there are no other lines to constrain to.
                line.m_innerDistance = value.Mod(m_innerSpline.GetLength());
            }
            else
            {
                TrackSpaceLine previousLine = m_lineList[(atIndex - 1).Mod(m_lineList.Count)];
                TrackSpaceLine nextLine = m_lineList[(atIndex + 1).Mod(m_lineList.Count)];

                //Clamp between previous & next. Remember to wrap the distances if the current line is on the other side of the track
                float min = previousLine.m_innerDistance;
                float max = nextLine.m_innerDistance;
                float splineLength = m_innerSpline.GetLength();
                // The neighbour range crosses the spline start, so max is lifted by a lap. For
                // example, with a length of 100, prev 90 and next 10, max becomes 110.
                if (max < min)
                {
                    max += splineLength;
                }

                // Calculate the average distance between the previous and next points
                float averageDistance = (max + min) / 2.0f;

                // Mod the distance to keep it in range
                value = value.Mod(splineLength);

                // Here we may have jumped across the boundary due to the Mod function.
                // We correct it by checking where the average distance is, and using this
                // to determine which quadrant of the splines we should be approaching
                // from
                if (value < averageDistance - splineLength / 2.0f)
                {
                    value += splineLength;
                }

                // Clamp the distance between the previous and next point in the track to prevent
                // it intersecting these points, and mod it again in case we are out of range
                value = Mathf.Clamp(value, min, max);

                // After clamping, the value can exceed the spline length by up to a lap, and %
                // brings it back into [0, length).
                line.m_innerDistance = value % splineLength;
            }

            if( atIndex == 0 )
            {
                float totalLength = GetTrackLength();
                float oldValue = InnerSplineToTrackSpace( oldInnerDistance );
                float offsetDistance = oldValue/2.0f;
                TrackSpaceChanged( totalLength, totalLength, 0.0f, offsetDistance );
            }
        }

        public void SetOuterValue( float value, int atIndex )
        {
            TrackSpaceLine line = m_lineList[atIndex];
            float oldOuterDistance = line.m_outerDistance;
            if (m_lineList.Count <= 2)
            {
                // If we only have the start and end lines, there are no other lines to constrain to.
                line.m_outerDistance = value.Mod(m_outerSpline.GetLength());
            }
            else
            {
                TrackSpaceLine previousLine = m_lineList[(atIndex - 1).Mod(m_lineList.Count)];
                TrackSpaceLine nextLine = m_lineList[(atIndex + 1).Mod(m_lineList.Count)];

                //Clamp between previous & next. Remember to wrap the distances if the current line is on the other side of the track
                float min = previousLine.m_outerDistance;
                float max = nextLine.m_outerDistance;
                float splineLength = m_outerSpline.GetLength();
                if (max < min)
                {
                    max += splineLength;
                }

                // Calculate the average distance between the previous and next points
                float averageDistance = (max + min) / 2.0f;

                // Mod the distance to keep it in range
                value = value.Mod(splineLength);

                // Here we may have jumped across the boundary due to the Mod function.
                // We correct it by checking where the average distance is, and using this
                // to determine which quadrant of the splines we should be approaching
                // from
                if (value < averageDistance - splineLength / 2.0f)
                {
                    value += splineLength;
                }

                // Clamp the distance between the previous and next point in the track to prevent
                // it intersecting these points, and mod it again in case we are out of range
                value = Mathf.Clamp(value, min, max);

                line.m_outerDistance = value % splineLength;
            }

            if( atIndex == 0 )
            {
                float totalLength = GetTrackLength();
                float oldValue = OuterSplineToTrackSpace( oldOuterDistance );
                float offsetDistance = oldValue/2.0f;
                TrackSpaceChanged( totalLength, totalLength, 0.0f, offsetDistance );
            }
        }

        
        public void Draw(bool greyedOut = false)
        {
        }

        private void TrackSpaceChanged( float lengthBefore, float lengthAfter, float changeDistance, float offsetDistance )
        {
            if( OnTrackSpaceChanged != null )
            {
                TrackSpaceChangedArgs args = new TrackSpaceChangedArgs( lengthBefore, lengthAfter, changeDistance, offsetDistance );
                OnTrackSpaceChanged(this, args);
            }
        }

        private void OnInnerSplineChanged( object sender, SplineComponent.SplineChangedArgs args )
        {
            float lengthDiff = args.m_lengthAfter - args.m_lengthBefore;
            for( int i=0; i<m_lineList.Count; ++i )
            {
                TrackSpaceLine line = m_lineList[i];
                // Only line ends beyond the edit point move, by the change in length. Ends at or
                // before it stay put.
                if( line.m_innerDistance > args.m_changeDistance )
                {
                    line.m_innerDistance += lengthDiff;
                }
            }
            // Runs after shifting, so ends pushed to or past the spline end are dropped. If none
            // remain, a (0, 0) line is restored.
            CheckIntegrity();
            float totalLength = GetTrackLength();
            float offsetDistance = lengthDiff/2.0f;
            float resultantChangeDistance = InnerSplineToTrackSpace(args.m_changeDistance);
            // The track length is the mean of the two splines, so a change to one spline changes
            // it by half. For example, if the inner spline grows by 20, the track grows by 10.
            // lengthBefore is rebuilt as total minus that half.
            TrackSpaceChanged( totalLength-offsetDistance, totalLength, resultantChangeDistance, 0.0f );
        }

        private void OnOuterSplineChanged( object sender, SplineComponent.SplineChangedArgs args )
        {
            float lengthDiff = args.m_lengthAfter - args.m_lengthBefore;
            for( int i=0; i<m_lineList.Count; ++i )
            {
                TrackSpaceLine line = m_lineList[i];
                if( line.m_outerDistance > args.m_changeDistance )
                {
                    line.m_outerDistance += lengthDiff;
                }
            }
            CheckIntegrity();
            float totalLength = GetTrackLength();
            float offsetDistance = lengthDiff/2.0f;
            float resultantChangeDistance = OuterSplineToTrackSpace(args.m_changeDistance);
            // Same reconstruction as for the inner spline: the track length before the change is
            // the current total minus half the outer spline's change.
            TrackSpaceChanged( totalLength-offsetDistance, totalLength, resultantChangeDistance, 0.0f );
        }

        private void Populate()
        {
            if ((m_innerSpline != null) && (m_outerSpline != null))
            {
                m_lineList.Add(new TrackSpaceLine(0, 0));
            }
        }

        private void CheckIntegrity()
        {
            if (m_innerSpline == null || m_outerSpline == null)
            {
                // Without both splines no line can be placed, so all lines are dropped.
                m_lineList.Clear();
            }
            else
            {
                // remove items that are out of bounds of the new track
                m_lineList.RemoveAll(RemoveInvalidPredicate);

                // ensure there is still at least one control point
                if (m_lineList.Count == 0)
                {
                    m_lineList.Add(new TrackSpaceLine(0, 0));
                }
            }
        }

        private bool RemoveInvalidPredicate(TrackSpaceLine item)
        {
            // A distance equal to the spline length counts as out of range, so valid ends lie in
            // [0, length).
            return item.m_innerDistance >= m_innerSpline.GetLength() || item.m_outerDistance >= m_outerSpline.GetLength();
        }

        private float TrackSpaceToInnerSpline( float trackSpaceDistance )
        {
            //Surely it works better to assume that inner distance = track distance?
            //Seems sensible if everything else is working properly.
            float totalLength = GetTrackLength();
            float percentageOfSplineLength = trackSpaceDistance * m_innerSpline.GetLength() / totalLength;
            float initialInnerSpacePosition = m_lineList[0].m_innerDistance;
            return (initialInnerSpacePosition + percentageOfSplineLength).Mod(m_innerSpline.GetLength());
        }

        private float TrackSpaceToOuterSpline( float trackSpaceDistance )
        {
            //Surely it works better to assume that inner distance = outer distance?
            //Seems sensible if everything else is working properly.
            
            float totalLength = GetTrackLength();
            float percentageOfSplineLength = trackSpaceDistance * m_outerSpline.GetLength() / totalLength;
            float initialOuterSpacePosition = m_lineList[0].m_outerDistance;
            return (initialOuterSpacePosition + percentageOfSplineLength).Mod(m_outerSpline.GetLength());
        }

        private float InnerSplineToTrackSpace( float splineDistance )
        {
            //Surely it works better to assume that inner distance = track distance?
            //Seems sensible if everything else is working properly.

            float totalLength = GetTrackLength();
            float initialInnerSpacePosition = m_lineList[0].m_innerDistance;
            float distanceOnSplineFromStartOfTrack = (splineDistance - initialInnerSpacePosition) * totalLength / m_innerSpline.GetLength();
            return distanceOnSplineFromStartOfTrack.Mod(totalLength);
        }

        private float OuterSplineToTrackSpace( float splineDistance )
        {
            //Surely it works better to assume that outer distance = track distance?
            //Seems sensible if everything else is working properly.

            float totalLength = GetTrackLength();
            float initialOuterSpacePosition = m_lineList[0].m_outerDistance;
            float distanceOnSplineFromStartOfTrack = (splineDistance - initialOuterSpacePosition) * totalLength / m_outerSpline.GetLength();
            return distanceOnSplineFromStartOfTrack.Mod(totalLength);
        }

        public void Awake()
        {
            if (m_lineList == null || m_innerSpline == null || m_outerSpline == null)
            {
                m_innerSpline = gameObject.AddComponent<SplineComponent>();
                m_outerSpline = gameObject.AddComponent<SplineComponent>();

                m_innerSpline.Scale(4);
                m_outerSpline.Scale(6);

                m_innerSpline.Color = s_splineColour;
                m_innerSpline.SplineName = "Inner Spline";
                m_outerSpline.SplineName = "Outer Spline";
                m_outerSpline.Color = s_splineColour;

                m_lineList = new List<TrackSpaceLine>();
                m_zoneList = new List<TrackSpaceZone>();

                Populate();
            }

            // Subscribed on every Awake, so the line distances follow edits to either spline.
            m_innerSpline.OnSplineChanged += OnInnerSplineChanged;
            m_outerSpline.OnSplineChanged += OnOuterSplineChanged;
        }

        public class TrackSpaceChangedArgs : EventArgs
        {
            public float m_lengthBefore;
            public float m_lengthAfter;
            public float m_changeDistance;
            public float m_offsetDistance;

            public TrackSpaceChangedArgs( float lengthBefore, float lengthAfter, float changePosition, float offsetDistance )
            {
                m_lengthBefore = lengthBefore;
                m_lengthAfter = lengthAfter;
                m_changeDistance = changePosition;
                m_offsetDistance = offsetDistance;
            }
        }
    }
}
