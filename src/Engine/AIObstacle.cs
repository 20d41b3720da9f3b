/*
 * Records the obstacle's position every frame in a five-slot ring buffer and derives an average
 * per-frame movement from it.
 */
using UnityEngine;

namespace Engine
{
	public class AIObstacle : MonoBehaviour
	{
		public Transform Transform;
		public Collider Collider;

		const int c_averageVelocityOver = 5;
		Vector3[] m_previousPositions = new Vector3[c_averageVelocityOver];
		int m_nextPositionIndex;
		Vector3 m_averageVelocity;

		public Vector3 AverageVelocity
		{
			get {return m_averageVelocity;}
		}


		void Awake ()
		{
			Transform = transform;
			Collider = GetComponent<Collider>();
		}

		void Update ()
		{
			m_previousPositions[m_nextPositionIndex] = transform.position;

			int nextCu = (m_nextPositionIndex + 1) % c_averageVelocityOver;
			m_averageVelocity = Vector3.zero;
			// The four consecutive deltas telescope to newest minus oldest, then are divided by
			// five, not four: moving 1 unit a frame gives 0.8, and still-zeroed slots skew the
			// first frames.
			for(int i=0;i<c_averageVelocityOver - 1;i++)
			{
				int a = (nextCu + i) % c_averageVelocityOver;
				int b = (nextCu + i + 1) % c_averageVelocityOver;

				m_averageVelocity += m_previousPositions[b] - m_previousPositions[a];
			}

			m_averageVelocity /= c_averageVelocityOver;

			m_nextPositionIndex = nextCu;
		}
	}
}
