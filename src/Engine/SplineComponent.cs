/*
 * Unity component that keeps a CubicSpline as the editable source and a LinearSpline resampled
 * from it for fast runtime queries. ISpline methods read the fast spline, while IEditableSpline
 * methods read the high-precision one. Both sets convert local results to world space through the
 * transform, using TransformPoint for points and TransformVector for directions. SplineChanged
 * rebuilds the fast spline from the cubic and then raises OnSplineChanged. Awake creates a default
 * closed four-point curve when no cubic is present, and ExecuteInEditMode makes that happen in the
 * editor as well.
 */
using UnityEngine;
using System;

namespace Engine
{
	[ExecuteInEditMode]
	public class SplineComponent : MonoBehaviour, ISpline, IEditableSpline
	{
		//
		//  EVENTS
		//
		
		public event EventHandler<SplineChangedArgs> OnSplineChanged;
		
		/// <summary>
		/// Sent to OnSplineChanged subscribers; the constructor's changePosition argument is stored
		/// as m_changeDistance.
		/// </summary>
		public class SplineChangedArgs : System.EventArgs
		{
			public CubicSpline m_spline;
			public float m_lengthBefore;
			public float m_lengthAfter;
			public float m_changeDistance;
			
			public SplineChangedArgs(CubicSpline spline, float lengthBefore, float lengthAfter, float changePosition)
			{
				m_spline = spline;
				m_lengthBefore = lengthBefore;
				m_lengthAfter = lengthAfter;
				m_changeDistance = changePosition;
			}
		}
		
		//
		//  VARIABLES
		//
		
		//  Inspector Exposed
		
		[SerializeField] private string m_splineName = "Spline";
		[SerializeField] private Color m_color = new Color(1,1,1);
		/// <summary>
		/// The number of equal-length segments the fast spline is resampled into.
		/// </summary>
		[SerializeField] private int m_fastSplineSegmentCount = 40;
		/// <summary>
		/// The fast spline is derived from this one and must be rebuilt whenever it changes, which
		/// SplineChanged does.
		/// </summary>
		[SerializeField] protected CubicSpline m_highPrecisionSpline;
		[SerializeField] protected LinearSpline m_fastSpline;
		
		//
		//  PROPERTIES
		//
		
		public string SplineName
		{
			get { return m_splineName; }
			set { m_splineName = value; }
		}
		
		public Transform Transform
		{
			get { return transform; }
		}
		
		public Color Color
		{
			get { return m_color; }
			set { m_color = value; }
		}
		
		public CubicSpline HighPrecisionSpline
		{
			get { return m_highPrecisionSpline; }
		}
		
		public LinearSpline FastSpline
		{
			get { return m_fastSpline; }
		}
		
		public int FastSplineSegmentCount
		{
			get { return m_fastSplineSegmentCount; }
			set
			{
				// The geometry is unchanged, so the same length is passed as before and after,
				// with change distance 0. This requires m_highPrecisionSpline to exist.
				m_fastSplineSegmentCount = value;

                //  Need to regenerate the spline with this new count value
                SplineChanged(m_highPrecisionSpline.GetLength(), m_highPrecisionSpline.GetLength(), 0);
			}
		}
		
		//
		//  ISpline interface
		//
		
		public float GetLength()
		{
			// Reports the fast spline's length, which is its spacing times its segment count and
			// can differ from the cubic's length by rounding.
			return m_fastSpline.GetLength();
		}
		
		public bool IsClosed()
		{
			return m_fastSpline.IsClosed();
		}
		
		public Vector3 GetPosition(float distance)
		{
			Vector3 vertex = m_fastSpline.GetPosition(distance);
			// TransformPoint applies the object's position, rotation and scale.
			return transform.TransformPoint(vertex);
		}
		
		/// <summary>
		/// Stays in the object's local space, which suits meshes built under this transform.
		/// </summary>
		public Vector3 GetLocalPosition(float distance)
		{
			Vector3 vertex = m_fastSpline.GetPosition(distance);
			return vertex;
		}
		
		public Vector3 GetTangent(float distance)
		{
			Vector3 tangent = m_fastSpline.GetTangent(distance);
			// TransformVector applies rotation and scale but not translation, as a direction
			// requires.
			return transform.TransformVector(tangent);
		}
		
		public Vector3 GetNormal(float distance, Vector3 up)
		{
			Vector3 normal = m_fastSpline.GetNormal(distance, up);
			return transform.TransformVector(normal);
		}
		
		public Vector3 GetCurvature(float distance)
		{
			Vector3 curvature = m_fastSpline.GetCurvature(distance);
			return transform.TransformVector(curvature);
		}
		
		public Vector3 GetStart()
		{
			Vector3 start = m_fastSpline.GetStart();
			return transform.TransformPoint(start);
		}
		
		public Vector3 GetEnd()
		{
			Vector3 end = m_fastSpline.GetEnd();
			return transform.TransformPoint(end);
		}

        //
        //  IEditableSpline
        //		

        public float GetEditableLength()
        {
            // Editable queries use the exact cubic curve rather than the resampled one.
            return m_highPrecisionSpline.GetLength();
        }

        public bool IsEditableClosed()
        {
            return m_highPrecisionSpline.IsClosed();
        }

        public Vector3 GetEditablePosition(float distance)
        {
            Vector3 vertex = m_highPrecisionSpline.GetPosition(distance);
            return transform.TransformPoint(vertex);
        }

        public Vector3 GetEditableTangent(float distance)
        {
            Vector3 tangent = m_highPrecisionSpline.GetTangent(distance);
            return transform.TransformVector(tangent);
        }

        public Vector3 GetEditableNormal(float distance, Vector3 up)
        {
            Vector3 normal = m_highPrecisionSpline.GetNormal(distance, up);
            return transform.TransformVector(normal);
        }

        public Vector3 GetEditableCurvature(float distance)
        {
            Vector3 curvature = m_highPrecisionSpline.GetCurvature(distance);
            return transform.TransformVector(curvature);
        }

        public Vector3 GetEditableStart()
        {
            Vector3 start = m_highPrecisionSpline.GetStart();
            return transform.TransformPoint(start);
        }

        public Vector3 GetEditableEnd()
        {
            Vector3 end = m_highPrecisionSpline.GetEnd();
            return transform.TransformPoint(end);
        }

        public int GetEditableSegmentCount()
        {
			return m_highPrecisionSpline.GetEditableSegmentCount();
        }

        public BezierSegment GetEditableSegment(int index)
        {
            return m_highPrecisionSpline.GetEditableSegment(index);
        }

        public int GetEditableVertexCount()
        {
            return m_highPrecisionSpline.GetEditableVertexCount();
        }

        public Vector3 GetEditableVertex(int index)
        {
			Vector3 vertex = m_highPrecisionSpline.GetEditableVertex(index);
			return transform.TransformPoint(vertex);
        }

        public void GetEditableVertexHandles(int index, out Vector3 handleIn, out Vector3 handleOut, out bool handleInValid, out bool handleOutValid)
        {
            m_highPrecisionSpline.GetEditableVertexHandles(index, out handleIn, out handleOut, out handleInValid, out handleOutValid);
            
            // Only handles reported as valid are converted; invalid ones are returned exactly as
            // the cubic produced them.
            if (handleInValid)
            	handleIn = transform.TransformPoint(handleIn);
            
            if (handleOutValid)
            	handleOut = transform.TransformPoint(handleOut);
        }

        public Spline.VertexType GetEditableVertexType(int index)
        {
            return m_highPrecisionSpline.GetEditableVertexType(index);
        }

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

        public virtual void AddVertex(int afterIndex, Spline.VertexType cornerType)
        {

        }

        public virtual void RemoveVertex(int index)
        {

        }

        //
        //  Helper Functions
        //		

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

        //
        //  MONOBEHAVIOUR
        //		
		
		public virtual void Awake()
		{
			// The default is built only when no cubic is present, and only in that case is the
			// fast spline created here.
			if (m_highPrecisionSpline == null)
			{
			    // With these values each point lies on the unit circle in the XZ plane. Each
			    // point's in and out handles are equal and opposite vectors of length KAPPA,
			    // pointing along the circle's tangent at that point.
			    float KAPPA = 0.5519150475f;
			    
			    Vector3[] points = new Vector3[] {
			        new Vector3(-1, 0, 0),
			        new Vector3(0, 0, 1),
			        new Vector3(1, 0, 0),
			        new Vector3(0, 0,-1)
			    };
			    
			    Vector3[] inHandles = new Vector3[] {
			        new Vector3(0, 0, -KAPPA),
			        new Vector3(-KAPPA, 0, 0),
			        new Vector3(0, 0, KAPPA),
			        new Vector3(KAPPA, 0, 0)
			    };
			    
			    Vector3[] outHandles = new Vector3[] {
			        new Vector3(0, 0, KAPPA),
			        new Vector3(KAPPA, 0, 0),
			        new Vector3(0, 0, -KAPPA),
			        new Vector3(-KAPPA, 0, 0)
			    };
			    
			    m_highPrecisionSpline = new CubicSpline(points, inHandles, outHandles, true);
				
				// Create a lower precision spline representation for runtime
				m_fastSpline = new LinearSpline(m_highPrecisionSpline, m_fastSplineSegmentCount);
				
				// Resize the default spline to something more usable
				Scale(10f);
			}
		}
		
		//
		//  PUBLIC
		//
		
		public void Draw(bool highPrecision = false)
		{
			// The fast path passes false for drawAllVertices; both paths wrap the transform in a
			// GenericTransform.
			if (highPrecision)
				m_highPrecisionSpline.Draw(m_color, new GenericTransform(transform));
			else
				m_fastSpline.Draw(m_color, new GenericTransform(transform), false);
		}
		
		//
		//  Private Helpers
		//
		
		private void SplineChanged(float lengthBefore, float lengthAfter, float distance)
		{
			// wasteful to regenerate entire thing
			m_fastSpline = new LinearSpline(m_highPrecisionSpline, m_fastSplineSegmentCount);
			
			// Subscribers run only after the fast spline has been rebuilt, so they see the new
			// sampling. The null check covers the case where there are no subscribers.
			if (OnSplineChanged != null)
			{
				SplineChangedArgs args = new SplineChangedArgs(m_highPrecisionSpline, lengthBefore, lengthAfter, distance);
				OnSplineChanged(this, args);
			}
		}
	}
}
