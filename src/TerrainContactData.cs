using UnityEngine;

/// <summary>
/// A mutable holder for one terrain contact's position, normal and impulse strength; Set overwrites
/// all three at once.
/// </summary>
public class TerrainContactData
{
	public float m_impulseStength;

	public Vector3 m_pos = Vector3.zero;

	public Vector3 m_normal = Vector3.zero;

	public TerrainContactData()
	{
	}

	public void Set(Vector3 pos, Vector3 normal, float impulse)
	{
		this.m_pos = pos;
		this.m_normal = normal;
		this.m_impulseStength = impulse;
	}
}
