/*
 * Resamples a CubicSpline into vertices spaced at equal arc length, each stored with the curve's
 * tangent at that point, so a distance query needs only a division instead of an arc-length
 * search. The constructor walks the cubic's Bezier segments once to place the vertices. Each
 * position, tangent and curvature query first brings the distance into range with
 * Spline.FixDistance, then finds the two bracketing vertices with FindVertexIndicesForDistance and
 * blends between them. A closed spline has as many segments as vertices, its last segment running
 * back to vertex 0; an open one has one fewer.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Engine
{
	[System.Serializable]
	public class LinearSpline : ISpline
	{
		//
		//  VARIABLES
		//
		
		[SerializeField]
		private List<Vector3> m_vertices;
		
		/// <summary>
		/// Parallel to m_vertices: the tangent at index i belongs to vertex i.
		/// </summary>
		[SerializeField]
		private List<Vector3> m_tangents;
		
		[SerializeField]
		private float m_length;
		
		/// <summary>
		/// The length every segment shares, which is the source spline's length divided by the
		/// requested segment count.
		/// </summary>
		[SerializeField]
		private float m_segmentLength;
		
		[SerializeField]
		private bool m_isClosed;
		
		//
		//  FUNCTIONS
		//
		
		//
		//  Constructor
		//
		public LinearSpline(CubicSpline spline, int desiredSegmentCount)
		{
			m_isClosed = spline.IsClosed();
			
			// An open spline needs one extra vertex for its end point, so 4 segments give 5
			// vertices when open and 4 when closed.
			int numberOfVertices = desiredSegmentCount + (m_isClosed ? 0 : 1);
			
			m_vertices = new List<Vector3>(numberOfVertices);
			m_tangents = new List<Vector3>(numberOfVertices);
			
			// desiredSegmentCount must be positive. For example, a length of 12 split into 4
			// segments gives a spacing of 3.
			m_segmentLength = spline.GetLength() / desiredSegmentCount;
			
			// Special handling for the first vertex of the spline
			float cumulativeLength = 0;
			// segmentIndex and cumulativeLength track the current Bezier segment and the arc
			// length before its start. They only move forward, because the sample distances rise
			// with index.
			int segmentIndex = 0;
			BezierSegment segment = spline.GetEditableSegment(segmentIndex);
			m_vertices.Add(segment.Start);
			m_tangents.Add(segment.GetTangent(0));
			
			// Handle the rest of the vertices along the spline
			for (int index = 1; index < desiredSegmentCount; index++)
			{
				float distance = m_segmentLength * (float)index;
				float remainder = distance - cumulativeLength;
				float segmentLength = segment.CalculateLength();
				
				// If the desired distance is in another segment then loop through until we reach it
				while (segmentLength < remainder)
				{
					// Example: with Bezier segments of length 5 and 7 and a sample at distance 6,
					// the remainder 6 exceeds 5, so cumulativeLength becomes 5 and the remainder
					// becomes 1 inside the second segment.
					cumulativeLength += segmentLength;
					remainder = distance - cumulativeLength;
					++segmentIndex;
					
					// When the walk passes the last segment the loop stops and keeps that segment,
					// so a sample pushed past the end by rounding still uses the last segment.
					if (segmentIndex >= spline.GetEditableSegmentCount())
						break;
					
					segment = spline.GetEditableSegment(segmentIndex);
					segmentLength = segment.CalculateLength();
				}
				
				// Calculate the proportion along the segment for the remainder distance and add the interpolated vertex
				float nextSegmentLength;
				// Turns the arc length inside the segment into the segment's curve parameter,
				// which need not be proportional to length.
				float segmentProportion = segment.SolveParameterForLength(remainder, out nextSegmentLength);
				
				m_vertices.Add(segment.GetPosition(segmentProportion));
				m_tangents.Add(segment.GetTangent(segmentProportion));
			}
			
			// Special handling for final vertex if the spline is not closed
			if (!m_isClosed)
			{
				// The open end vertex is taken directly from the last segment's end point and end
				// tangent rather than sampled. Closed splines skip it and wrap back to vertex 0
				// instead.
				segment = spline.GetEditableSegment(spline.GetEditableSegmentCount() - 1);
				
				m_vertices.Add(segment.End);
				m_tangents.Add(segment.GetTangent(1));
			}
			
			CalculateLength();
		}
		
		public int getSegmentCount()
		{
			// Closed splines count the wrap-around segment from the last vertex back to the first.
			return m_isClosed ? m_vertices.Count : m_vertices.Count - 1;
		}
		
		public float getSegmentLength()
		{
			return m_segmentLength;
		}
		
		public int getVertexCount()
		{
			return m_vertices.Count;
		}
		
		public Vector3 getVertex(int index)
		{
			return m_vertices[index];
		}
		
		public float GetLength()
		{
			return m_length;
		}
		
		public bool IsClosed()
		{
			return m_isClosed;
		}
		
		public Vector3 GetPosition(float distance)
		{
			distance = Spline.FixDistance(distance, m_length, m_isClosed);
			
			int previousVertexIndex, nextVertexIndex;
			float vertexDistanceRatio;
			FindVertexIndicesForDistance(distance, out previousVertexIndex, out nextVertexIndex, out vertexDistanceRatio);
			
			return Vector3.Lerp(m_vertices[previousVertexIndex], m_vertices[nextVertexIndex], vertexDistanceRatio);
		}

		public Vector3 GetTangent(float distance)
		{
			distance = Spline.FixDistance(distance, m_length, m_isClosed);
			
			int previousVertexIndex, nextVertexIndex;
			float vertexDistanceRatio;
			FindVertexIndicesForDistance(distance, out previousVertexIndex, out nextVertexIndex, out vertexDistanceRatio);
			
			// Slerp blends the two tangents by direction as well as magnitude.
			return Vector3.Slerp(m_tangents[previousVertexIndex], m_tangents[nextVertexIndex], vertexDistanceRatio);
		}

		public Vector3 GetNormal(float distance, Vector3 up)
		{
			// The result is perpendicular to both the tangent and up, and its length scales with
			// the tangent's magnitude.
			return Vector3.Cross(GetTangent(distance), up);
		}
		
		public Vector3 GetCurvature(float distance)
		{
			distance = Spline.FixDistance(distance, m_length, m_isClosed);
			
			int previousVertexIndex, nextVertexIndex;
			float vertexDistanceRatio;
			FindVertexIndicesForDistance(distance, out previousVertexIndex, out nextVertexIndex, out vertexDistanceRatio);
			
			// This is the difference between the bracketing vertices' tangents, so it is constant
			// across a whole segment and ignores the ratio.
			return m_tangents[nextVertexIndex] - m_tangents[previousVertexIndex];
		}
		
		public Vector3 GetStart()
		{
			return m_vertices[0];
		}
		
		public Vector3 GetEnd()
		{
			return m_vertices[m_vertices.Count - 1];
		}

		public void Draw(Color color, GenericTransform transform, bool drawAllVertices)
		{
			
		}
		
		//
		//  Private Helpers
		//
		
		private void CalculateLength()
		{
			// Rebuilds the total from the uniform spacing, so 4 segments of 3 give 12, matching
			// the source length up to float rounding.
			if (m_isClosed)
				m_length = m_segmentLength * m_vertices.Count;
			else
				m_length = m_segmentLength * (m_vertices.Count - 1);
		}
		
		private float GetCumulativeLength(int index)
		{
			if (m_isClosed)
			{
				if (index == m_vertices.Count)
					return m_length;
				else
					return index * m_segmentLength;
			}
			else
			{
				if (index >= m_vertices.Count - 1)
					return m_length;
				else
					return index * m_segmentLength;
			}
		}
		
		private void FindVertexIndicesForDistance(float distance, out int previousVertexIndex, out int nextVertexIndex, out float ratio)
		{
			if (m_isClosed)
			{
				// Closed example: 4 vertices, spacing 3, distance 10 gives quotient 3 and
				// remainder 1, so vertex 3 is paired with vertex 0 at ratio 1/3.
				int quotient = (int)(distance / m_segmentLength);
				float remainder = distance % m_segmentLength;
				
				if (quotient >= m_vertices.Count - 1)
				{
					previousVertexIndex = m_vertices.Count - 1;
					nextVertexIndex = 0;
					ratio = remainder / m_segmentLength;
				}
				else
				{
					previousVertexIndex = quotient;
					nextVertexIndex = quotient + 1;
					ratio = remainder / m_segmentLength;
				}
			}
			else
			{
				int quotient = (int)(distance / m_segmentLength);
				float remainder = distance % m_segmentLength;
				
				// Open example: 5 vertices, spacing 3, distance 12 gives quotient 4, so both
				// indices clamp to 4 and the last vertex is returned.
				previousVertexIndex = System.Math.Min(quotient, m_vertices.Count - 1);
				nextVertexIndex = System.Math.Min(quotient + 1, m_vertices.Count - 1);
				ratio = remainder / m_segmentLength;
			}
		}
	}
}
