/*
 * Stores a piecewise cubic Bézier curve as a list of segments with one vertex type per vertex, and
 * answers position, tangent, normal and curvature queries by arc length. Edits change the
 * segments, re-fit Smooth vertices near the edit through FixTangents where needed, and then
 * rebuild the cumulative length table with CalculateLengths. Queries pass the distance through
 * Spline.FixDistance, binary-search that table for the segment, and map the distance linearly to
 * the segment's parameter. An open spline has one more vertex than segments. A closed spline has
 * equal counts, with the last segment returning to the first vertex.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Engine
{

	[Serializable]
	public class CubicSpline : ISpline, IEditableSpline
	{

		/// <summary>
		/// Segments in order; segment i runs from vertex i to vertex i + 1, and on a closed spline
		/// the last one ends at vertex 0.
		/// </summary>
		[SerializeField]	private List<BezierSegment>		m_segments;
		/// <summary>
		/// Arc length from the spline start to the start of each segment, one entry per segment,
		/// rebuilt by CalculateLengths; the first entry is 0 whenever segments exist.
		/// </summary>
		[SerializeField]	private List<float>				m_cumulativeLength;
		/// <summary>
		/// One type per vertex: segment count + 1 entries when open, equal to the segment count
		/// when closed; Open, Close, AddVertex, splitSegment and RemoveVertex keep these counts in
		/// step.
		/// </summary>
		[SerializeField]	private List<Spline.VertexType>	m_vertexTypes;
		/// <summary>
		/// Total arc length, the sum of all segment lengths.
		/// </summary>
		[SerializeField]	private float					m_length;
		[SerializeField]	private bool					m_isClosed;



		#region CONSTRUCTORS


		/// <summary>
		/// Builds segments from vertex positions and per-vertex handle offsets: each handle point
		/// is the vertex plus its tangentsOut or tangentsIn entry, so all three arrays need at
		/// least points.Length entries. Every vertex starts as BezierCorner. With isClosed an extra
		/// segment joins the last point back to the first, using tangentsOut of the last point and
		/// tangentsIn of the first.
		/// </summary>
		public CubicSpline(Vector3[] points, Vector3[] tangentsIn, Vector3[] tangentsOut, bool isClosed)
		{
			// Point count and size of segment and arc length lists
			int size = isClosed ? points.Length : points.Length - 1;
			m_segments			= new List<BezierSegment>(size);
			m_cumulativeLength	= new List<float>(size);
			m_vertexTypes		= new List<Spline.VertexType>(points.Length);

			// Assemble segments
			for (int i = 0; i < points.Length - 1; ++i)
			{
				m_segments.Add(new BezierSegment(
					points[i],
					points[i + 1],
					points[i]			+ tangentsOut[i],
					points[i + 1]		+ tangentsIn[i + 1]
				));
				m_vertexTypes.Add(Spline.VertexType.BezierCorner);
			}
			// Adds the type for the final point, which the loop skips, so both open and closed
			// splines get points.Length types.
			m_vertexTypes.Add(Spline.VertexType.BezierCorner);
			if (isClosed)
			{
				m_segments.Add(new BezierSegment(
					points[points.Length - 1],
					points[0],
					points[points.Length - 1]	+ tangentsOut[points.Length - 1],
					points[0]					+ tangentsIn[0]
				));
			}

			// Remember is closed
			m_isClosed = isClosed;

			// Calculate arc lengths
			CalculateLengths();

		}


		#endregion
		#region INTERFACE IMPLEMENTATION
		#region IEDITABLESPLINE

		/// <summary>
		/// Editable queries return the same values as the ISpline queries further down; this class
		/// keeps no separate edit-time geometry.
		/// </summary>
		public float GetEditableLength() { return GetLength(); }

		public bool IsEditableClosed() { return IsClosed(); }

		public Vector3 GetEditablePosition(float distance) { return GetPosition(distance); }

		public Vector3 GetEditableTangent(float distance) { return GetTangent(distance); }

		public Vector3 GetEditableNormal(float distance, Vector3 up) { return GetNormal(distance, up); }

		public Vector3 GetEditableCurvature(float distance) { return GetCurvature(distance); }

		public Vector3 GetEditableStart() { return GetStart(); }

		public Vector3 GetEditableEnd() { return GetEnd(); }

		public int GetEditableSegmentCount() { return m_segments.Count; }

		public BezierSegment GetEditableSegment(int index) { return m_segments[index]; }

		public int GetEditableVertexCount() { return m_vertexTypes.Count; }

		/// <summary>
		/// Vertex i is the start of segment i; an index at or past the segment count, which the
		/// last vertex of an open spline reaches, returns the end of the last segment.
		/// </summary>
		public Vector3 GetEditableVertex(int index)
		{
			if (index >= m_segments.Count)
			{
				return m_segments[m_segments.Count - 1].End;
			}
			else
			{
				return m_segments[index].Start;
			}
		}
		/// <summary>
		/// Moves a vertex and shifts its adjacent handle points by the same offset, so the handles
		/// keep their shape relative to the vertex. On a closed spline the previous segment wraps;
		/// with 4 segments, vertex 0 touches segments 0 and 3. On an open spline the first and last
		/// vertices touch a single segment. Afterwards Smooth vertices around the index are
		/// re-fitted and lengths rebuilt.
		/// </summary>
		public void SetVertexPosition(int index, Vector3 vertex)
		{
			if (m_isClosed)
			{
				int segIdx1	= index;
				int segIdx2	= (index + m_segments.Count - 1) % m_segments.Count;
				BezierSegment seg1			= m_segments[segIdx1];
				BezierSegment seg2			= m_segments[segIdx2];
				// The offset is measured before Start is overwritten; taken afterwards it would be
				// zero.
				Vector3 offset				= vertex - seg1.Start;
				seg1.Start					= vertex;
				seg1.StartHandle			+= offset;
				seg2.End					= vertex;
				seg2.EndHandle				+= offset;
			}
			else
			{
				if (index == 0)
				{
					BezierSegment seg1			= m_segments[0];
					Vector3 offset				= vertex - seg1.Start;
					seg1.Start					= vertex;
					seg1.StartHandle			+= offset;
				}
				else if (index >= m_segments.Count)
				{
					BezierSegment seg2			= m_segments[m_segments.Count - 1];
					Vector3 offset				= vertex - seg2.End;
					seg2.End					= vertex;
					seg2.EndHandle				+= offset;
				}
				else
				{
					BezierSegment seg1			= m_segments[index];
					BezierSegment seg2			= m_segments[index - 1];
					Vector3 offset				= vertex - seg1.Start;
					seg1.Start					= vertex;
					seg1.StartHandle			+= offset;
					seg2.End					= vertex;
					seg2.EndHandle				+= offset;
				}
			}

			// Fix tangents
			FixTangents(index);

			// Update arc length
			CalculateLengths();

		}

		/// <summary>
		/// Returns absolute handle positions, not offsets: the end handle of the segment before the
		/// vertex and the start handle of the segment after it. On an open spline the first vertex
		/// has no incoming handle and the last vertex has no outgoing one; these are reported
		/// through the valid flags with zero vectors.
		/// </summary>
		public void GetEditableVertexHandles(int index, out Vector3 handleIn, out Vector3 handleOut, out bool handleInValid, out bool handleOutValid)
		{

			// Find Segment /
			int prevSegIdx, nextSegIdx;
			GetSurroundingSegmentIndices(index, out prevSegIdx, out nextSegIdx);

			// Incoming tangent
			if (prevSegIdx < 0)
			{
				handleIn		= Vector3.zero;
				handleInValid	= false;
			}
			else
			{
				handleIn		= m_segments[prevSegIdx].EndHandle;

				handleInValid	= true;
			}

			// Outgoing tangent
			if (nextSegIdx >= m_segments.Count)
			{
				handleOut			= Vector3.zero;
				handleOutValid		= false;
			}
			else
			{
				handleOut			= m_segments[nextSegIdx].StartHandle;
				handleOutValid		= true;
			}
		}

		/// <summary>
		/// Arc length at which a vertex sits: the start distance of its segment, or the total
		/// length for an index past the table, which is the last vertex of an open spline.
		/// </summary>
		public float getVertexDistance(int index)
		{
			if (index >= m_cumulativeLength.Count)
				return m_length;
			else
				return m_cumulativeLength[index];
		}

		/// <summary>
		/// Sets the incoming handle point of a vertex and, for the tangent types, updates the
		/// outgoing handle to stay collinear. Smooth vertices ignore the call because their handles
		/// are derived. When the vertex has no previous segment, as with the first vertex of an
		/// open spline, no handle changes but lengths are still rebuilt.
		/// </summary>
		public void SetHandleIn(int index, Vector3 handle)
		{

			// Find vertex type
			Spline.VertexType type = m_vertexTypes[index];

			// Skip if smooth
			if (type == Spline.VertexType.Smooth) { return; }

			// Find Segment /
			int prevSegIdx, nextSegIdx;
			GetSurroundingSegmentIndices(index, out prevSegIdx, out nextSegIdx);

			// Incoming tangent
			if (prevSegIdx >= 0)
			{
				BezierSegment prevSeg	= m_segments[prevSegIdx];
				prevSeg.EndHandle		= handle;

				// Outgoing tangent
				if (nextSegIdx < m_segments.Count)
				{

					BezierSegment nextSeg		= m_segments[nextSegIdx];
					// BezierTangent keeps the outgoing handle's length but points it opposite the
					// new incoming one: an incoming offset of (2,0,0) and an outgoing offset of
					// length 3 give a new outgoing offset of (-3,0,0).
					if (type == Spline.VertexType.BezierTangent)
					{
						Vector3 vertexPos			= nextSeg.Start;
						Vector3 incomingTangent		= prevSeg.EndHandle - vertexPos;
						Vector3 outgoingTangent		= nextSeg.StartHandle - vertexPos;
						float incomingMagnitude		= incomingTangent.magnitude;
						float outgoingMagnitude		= outgoingTangent.magnitude;
						Vector3 fixedTangent		= -outgoingMagnitude / incomingMagnitude * incomingTangent;
						nextSeg.StartHandle			= vertexPos + fixedTangent;
					}
					else if (type == Spline.VertexType.BezierSymmetricalTangent)
					{
						// Symmetrical mirrors the incoming offset through the vertex, so both
						// handles get the same length.
						Vector3 vertexPos			= nextSeg.Start;
						Vector3 incomingTangent		= prevSeg.EndHandle - vertexPos;
						nextSeg.StartHandle			= vertexPos - incomingTangent;
					}
				}
			}

			// Update arc length
			CalculateLengths();
		}

		/// <summary>
		/// Counterpart of SetHandleIn for the outgoing handle: sets the start handle of the next
		/// segment and, for the tangent types, adjusts the previous segment's end handle. The last
		/// vertex of an open spline has no next segment, so its geometry is left unchanged.
		/// </summary>
		public void SetHandleOut(int index, Vector3 handle)
		{

			// Find vertex type
			Spline.VertexType type = m_vertexTypes[index];

			// Skip if smooth
			if (type == Spline.VertexType.Smooth) { return; }

			// Find Segment /
			int prevSegIdx, nextSegIdx;
			GetSurroundingSegmentIndices(index, out prevSegIdx, out nextSegIdx);

			// Outgoing tangent
			if (nextSegIdx < m_segments.Count)
			{

				BezierSegment nextSeg	= m_segments[nextSegIdx];
				nextSeg.StartHandle		= handle;

				// Incoming tangent
				if (prevSegIdx >= 0)
				{
					// Keeps the incoming length and takes the reverse direction of the new
					// outgoing offset: an outgoing offset of (0,0,4) with an incoming length of 1
					// gives an incoming offset of (0,0,-1).
					if (type == Spline.VertexType.BezierTangent)
					{
						BezierSegment prevCurve		= m_segments[prevSegIdx];
						Vector3 vertexPos			= nextSeg.Start;
						Vector3 incomingTangent		= prevCurve.EndHandle		- vertexPos;
						Vector3 outgoingTangent		= nextSeg.StartHandle	- vertexPos;
						float incomingMagnitude		= incomingTangent.magnitude;
						float outgoingMagnitude		= outgoingTangent.magnitude;
						Vector3 fixedTangent		= -incomingMagnitude / outgoingMagnitude * outgoingTangent;
						prevCurve.EndHandle			= vertexPos + fixedTangent;
					}
					else if (type == Spline.VertexType.BezierSymmetricalTangent)
					{
						BezierSegment prevCurve		= m_segments[prevSegIdx];
						Vector3 vertexPos			= nextSeg.Start;
						Vector3 outgoingTangent		= nextSeg.StartHandle - vertexPos;
						prevCurve.EndHandle			= vertexPos - outgoingTangent;
					}
				}
			}

			// Update arc length
			CalculateLengths();
		}

		public Spline.VertexType GetEditableVertexType(int index) { return m_vertexTypes[index]; }

		/// <summary>
		/// Changes a vertex's type and, where the new type constrains the handles, rewrites them
		/// immediately; BezierCorner leaves the handles as they are. The endpoints of an open
		/// spline have only one handle, so the tangent cases leave them unchanged.
		/// </summary>
		public void SetVertexType(int index, Spline.VertexType type)
		{

			// Skip if already of type
			if (m_vertexTypes[index] == type) { return; }

			// Set value
			m_vertexTypes[index] = type;

			// Deal with tangents
			switch (type)
			{

			case Spline.VertexType.BezierCorner:

				// Don't touch
				break;

			case Spline.VertexType.BezierTangent:
				{

					int prevSegIdx, nextSegIdx;
					GetSurroundingSegmentIndices(index, out prevSegIdx, out nextSegIdx);
					if (prevSegIdx >= 0 && nextSegIdx < m_segments.Count)
					{
						BezierSegment prevSeg		= m_segments[prevSegIdx];
						BezierSegment nextSeg		= m_segments[nextSegIdx];
						Vector3 vertexPos			= nextSeg.Start;
						Vector3 incomingTangent		= prevSeg.EndHandle		- vertexPos;
						Vector3 outgoingTangent		= nextSeg.StartHandle	- vertexPos;
						// The shared direction is the vector from the incoming handle to the
						// outgoing handle, split in proportion to the old handle lengths. For
						// example, incoming (-3,4,0) and outgoing (3,4,0) give a tangent of
						// (6,0,0) and t = 0.5, so the handles become (-3,0,0) and (3,0,0) relative
						// to the vertex.
						Vector3 tangent				= outgoingTangent - incomingTangent;
						float incomingMagnitude		= incomingTangent.magnitude;
						float outgoingMagnitude		= outgoingTangent.magnitude;
						float t						= incomingMagnitude / (incomingMagnitude + outgoingMagnitude);
						prevSeg.EndHandle			= vertexPos - t * tangent;
						nextSeg.StartHandle			= vertexPos + (1 - t) * tangent;
					}

				}
				break;

			case Spline.VertexType.BezierSymmetricalTangent:
				{

					int prevSegIdx, nextSegIdx;
					GetSurroundingSegmentIndices(index, out prevSegIdx, out nextSegIdx);
					if (prevSegIdx >= 0 && nextSegIdx < m_segments.Count)
					{
						BezierSegment prevSeg		= m_segments[prevSegIdx];
						BezierSegment nextSeg		= m_segments[nextSegIdx];
						Vector3 vertexPos			= nextSeg.Start;
						Vector3 incomingTangent		= prevSeg.EndHandle		- vertexPos;
						Vector3 outgoingTangent		= nextSeg.StartHandle	- vertexPos;
						Vector3 tangent				= outgoingTangent - incomingTangent;
						// A fixed split of one half gives both handles the same length, half the
						// distance between the old handle points.
						float t						= 0.5f;
						prevSeg.EndHandle			= vertexPos - t * tangent;
						nextSeg.StartHandle			= vertexPos + (1 - t) * tangent;

					}

				}
				break;

			// Smooth handles are recomputed from the neighbouring vertices, not from the current
			// handles.
			case Spline.VertexType.Smooth:

				// Fix tangents
				FixTangentsOfSmoothVertex(index);

				break;
			}

			// Update arc length
			CalculateLengths();

		}

		/// <summary>
		/// Inserts a vertex after afterIndex, which is first clamped to the last vertex. On a
		/// closed spline, or before the last vertex of an open one, the segment leaving afterIndex
		/// is split at its middle. After the last vertex of an open spline, a new segment is
		/// appended instead.
		/// </summary>
		public void AddVertex(int afterIndex, Spline.VertexType cornerType)
		{

			// Number of vertices before adding new
			int vertexCount = GetEditableVertexCount();

			// Limit to vertex count
			afterIndex = Math.Min(afterIndex, vertexCount - 1);

			// Add before index 0 is the same as adding after the last index
			if (m_isClosed || afterIndex < vertexCount - 1)
			{
				splitSegment(afterIndex, cornerType);
			}
			else
			{
				// Extends past the end: the new vertex p lies along the end tangent of the last
				// segment, one step out, where a step is that segment's chord length. p2 lies one
				// more step out and serves as the point beyond p for the handle fit.
				BezierSegment lastSeg = m_segments[m_segments.Count - 1];
				float totalMagnitude = (lastSeg.End - lastSeg.Start).magnitude;
				Vector3 outgoingTangent = lastSeg.GetTangent(1.0f);
				Vector3 p = lastSeg.End + outgoingTangent * totalMagnitude;
				Vector3 p2 = p + outgoingTangent * totalMagnitude;
				Vector3 handle1, handle2;
				// The new segment's handles come from the Catmull-Rom piece through lastSeg.Start,
				// lastSeg.End, p and p2.
				CalculateSmoothVertexHandlePoints(
						lastSeg.End,
						p,
						lastSeg.Start,
						p2,
						out handle1, out handle2);
				m_segments.Add(new BezierSegment(lastSeg.End, p, handle1, handle2));
				m_vertexTypes.Add(cornerType);
				// Re-fits any Smooth vertices among the old last vertex, the new one and the index
				// past it.
				FixTangents(afterIndex + 1);
				CalculateLengths();
			}

		}

		/// <summary>
		/// Splits segment segmentIndex at parameter 0.5 into two halves that trace the same curve,
		/// and inserts the new vertex, of type cornerType, at index segmentIndex + 1 between them.
		/// </summary>
		public void splitSegment(int segmentIndex, Spline.VertexType cornerType)
		{

			// Retrieve existing
			BezierSegment existing				= m_segments[segmentIndex];

			// De Casteljau at t=0.5
			float t								= 0.5f;
			float t2							= t * t;
			float t3							= t * t2;
			// Holds t - 1, the negative of 1 - t; the minus signs in the formulas below cancel it,
			// giving the usual de Casteljau weights.
			float oneMinusT						= t - 1.0f;
			float oneMinusTSquared				= oneMinusT * oneMinusT;
			float oneMinusTCubed				= oneMinusT * oneMinusTSquared;

			// Construct new
			Vector3 start						= t3 * existing.End
				- 3 * t2 * oneMinusT * existing.EndHandle
				+ 3 * t * oneMinusTSquared * existing.StartHandle
				- oneMinusTCubed * existing.Start;
			// The point above works out to (Start + 3 StartHandle + 3 EndHandle + End) / 8. The
			// second half's start handle is End/4 + EndHandle/2 + StartHandle/4, and its end
			// handle is the midpoint of End and EndHandle.
			Vector3 startHandle					= t2 * existing.End
				- 2 * t * oneMinusT * existing.EndHandle
				+ oneMinusTSquared * existing.StartHandle;
			Vector3 endHandle					= t * existing.End
				- oneMinusT * existing.EndHandle;
			Vector3 end							= existing.End;
			// The second half is built before existing is overwritten, because its formulas read
			// the original control points.
			BezierSegment newSegment			= new BezierSegment(start, end, startHandle, endHandle);

			// Modify existing
			start								= existing.Start;
			// The first half keeps Start. Its start handle is the midpoint of Start and
			// StartHandle, and its end handle is Start/4 + StartHandle/2 + EndHandle/4.
			startHandle							= t * existing.StartHandle
				- oneMinusT * existing.Start;
			endHandle							= t2 * existing.EndHandle
				- 2 * t * oneMinusT * existing.StartHandle
				+ oneMinusTSquared * existing.Start;
			end									= t3 * existing.End
				- 3 * t2 * oneMinusT * existing.EndHandle
				+ 3 * t * oneMinusTSquared * existing.StartHandle
				- oneMinusTCubed * existing.Start;

			// Update existing
			existing.Start						= start;
			existing.StartHandle				= startHandle;
			existing.EndHandle					= endHandle;
			existing.End						= end;

			// Insert new
			if (segmentIndex >= m_segments.Count - 1)
			{
				// Last segment: Append at end
				m_segments.Add(newSegment);
				// Appending after the last segment gives the same list order as inserting at
				// segmentIndex + 1. In both branches the vertex type goes to segmentIndex + 1,
				// which for the last segment of a closed spline is the end of the list.
				m_vertexTypes.Insert(segmentIndex + 1, cornerType);
			}
			else
			{
				// Insert before
				m_segments.Insert(segmentIndex + 1, newSegment);
				m_vertexTypes.Insert(segmentIndex + 1, cornerType);
			}

			// Update tangents
			FixTangents(segmentIndex + 1);

			// Update arc length
			CalculateLengths();

		}

		/// <summary>
		/// Removes a vertex while keeping at least one segment. The first or last vertex of an open
		/// spline drops its single adjacent segment. Otherwise the segment before the vertex is
		/// stretched to the end of the segment after it, taking over that segment's end handle, and
		/// the segment after is removed. On a closed spline, vertex 0 merges into the last segment.
		/// </summary>
		public void RemoveVertex(int index)
		{

			// Limit to two vertices at least
			if (m_segments.Count <= 1) { return; }

			// Vertex count before deleting
			int vertexCount = GetEditableVertexCount();

			// Find index of curve to remove
			if (!m_isClosed && (index >= vertexCount - 1 || index == 0))
			{
				if (index == 0)
				{
					m_segments.RemoveAt(index);
					m_vertexTypes.RemoveAt(index);
				}
				else
				{
					m_segments.RemoveAt(index - 1);
					m_vertexTypes.RemoveAt(index);
				}
			}
			else
			{
				// Get segments
				BezierSegment prevSeg	= m_segments[(index + m_segments.Count - 1) % m_segments.Count];
				BezierSegment nextSeg 	= m_segments[index];

				// Fix connection
				prevSeg.End				= nextSeg.End;
				prevSeg.EndHandle		= nextSeg.EndHandle;

				// Remove
				m_segments.RemoveAt(index);
				m_vertexTypes.RemoveAt(index);
			}

			// Fix tangents
			FixTangents(index - 1);

			// Update arc length
			CalculateLengths();
		}

		/// <summary>
		/// Opens a closed spline. With removeSegment the closing segment is dropped, leaving the
		/// vertex type count one above the segment count. Otherwise the closing segment stays, and
		/// a copy of vertex 0's type is added for the new last vertex, which repeats the first
		/// point. In that case the geometry is unchanged, so lengths are not rebuilt.
		/// </summary>
		public void Open(bool removeSegment)
		{
			// Skip if already open
			if (!m_isClosed)
			{
				return;
			}

			m_isClosed = false;

			if (removeSegment)
			{
				m_segments.RemoveAt(m_segments.Count - 1);
				// Update arc length
				CalculateLengths();
			}
			else
			{
				m_vertexTypes.Add(m_vertexTypes[0]);
			}
		}
		/// <summary>
		/// Closes the spline. With addSegment, a new segment joins the last vertex to the first,
		/// and its handles reflect the existing end and start handles through those points: an end
		/// handle 1 unit before the end gives a new handle 1 unit past it. Otherwise the last
		/// vertex is snapped onto the first and its type removed. Smooth vertices around the seam
		/// are then re-fitted.
		/// </summary>
		public void Close(bool addSegment)
		{

			// Get first and last segments
			BezierSegment firstSeg = m_segments[0];
			BezierSegment lastSeg = m_segments[m_segments.Count - 1];

			if (addSegment)
			{
				// Add segment
				BezierSegment newSeg = new BezierSegment(
						lastSeg.End,
						firstSeg.Start,
						2 * lastSeg.End - lastSeg.EndHandle,
						2 * firstSeg.Start - firstSeg.StartHandle);
				m_segments.Add(newSeg);
			}
			else
			{
				// Join segments
				lastSeg.End = firstSeg.Start;
				m_vertexTypes.RemoveAt(m_vertexTypes.Count - 1);
			}

			// Close
			m_isClosed = true;

			// Fix tangents
			FixTangents(0);

			// Update arc length
			CalculateLengths();
		}

		/// <summary>
		/// Scales every control point about the origin, then rebuilds lengths, which change with
		/// the geometry.
		/// </summary>
		public void Scale(float scale)
		{
			for (int i = 0; i < m_segments.Count; ++i)
			{
				BezierSegment s = m_segments[i];
				s.Start = s.Start * scale;
				s.StartHandle = s.StartHandle * scale;
				s.EndHandle = s.EndHandle * scale;
				s.End = s.End * scale;
			}
			CalculateLengths();
		}
		/// <summary>
		/// Per-axis version using Vector3.Scale, so each component is multiplied by the matching
		/// component of scale.
		/// </summary>
		public void Scale(Vector3 scale)
		{
			for (int i = 0; i < m_segments.Count; ++i)
			{
				BezierSegment s = m_segments[i];
				s.Start = Vector3.Scale(s.Start, scale);
				s.StartHandle = Vector3.Scale(s.StartHandle, scale);
				s.EndHandle = Vector3.Scale(s.EndHandle, scale);
				s.End = Vector3.Scale(s.End, scale);
			}
			CalculateLengths();
		}

		/// <summary>
		/// Returns the arc length, not the position, of the sampled point nearest pos, found in
		/// three passes from coarse to fine. Each pass samples its window at a fixed step and keeps
		/// the nearest sample by squared distance. It then narrows the window to half a step either
		/// side of that sample and divides the step by 20. For a length of 100 the steps are 20, 1
		/// and 0.05: 6 samples from 0 to 100, then 21 around the best, then about 21 more.
		/// </summary>
		public float GetClosestPointOnSpline(Vector3 pos)
		{
			float ret = 0;
			float startDistance = 0;
			float endDistance = GetLength();
			float sample = 20.0f;
			for (int i = 0; i < 3; ++i)
			{
				ret = 0;
				int numSamples = (int)((endDistance - startDistance) / sample) + 1;

				float distance = startDistance;
				float shortestDistance = float.MaxValue;
				for (int j = 0; j < numSamples; ++j)
				{

					Vector3 splinePos = GetPosition(distance);
					float distanceToPos = (splinePos - pos).sqrMagnitude;
					if (distanceToPos < shortestDistance)
					{
						ret = distance;
						shortestDistance = distanceToPos;
					}
					distance += sample;
				}
				// The window may extend below 0 or past the length; GetPosition passes each
				// distance through Spline.FixDistance.
				startDistance = ret - sample * 0.5f;
				endDistance = ret + sample * 0.5f;
				sample /= 20;
			}
			return ret;
		}


		#endregion
		#region ISPLINE

		public float GetLength() { return m_length; }

		public bool IsClosed() { return m_isClosed; }

		/// <summary>
		/// Passes distance through Spline.FixDistance with the length and closed flag, finds the
		/// segment by binary search, and converts the distance within it to the segment parameter.
		/// The mapping is linear, so within a segment the position follows the curve parameter
		/// rather than exact arc length: with a segment start of 3 and an end of 8, distance 4
		/// gives t = 0.2.
		/// </summary>
		public Vector3 GetPosition(float distance)
		{
			distance = Spline.FixDistance(distance, m_length, m_isClosed);
			int segmentIndex = FindSegmentIndexForDistance(distance);
			float arcLengthStart = m_cumulativeLength[segmentIndex];
			// The last segment has no following entry in the table, so the total length serves as
			// its end.
			float arcLengthEnd = (segmentIndex == m_segments.Count - 1 ? m_length : m_cumulativeLength[segmentIndex + 1]);

			// Fraction [0..1] where distance is in relation to the segment
			float t = (distance - arcLengthStart) / (arcLengthEnd - arcLengthStart);
			return m_segments[segmentIndex].GetPosition(t);
		}

		/// <summary>
		/// Uses the same distance-to-parameter mapping as GetPosition; only the segment query
		/// differs, and GetNormal and GetCurvature repeat the same steps.
		/// </summary>
		public Vector3 GetTangent(float distance)
		{
			distance = Spline.FixDistance(distance, m_length, m_isClosed);
			int segmentIndex = FindSegmentIndexForDistance(distance);
			float arcLengthStart = m_cumulativeLength[segmentIndex];
			float arcLengthEnd = (segmentIndex == m_segments.Count - 1 ? m_length : m_cumulativeLength[segmentIndex + 1]);

			// Fraction [0..1] where distance is in relation to the segment
			float t = (distance - arcLengthStart) / (arcLengthEnd - arcLengthStart);
			return m_segments[segmentIndex].GetTangent(t);
		}

		public Vector3 GetNormal(float distance, Vector3 up)
		{
			distance = Spline.FixDistance(distance, m_length, m_isClosed);
			int segmentIndex = FindSegmentIndexForDistance(distance);
			float arcLengthStart = m_cumulativeLength[segmentIndex];
			float arcLengthEnd = (segmentIndex == m_segments.Count - 1 ? m_length : m_cumulativeLength[segmentIndex + 1]);

			// Fraction [0..1] where distance is in relation to the segment
			float t = (distance - arcLengthStart) / (arcLengthEnd - arcLengthStart);
			return m_segments[segmentIndex].GetNormal(t, up);
		}

		public Vector3 GetCurvature(float distance)
		{
			distance = Spline.FixDistance(distance, m_length, m_isClosed);
			int segmentIndex = FindSegmentIndexForDistance(distance);
			float arcLengthStart = m_cumulativeLength[segmentIndex];
			float arcLengthEnd = (segmentIndex == m_segments.Count - 1 ? m_length : m_cumulativeLength[segmentIndex + 1]);

			// Fraction [0..1] where distance is in relation to the segment
			float t = (distance - arcLengthStart) / (arcLengthEnd - arcLengthStart);
			return m_segments[segmentIndex].GetCurvature(t);
		}

		public Vector3 GetStart() { return m_segments[0].Start; }

		public Vector3 GetEnd() { return m_segments[m_segments.Count - 1].End; }

		public int GetClosestVertexIndex(float distance)
		{
			distance = Spline.FixDistance(distance, m_length, m_isClosed);
			int segmentIndex = FindSegmentIndexForDistance(distance);
			float arcLengthStart = m_cumulativeLength[segmentIndex];
			float arcLengthEnd = (segmentIndex == m_segments.Count - 1 ? m_length : m_cumulativeLength[segmentIndex + 1]);

			// Fraction [0..1] where distance is in relation to the segment
			float t = (distance - arcLengthStart) / (arcLengthEnd - arcLengthStart);
			// Rounds to the nearer end of the segment by parameter. On the last segment of a
			// closed spline this wraps around to 0.
			return t >= 0.5f ? (m_isClosed ? (segmentIndex + 1) % m_segments.Count : segmentIndex + 1) : segmentIndex;
		}


		#endregion
		#endregion
		#region PUBLIC METHODS

		public void Draw(Color color, GenericTransform transform)
		{
			// Nothing
		}


		#endregion
		#region PRIVATE METHODS


		/// <summary>
		/// Rebuilds the cumulative table from scratch: segment lengths 3, 5 and 2 give entries 0, 3
		/// and 8 and a total of 10. It must run after any change to segment geometry, because every
		/// distance query reads these values.
		/// </summary>
		private void CalculateLengths()
		{
			m_length			= 0.0f;
			m_cumulativeLength.Clear();
			for (int i = 0; i < m_segments.Count; ++i)
			{
				m_cumulativeLength.Add(m_length);
				m_length			+= m_segments[i].CalculateLength();
			}
		}

		/// <summary>
		/// Binary search for the last segment whose start distance is at most distance. With
		/// entries 0, 3, 8 and distance 4: mid 1 tests 4 &lt; 8 and sets max to 1; mid 0 tests 4
		/// &lt; 3, which fails and sets min to 1; so segment 1 is returned. Distances below 0 give
		/// 0, distances past the last start give the last segment, and an empty table also gives 0.
		/// </summary>
		private int FindSegmentIndexForDistance(float distance)
		{
			int min = 0;
			int max = m_cumulativeLength.Count - 1;
			int mid = (min + max) / 2;
			while (min < max)
			{
				if (distance < m_cumulativeLength[mid + 1])
				{
					max = mid;
				}
				else
				{
					min = mid + 1;
				}
				mid = (min + max) / 2;
			}
			return min;
		}

		private void GetSegmentVertexIndices(int segmentIndex, out int startVertexIdx, out int endVertexIdx)
		{
			startVertexIdx	= segmentIndex;
			endVertexIdx	= (segmentIndex + 1) % m_vertexTypes.Count;
		}

		/// <summary>
		/// Finds the outer points for a Catmull-Rom fit of one segment: the start of the previous
		/// segment and the end of the next, wrapping on a closed spline. At the ends of an open
		/// spline, where no neighbour exists, a point is built instead from the segment's chord
		/// length and its tangent at t = 0 or t = 1.
		/// </summary>
		private void GetSurroundingPoints(int segmentIndex, out Vector3 previousPoint, out Vector3 nextPoint)
		{
			if (m_isClosed)
			{
				int prevSegIdx		= (segmentIndex + m_segments.Count - 1)	% m_segments.Count;
				int nextSegIdx		= (segmentIndex + 1)					% m_segments.Count;
				previousPoint		= m_segments[prevSegIdx].Start;
				nextPoint			= m_segments[nextSegIdx].End;
			}
			else
			{

				if (segmentIndex > 0)
				{
					previousPoint = m_segments[segmentIndex - 1].Start;
				}
				else
				{
					BezierSegment bezierInfo	= m_segments[segmentIndex];
					float singleHandleLength	= (bezierInfo.End - bezierInfo.Start).magnitude;
					// For the first segment the point is placed behind Start along the start
					// tangent, one chord length back.
					previousPoint				= bezierInfo.Start - bezierInfo.GetTangent(0.0f) * singleHandleLength;
				}

				if (segmentIndex < m_segments.Count - 1)
				{
					nextPoint					= m_segments[segmentIndex + 1].End;
				}
				else
				{
					BezierSegment bezierInfo	= m_segments[segmentIndex];
					float singleHandleLength	= (bezierInfo.End - bezierInfo.Start).magnitude;
					nextPoint					= bezierInfo.Start + bezierInfo.GetTangent(1.0f) * singleHandleLength;
				}

			}
		}

		/// <summary>
		/// Vertex i sits between segment i - 1 and segment i. On an open spline this yields -1 for
		/// the first vertex and the segment count for the last, which callers test against. On a
		/// closed spline the previous index wraps, so vertex 0 of 4 segments gets 3.
		/// </summary>
		private void GetSurroundingSegmentIndices(int vertexIndex, out int previousSegmentIdx, out int nextSegmentIdx)
		{
			if (m_isClosed)
			{
				previousSegmentIdx	= (vertexIndex + m_segments.Count - 1) % m_segments.Count;
				nextSegmentIdx		= vertexIndex;
			}
			else
			{
				previousSegmentIdx	= vertexIndex - 1;
				nextSegmentIdx		= vertexIndex;
			}
		}

		/// <summary>
		/// Evaluates the uniform Catmull-Rom curve between p1 and p2, 0.5 (T1 t³ + T2 t² + T3 t + 2
		/// p1), at t = 1/3 and t = 2/3. The constants are t³, t² and t at those values: 1/27, 1/9
		/// and 1/3, then 8/27, 4/9 and 2/3.
		/// </summary>
		private void GetCatmullPositions(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3,
				out Vector3 posAt33, out Vector3 posAt66)
		{
			Vector3 T1						= -p0 + 3 * p1 - 3 * p2	+ p3;
			Vector3 T2						= 2 * p0 - 5 * p1 + 4 * p2 - p3;
			Vector3 T3						= -p0 + p2;

			posAt33							= 0.5f* (0.037037037f * T1	+ 0.1111111f	* T2 + 0.3333333f * T3 + 2 * p1);
			posAt66							= 0.5f * (0.2962963f * T1	+ 0.4444444f	* T2 + 0.6666667f * T3 + 2 * p1);
		}

		/// <summary>
		/// A cubic Bézier with ends s and e gives B(1/3) = (8s + 12h1 + 6h2 + e)/27 and B(2/3) = (s
		/// + 6h1 + 12h2 + 8e)/27. Setting these equal to the two Catmull-Rom points and solving for
		/// h1 and h2 gives the handle formulas below.
		/// </summary>
		private void CalculateSmoothVertexHandlePoints(
				Vector3 start, Vector3 end,
				Vector3 prevPoint, Vector3 nextPoint,
				out Vector3 startHandle, out Vector3 endHandle)
		{

			// Fit catmull spline exactly to bezier curve, four to three parameters,
			// evaluate at positions t = 1/3 and t = 2/3
			Vector3 posAt33, posAt66;
			GetCatmullPositions(prevPoint, start, end, nextPoint, out posAt33, out posAt66);

			Vector3 s						= start;
			Vector3 e						= end;
			startHandle						= (-5 * s + 18 * posAt33 - 9 * posAt66 + 2 * e) / 6;
			endHandle						= (2 * s - 9 * posAt33 + 18 * posAt66 - 5 * e) / 6;

		}

		/// <summary>
		/// Re-fits only the two handles that touch the vertex: the end handle of the segment before
		/// it and the start handle of the segment after it. Each comes from a Catmull-Rom fit of
		/// that whole segment with its surrounding points. The far handles of those segments are
		/// left as they are, and missing neighbours on an open spline are skipped.
		/// </summary>
		private void FixTangentsOfSmoothVertex(int vertIdx)
		{

			// Get surrounding segments
			int prevSegIdx, nextSegIdx;
			GetSurroundingSegmentIndices(vertIdx, out prevSegIdx, out nextSegIdx);

			// Fix previous segments outgoing tangent
			if (prevSegIdx >= 0)
			{
				BezierSegment pseg				= m_segments[prevSegIdx];
				Vector3 prevPoint, nextPoint;
				GetSurroundingPoints(prevSegIdx, out prevPoint, out nextPoint);
				Vector3 startHandle, endHandle;
				CalculateSmoothVertexHandlePoints(
						pseg.Start, pseg.End,
						prevPoint, nextPoint,
						out startHandle, out endHandle);
				pseg.EndHandle					= endHandle;
			}

			// Fix next segments incoming tangent
			if (nextSegIdx < m_segments.Count)
			{
				BezierSegment nseg				= m_segments[nextSegIdx];
				Vector3 prevPoint, nextPoint;
				GetSurroundingPoints(nextSegIdx, out prevPoint, out nextPoint);
				Vector3 startHandle, endHandle;
				CalculateSmoothVertexHandlePoints(
						nseg.Start, nseg.End,
						prevPoint, nextPoint,
						out startHandle, out endHandle);
				nseg.StartHandle				= startHandle;
			}

		}

		/// <summary>
		/// Re-fits each Smooth vertex among aroundIndex - 1, aroundIndex and aroundIndex + 1. The
		/// neighbours are included because a smooth handle is fitted from points one vertex beyond
		/// its segment, so moving a vertex changes the fit next door. Indices wrap on a closed
		/// spline and are skipped outside the range on an open one.
		/// </summary>
		private void FixTangents(int aroundIndex)
		{

			// Fix each surrounding vertex
			for (int i = aroundIndex - 1; i <= aroundIndex + 1; ++i)
			{
				int vertIdx;
				if (m_isClosed)
				{
					vertIdx = (i + m_vertexTypes.Count) % m_vertexTypes.Count;
				}
				else
				{
					if (i < 0 || i >= m_vertexTypes.Count)
					{
						continue;
					}
					else
					{
						vertIdx	= i;
					}
				}
				if (m_vertexTypes[vertIdx] == Spline.VertexType.Smooth)
				{
					FixTangentsOfSmoothVertex(vertIdx);
				}
			}

		}


		#endregion
	}
}
