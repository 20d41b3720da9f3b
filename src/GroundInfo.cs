using UnityEngine;

/// <summary>
/// Frame of the ground contact: orientation, position and plane.
/// </summary>
public class GroundInfo
{
	public Quaternion 	m_orientation;		// Orientation Quaternion
	public Matrix4x4 	m_matrix3x3;			// 3x3 Rot value matrix
	public Matrix4x4 	m_invMatrix3x3;		// 3x3 Rot value inv matrix
	public Vector3		m_pos;				// Position vector of the first contact point on the ground polygon
	public Engine.Plane	m_plane;
	public bool 		m_bValid;			// True if in contact and valid

	public GroundInfo()
	{
		reset();
	}

	public void reset()
	{
		m_pos 			= Vector3.zero;
		m_orientation	= Quaternion.identity;
		m_matrix3x3 		= Matrix4x4.identity;
		m_invMatrix3x3 	= Matrix4x4.identity;
		m_bValid		 	= false;
		m_plane.reset();
	}

	/// <summary>
	/// Set m_pos, m_orientation and m_bValid first. While invalid, the plane and matrices keep
	/// their previous values.
	/// </summary>
	public void generateGroundPlane()
	{
		if( m_bValid )
		{
			Vector3 normal = m_orientation*Vector3.up;
			m_plane.generate( m_pos, normal );

			m_matrix3x3		= Matrix4x4.TRS( Vector3.zero, m_orientation, new Vector3( 1,1,1 ) );
			// With unit scale and zero translation the matrix is a pure rotation, so the transpose
			// is its inverse.
			m_invMatrix3x3	= m_matrix3x3.transpose;
		}
	}
	
	/// <summary>
	/// Returns the vector unchanged when there is no valid contact.
	/// </summary>
	public Vector3 projectVectorOnToGround( Vector3 vec3 )
	{
		if( m_bValid )
		{
			return m_plane.projectVectorOnToPlane( vec3 );
		}

		return vec3;
	}
}
