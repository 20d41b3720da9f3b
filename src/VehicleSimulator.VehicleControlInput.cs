/// <summary>
/// Holds the driver's control values for the vehicle, and Reset sets all six of them back to zero.
/// </summary>
public class VehicleControlInput
{
	public void Reset()
	{
		this.m_inAirSteering = 0f;
		this.m_steeringAssist = 0f;
		this.m_throttle = 0f;
		this.m_steering = 0f;
		this.m_brake = 0f;
		this.m_handBrake = 0f;
	}

	public float m_steering;

	public float m_throttle;

	public float m_brake;

	public float m_handBrake;

	public float m_inAirSteering;

	public float m_steeringAssist;
}
