using UnityEngine;

public class ChaseCam : MonoBehaviour
{
	public GameObject m_targetObject;
	public float m_distanceBehind;
	public float m_distanceAbove;
	public float m_orientationSlerp = 0.0f;
	public float m_positionLerp = 0.0f;

	/// <summary>
	/// Runs in FixedUpdate, so it follows a physics-driven target on the physics step.
	/// m_targetObject must be set.
	/// </summary>
	void FixedUpdate ()
	{
		// Position lerps to where we want our object to be (which is distanceBehind and distanceAbove from our target object
		Vector3 pos = m_targetObject.transform.position - (m_targetObject.transform.forward * m_distanceBehind);
		pos = pos + (Vector3.up * m_distanceAbove);

		// The lerp factor is applied each fixed step; 0 never moves the camera and 1 snaps it to
		// the goal.
		transform.position = Vector3.Lerp(transform.position, pos, m_positionLerp);

		// Create a quaternion, setup a look rotation from our position to the target position, and then slerp over to that rotation
		Quaternion qLook;
		qLook = new Quaternion();
		// Uses the position just lerped, so the view aims from where the camera now is.
		qLook.SetLookRotation( (m_targetObject.transform.position - this.transform.position).normalized );
		transform.rotation = Quaternion.Lerp(this.transform.rotation, qLook, m_orientationSlerp);
	}
}
