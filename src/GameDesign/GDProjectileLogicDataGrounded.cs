/*
 * Serialized settings for a ground-hugging projectile, consumed by GDProjectileLogicGrounded,
 * which this class creates.
 */
using UnityEngine;

namespace GameDesign
{
	[System.Serializable]
	public class GDProjectileLogicDataGrounded : GDProjectileLogicDataBase
	{
		/// <summary>
		/// Hover height above the ground, and also the length of the downward ray that finds the
		/// ground.
		/// </summary>
		[SerializeField] private float m_altitude = 1.0f;
		[SerializeField] private float m_gravity = 100.0f;
		/// <summary>
		/// The logic compares hit normals against the cosine of this angle. For example, 45 degrees
		/// gives about 0.707, and only ground whose normal y exceeds that is followed.
		/// </summary>
		[SerializeField, Tooltip("The slope above which the projectile collides with the ground")] private float m_thresholdCollisionAngle = 45.0f; // in degrees
		/// <summary>
		/// Upward velocity is clamped to this value each update, before the move is computed.
		/// </summary>
		[SerializeField] private float m_upVelocityLimit = 5.0f;

		//================================================

		public float Altitude { get { return m_altitude; } }
		public override float Gravity { get { return m_gravity; } }
		public float ThresholdCollisionAngle { get { return m_thresholdCollisionAngle; } }
		public float UpVelocityLimit { get { return m_upVelocityLimit; } }

		//================================================

		public override GDProjectileLogic CreateProjectileLogic(GDObject owner, GDProjectileGameplayData gameplayData, IGDProjectileEventReceiver eventReceiver)
		{
			return new GDProjectileLogicGrounded(owner, gameplayData, this, eventReceiver);
		}
	}
}
