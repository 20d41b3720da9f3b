/*
 * Once on Awake, scales the inertia tensor of the Rigidbody on the same object by a serialized
 * multiplier. A multiplier of 2 doubles every axis of the tensor the body had at that moment.
 */
using UnityEngine;

namespace GameDesign
{
	public class GDMomentOfIntertiaComponent : MonoBehaviour
	{
		#region Fields
		[SerializeField]
		private float m_momentOfInertiaMultiplier = 1.0f;
		
		private Vector3 m_momentOfInertia;
		private Rigidbody m_rigidBody;
		#endregion
		
		#region Properties
		#endregion

		#region Public Methods
		private void Awake ()
		{
			m_rigidBody = GetComponent<Rigidbody>();
			m_momentOfInertia = m_rigidBody.inertiaTensor;
			m_rigidBody.inertiaTensor = m_momentOfInertia * m_momentOfInertiaMultiplier;
		}
		#endregion
	}
}
