/*
 * Pairs an editable cubic Bézier spline with a LinearSpline built from it using
 * m_fastSplineSegmentCount, and places both in the world through m_transform. ISpline queries read
 * the linear spline, and IEditableSpline queries read the cubic one. Positions get the transform's
 * rotation and position, while tangents, normals and curvature get the rotation only. Changing
 * FastSplineSegmentCount rebuilds the linear spline through SplineChanged, which then raises
 * OnSplineChanged.
 */
using UnityEngine;
using System;

namespace Engine
{
	[Serializable]
	public class GameSpline : ISpline, IEditableSpline
	{
		/// <summary>
		/// Event data for OnSplineChanged: the cubic spline, its length before and after the
		/// change, and the distance along it where the change happened.
		/// </summary>
		public class SplineChangedArgs : EventArgs
		{
			public CubicSpline	m_spline;
			public float		m_lengthBefore;
			public float		m_lengthAfter;
			public float		m_changeDistance;

			public SplineChangedArgs(CubicSpline spline, float lengthBefore, float lengthAfter, float changePosition)
			{
				m_spline			= spline;
				m_lengthBefore		= lengthBefore;
				m_lengthAfter		= lengthAfter;
				m_changeDistance	= changePosition;
			}
		}

		[SerializeField]	private CubicSpline				m_highPrecisionSpline;
		[SerializeField]	private LinearSpline			m_fastSpline;
		[SerializeField]	private GenericTransform		m_transform				= GenericTransform.Identity;
		[SerializeField]	private Color					m_color					= new Color(1, 1, 1);
		/// <summary>
		/// Number of segments passed to LinearSpline when the fast spline is built; 20 unless
		/// changed.
		/// </summary>
		[SerializeField]	private int						m_fastSplineSegmentCount	= 20;

		public event		EventHandler<SplineChangedArgs>	OnSplineChanged;


		/// <summary>
		/// Starts with a closed four-vertex circle of radius 1 in the XZ plane; each handle offset,
		/// of length c, lies along the circle's tangent at its vertex.
		/// </summary>
		public GameSpline()
		{

			// Nice circle
			float c = 0.55191505f;
			Vector3[] points = new Vector3[4] {
				new Vector3(-1, 0, 0),
				new Vector3(0, 0, 1),
				new Vector3(1, 0, 0),
				new Vector3(0, 0, -1)
			};
			Vector3[] tangentsIn = new Vector3[4] {
				new Vector3(0, 0, -c),
				new Vector3(-c, 0, 0),
				new Vector3(0, 0, c),
				new Vector3(c, 0, 0)
			};
			Vector3[] tangentsOut = new Vector3[4] {
				new Vector3(0, 0, c),
				new Vector3(c, 0, 0),
				new Vector3(0, 0, -c),
				new Vector3(-c, 0, 0)
			};

			// Create spline
			m_highPrecisionSpline			= new CubicSpline(points, tangentsIn, tangentsOut, true);
			// The linear spline is built after the cubic one because it is sampled from it.
			m_fastSpline					= new LinearSpline(m_highPrecisionSpline, m_fastSplineSegmentCount);
			Scale(10.0f);

		}


		#region EXPOSED FIELDS


		public GenericTransform Transform															{ get { return m_transform; } set { m_transform = value; } }

		public Color			Color																{ get { return m_color; } set { m_color = value; } }

		public CubicSpline		HighPrecisionSpline													{ get { return m_highPrecisionSpline; } }

		public LinearSpline		FastSpline															{ get { return m_fastSpline; } }

		/// <summary>
		/// Setting the count rebuilds the fast spline immediately. The cubic spline is unchanged,
		/// so the event reports equal lengths before and after and a distance of 0.
		/// </summary>
		public int				FastSplineSegmentCount												{ get { return m_fastSplineSegmentCount; } set { m_fastSplineSegmentCount = value; SplineChanged(m_highPrecisionSpline.GetLength(), m_highPrecisionSpline.GetLength(), 0.0f); } }


		#endregion
		#region INTERFACE IMPLEMENTATION
		#region ISPLINE


		/// <summary>
		/// Runtime queries in this region read the linear spline; the editable queries further down
		/// read the cubic one.
		/// </summary>
		public float GetLength() { return m_fastSpline.GetLength(); }

		public bool IsClosed() { return m_fastSpline.IsClosed(); }

		public Vector3 GetPosition(float distance)
		{
			Vector3 value	= m_fastSpline.GetPosition(distance);
			return m_transform.Rotation * value + m_transform.Position;
		}

		public Vector3 GetTangent(float distance)
		{
			Vector3 value	= m_fastSpline.GetTangent(distance);
			// Directions are only rotated; adding the position would shift a vector that has no
			// location.
			return m_transform.Rotation * value;
		}

		public Vector3 GetNormal(float distance, Vector3 up)
		{
			Vector3 value	= m_fastSpline.GetNormal(distance, up);
			return m_transform.Rotation * value;
		}

		public Vector3 GetCurvature(float distance)
		{
			Vector3 value	= m_fastSpline.GetCurvature(distance);
			return m_transform.Rotation * value;
		}

		public Vector3 GetStart()
		{
			Vector3 value	= m_fastSpline.GetStart();
			return m_transform.Rotation * value + m_transform.Position;
		}

		public Vector3 GetEnd()
		{
			Vector3 value	= m_fastSpline.GetEnd();
			return m_transform.Rotation * value + m_transform.Position;
		}


		#endregion
		#region IEDITABLESPLINE


		/// <summary>
		/// Editable queries read the cubic spline and apply the same transform rules as the runtime
		/// ones: rotation plus position for points, rotation alone for directions.
		/// </summary>
		public float GetEditableLength() { return m_highPrecisionSpline.GetLength(); }

		public bool IsEditableClosed() { return m_highPrecisionSpline.IsClosed(); }

		public Vector3 GetEditablePosition(float distance)
		{
			Vector3 value	= m_highPrecisionSpline.GetPosition(distance);
			return m_transform.Rotation * value + m_transform.Position;
		}

		public Vector3 GetEditableTangent(float distance)
		{
			Vector3 value	= m_highPrecisionSpline.GetTangent(distance);
			return m_transform.Rotation * value;
		}

		public Vector3 GetEditableNormal(float distance, Vector3 up)
		{
			Vector3 value	= m_highPrecisionSpline.GetNormal(distance, up);
			return m_transform.Rotation * value;
		}

		public Vector3 GetEditableCurvature(float distance)
		{
			Vector3 value	= m_highPrecisionSpline.GetCurvature(distance);
			return m_transform.Rotation * value;
		}

		public Vector3 GetEditableStart()
		{
			Vector3 value	= m_highPrecisionSpline.GetStart();
			return m_transform.Rotation * value + m_transform.Position;
		}

		public Vector3 GetEditableEnd()
		{
			Vector3 value	= m_highPrecisionSpline.GetEnd();
			return m_transform.Rotation * value + m_transform.Position;
		}

		public int GetEditableSegmentCount() { return m_highPrecisionSpline.GetEditableSegmentCount(); }

		public BezierSegment GetEditableSegment(int index) { return m_highPrecisionSpline.GetEditableSegment(index); }

		public int GetEditableVertexCount() { return m_highPrecisionSpline.GetEditableVertexCount(); }

		public Vector3 GetEditableVertex(int index)
		{
			Vector3 position				= m_highPrecisionSpline.GetEditableVertex(index);
			return m_transform.Rotation * position + m_transform.Position;
		}

		/// <summary>
		/// Handles are points, so valid ones get rotation and position just like vertices; invalid
		/// ones stay as returned.
		/// </summary>
		public void GetEditableVertexHandles(int index, out Vector3 handleIn, out Vector3 handleOut, out bool handleInValid, out bool handleOutValid)
		{
			m_highPrecisionSpline.GetEditableVertexHandles(index, out handleIn, out handleOut, out handleInValid, out handleOutValid);
			if (handleInValid)
			{
				handleIn			= m_transform.Rotation * handleIn + m_transform.Position;
			}
			if (handleOutValid)
			{
				handleOut			= m_transform.Rotation * handleOut + m_transform.Position;
			}
		}

		public Spline.VertexType GetEditableVertexType(int index) { return m_highPrecisionSpline.GetEditableVertexType(index); }

		public void SetVertexPosition(int index, Vector3 vertex)
		{
		}

		public void SetHandleIn(int index, Vector3 handle)
		{
		}

		public void SetHandleOut(int index, Vector3 handle)
		{
		}

		public void SetVertexType(int index, Spline.VertexType type)
		{
		}

		public void AddVertex(int afterIndex, Spline.VertexType cornerType)
		{
		}

		public void RemoveVertex(int index)
		{
		}

		public void Open(bool removeSegment)
		{
		}

		public void Close(bool addSegment)
		{
		}

		public void Scale(float scale)
		{
		}
		public void Scale(Vector3 scale)
		{
		}


		#endregion
		#endregion
		#region PUBLIC METHODS


		/// <summary>
		/// Draws the cubic spline when highPrecision is set, otherwise the linear one, both with
		/// the stored colour and transform.
		/// </summary>
		public void Draw(bool highPrecision = false)
		{
			if (highPrecision)
			{
				m_highPrecisionSpline.Draw(m_color, m_transform);
			}
			else
			{
				m_fastSpline.Draw(m_color, m_transform, false);
			}
		}


		#endregion
		#region PRIVATE METHODS


		/// <summary>
		/// Rebuilds the fast spline from the current cubic spline before raising the event, so
		/// handlers that query this object see the new linear spline. The null check skips the
		/// event when nothing has subscribed.
		/// </summary>
		private void SplineChanged(float lengthBefore, float lengthAfter, float distance)
		{
			m_fastSpline = new LinearSpline(m_highPrecisionSpline, m_fastSplineSegmentCount);
			if (OnSplineChanged != null)
			{
				SplineChangedArgs splineChangedArgs = new SplineChangedArgs(m_highPrecisionSpline, lengthBefore, lengthAfter, distance);
				OnSplineChanged(this, splineChangedArgs);
			}
		}


		#endregion
	}
}
