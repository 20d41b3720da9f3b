/*
 * A mutable record of a contact with a vehicle: the vehicle, its position and velocity, the
 * contact point, normal, impulse and relative velocity.
 */
using GameDesign;
using UnityEngine;

public class VehicleContactData
{
	public GDVehicleObject m_vehicleObject;

	public float m_impulseStength;

	public Vector3 m_avrgContactPos = Vector3.zero;

	public Vector3 m_vehiclePos = Vector3.zero;

	public Vector3 m_vehicleVelocity = Vector3.zero;

	public Vector3 m_normal = Vector3.zero;

	public Vector3 m_relativeVelocity = Vector3.zero;

	public VehicleContactData()
	{
	}

	/// <summary>
	/// Overwrites every field in one call; the pos argument is stored as m_avrgContactPos.
	/// </summary>
	public void Set(GDVehicleObject vehicle, Vector3 vehiclePosition, Vector3 vehicleVelocity, Vector3 pos, Vector3 normal, float impulse, Vector3 relativeVelocity)
	{
		this.m_vehicleObject = vehicle;
		this.m_vehiclePos = vehiclePosition;
		this.m_vehicleVelocity = vehicleVelocity;
		this.m_avrgContactPos = pos;
		this.m_normal = normal;
		this.m_impulseStength = impulse;
		this.m_relativeVelocity = relativeVelocity;
	}
}
