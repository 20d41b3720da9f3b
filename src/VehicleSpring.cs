using UnityEngine;

/// <summary>
/// A damped spring between two points A and B, with separate strength and damping for
/// compression (shorter than its ideal length, or closing) and rebound. calcForce gives the force
/// on A: along m_springAxis (from A to B) when stretched, against it when compressed.
/// </summary>
public class VehicleSpring
{
	public struct SpringParams
	{
		public float m_compressionStrength;
		public float m_compressionDamping;
		public float m_reboundStrength;
		public float m_reboundDamping;
		public float m_idealLength;
	}

	public SpringParams	m_params;
	/// <summary>
	/// Unit vector from A to B as of the last calcForce; zero when A and B coincide.
	/// </summary>
	public Vector3		m_springAxis;
	public float		m_currentLength;

	public void setUp( SpringParams springParams )
	{
		m_params = springParams;
	}

	/// <summary>
	/// Strength times the stretch (length minus ideal length) plus damping times the rate the
	/// length grows at, along the axis from A to B. Compression values apply when shorter than
	/// ideal (strength) or closing (damping), rebound values otherwise.
	/// </summary>
	public void calcForce( out Vector3 force, Vector3 posA, Vector3 posB, Vector3 velA, Vector3 velB )
	{
		Vector3 offset = posB - posA;
		m_currentLength = offset.magnitude;
		m_springAxis = (m_currentLength > 0.0f) ? (offset / m_currentLength) : Vector3.zero;

		float stretch = m_currentLength - m_params.m_idealLength;
		float lengthRate = Vector3.Dot( velB - velA, m_springAxis );

		float strength = (stretch < 0.0f) ? m_params.m_compressionStrength : m_params.m_reboundStrength;
		float damping = (lengthRate < 0.0f) ? m_params.m_compressionDamping : m_params.m_reboundDamping;

		force = m_springAxis * ((strength * stretch) + (damping * lengthRate));
	}
}
