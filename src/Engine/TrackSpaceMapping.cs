using UnityEngine;
using System;
using Engine;

namespace Engine
{
	/// <summary>
	/// Caches, for each spline vertex, the track-space distance at that vertex, so lookups in
	/// either direction can start near the answer instead of searching the whole track.
	/// </summary>
	public class TrackSpaceMapping
	{
        private struct Mapping
		{
			public float trackSpaceDistance;
			public float splineDistance;
        }
		
		private TrackSpace m_trackSpace;
		private SplineComponent m_spline;
		/// <summary>
		/// One entry per spline vertex. After building, trackSpaceDistance never decreases with
		/// index, and splineDistance is vertex index times the segment length, shifted down by
		/// whole spline lengths where it wrapped.
		/// </summary>
		private Mapping[] m_mappings;
		private float m_trackLength;

		public TrackSpaceMapping(TrackSpace trackSpace, SplineComponent spline)
		{
			this.m_trackSpace = trackSpace;
			this.m_spline = spline;
			
			BuildMapping();
		}

		public float GetTrackSpaceDistance(float splineDistance)
		{
		    if (m_spline != null && m_trackSpace != null)
		    {
		        float segmentLength = m_spline.FastSpline.getSegmentLength();
		        float splineLength = m_spline.GetLength();
		        //Splines that are open will not be able to describe the full track area, as such the location may not be present within the track space.
                int maxIndex = (int)(FloatExtensions.Mod(splineDistance, splineLength) / segmentLength);
                // Float rounding, or a distance exactly at the spline length, can give an index
                // one past the last vertex.
                maxIndex = Math.Min(maxIndex, m_mappings.Length - 1);

		        Vector3 pointToTest = m_spline.GetPosition(splineDistance);

		        float trackSpaceDistance;
		        // Seeds the search with the mapped distance of the vertex at or before the point,
		        // so the search starts close to the answer.
		        bool result = m_trackSpace.GetTrackSpaceDistanceSeeded(pointToTest, m_mappings[maxIndex].trackSpaceDistance, out trackSpaceDistance);

                if (result)
                {
                    return trackSpaceDistance;
                }
            }

		    // Zero is returned both when a reference is missing and when the seeded search fails,
		    // so callers cannot tell these cases apart.
		    return 0;
		}

		public float GetSplineDistance(float trackSpaceDistance)
		{
		    if (m_spline != null && m_mappings != null)
		    {
                int count = m_mappings.Length;
                int minIndex = 0;
                int maxIndex = count - 1;
                float minValue = m_mappings[minIndex].trackSpaceDistance;
                float maxValue = m_mappings[maxIndex].trackSpaceDistance;

                // Wraps into the range [first mapped value, first mapped value + track length),
                // because the first entry may have been shifted below zero while the mappings were
                // built.
                trackSpaceDistance = FloatExtensions.Mod(trackSpaceDistance - minValue, m_trackLength) + minValue;
                if(!m_spline.IsClosed())
                {
        			trackSpaceDistance = Mathf.Clamp(trackSpaceDistance, minValue, maxValue);	// Cap back into valid range
                }

			    // Beyond the last vertex on a closed spline, interpolates between the last vertex
			    // and the first vertex one lap further on.
			    if(trackSpaceDistance >= maxValue && m_spline.IsClosed())
			    {
			        //Drop off the end of the track (assuming we can loop round) go searching with the front of the track
			        minIndex = count - 1;
			        maxIndex = 0;
			        minValue = maxValue;
			        maxValue = m_mappings[0].trackSpaceDistance + m_trackLength;
			    }
			    else
			    {
			        // Each call halves the index range until minIndex and maxIndex are next to
			        // each other. This needs trackSpaceDistance to be monotonic in the mappings.
			        while (!DichotomySearchDeltaIndex(trackSpaceDistance, ref minIndex, ref maxIndex, ref minValue, ref maxValue))
			        {
			        }
			    }
			    

                float minSplineValue = m_mappings[minIndex].splineDistance;
			    float maxSplineValue = m_mappings[maxIndex].splineDistance;

			    // The bracketing vertices straddle the spline's start, so the upper value is moved
			    // forward by one spline length so the lerp runs forward.
			    if (maxSplineValue < minSplineValue)
			    {
			        maxSplineValue = maxSplineValue + m_spline.GetLength();
			    }

			    // If two neighbouring mappings hold the same track distance, this divides by zero.
			    float amountTovalue = (trackSpaceDistance - minValue)/(maxValue - minValue);
                return FloatExtensions.Mod(Mathf.Lerp(minSplineValue, maxSplineValue, amountTovalue), m_spline.GetLength());		// Cap back into valid range
            }

		    return 0;
		}

		//All encompassing method.
		void BuildMapping()
		{
            if (m_spline != null && m_trackSpace != null)
            {
				int count = m_spline.FastSpline.getVertexCount();
				m_mappings = new Mapping[count];
				m_trackLength = m_trackSpace.GetTrackLength();
				
                float fullLength = m_spline.FastSpline.getSegmentLength();

				Vector3 pointToTest = m_spline.transform.TransformPoint(m_spline.FastSpline.getVertex(0));
				
				float trackSpaceDistance;
				// Only the first vertex needs the exhaustive search. Each later vertex is seeded
				// from the result for the vertex before it.
				bool result = m_trackSpace.GetTrackSpaceDistanceExhaustive(pointToTest, out trackSpaceDistance);
				
				m_mappings[0].trackSpaceDistance = trackSpaceDistance;
				m_mappings[0].splineDistance = 0f;

				for (int i = 1; i < count; i++)
				{
					pointToTest = m_spline.transform.TransformPoint(m_spline.FastSpline.getVertex(i));
					result = m_trackSpace.GetTrackSpaceDistanceSeeded(pointToTest, trackSpaceDistance, out trackSpaceDistance);
					
					m_mappings[i].trackSpaceDistance = trackSpaceDistance;
					m_mappings[i].splineDistance = fullLength * i;
				}

				FixMappingsMonotony();
            }
		}

		/// <summary>
		/// Makes trackSpaceDistance non-decreasing so the binary search in GetSplineDistance stays
		/// valid.
		/// </summary>
		void FixMappingsMonotony()
		{
			int count = m_mappings.Length;
			
			float splineLength = m_spline.GetLength();

			// Fix the case where a discontinuity in the mapping results in NON monotonous data being returned
			for (int i = 1; i < count; i++)
			{
				float diff = m_mappings[i].trackSpaceDistance - m_mappings[i-1].trackSpaceDistance;
				
				if (diff < 0f)
				{
					// if the delta is too big, probably means a we wrapped over and we need to shift everything back
					if (Mathf.Abs(diff) > m_trackLength/2)
					{
						for (int j = 0; j < i; j++)
						{
							m_mappings[j].trackSpaceDistance -= m_trackLength;
						}
					}
					else
					{
						// A small backward step is treated as noise, and the entry is nudged to
						// just above the previous one.
						m_mappings[i].trackSpaceDistance = m_mappings[i-1].trackSpaceDistance + 1e-3f;
					}
				}

				// Fix the case where the spline distance doesnt wrap round to zero and we need to shift everything back
				if (m_mappings[i].splineDistance < m_mappings[i-1].splineDistance)
				{
					for (int j = 0; j < i; j++)
					{
						m_mappings[j].splineDistance -= splineLength;
					}
				}
			}
		}

		/// <summary>
		/// Performs a dichotomy search on the live mapping to find the corresponding spline values
		/// </summary>
		bool DichotomySearchDeltaIndex(float trackSpaceDistance, ref int minIndex, ref int maxIndex, ref float minValue, ref float maxValue)
		{
		    if (maxIndex <= (minIndex + 1))
		    {
		        return true; //Done
		    }

		    int middleIndex = (minIndex + maxIndex) / 2;
            float middleValue = m_mappings[middleIndex].trackSpaceDistance;

            if (trackSpaceDistance >= middleValue)
			{
                minIndex = middleIndex;
				minValue = middleValue;
			}
			else
			{
                maxIndex = middleIndex;
				maxValue = middleValue;
			}

		    return false;
		}
	}
}
