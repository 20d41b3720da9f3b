/*
 * Serialized settings for a bouncing projectile: a physics prefab, gravity strength and minimum
 * bounce speed, each exposed read-only, plus a factory that builds a GDProjectileLogicBouncing
 * around this object.
 */
using UnityEngine;

namespace GameDesign
{
	[System.Serializable]
	public class GDProjectileLogicDataBouncing : GDProjectileLogicDataBase
	{
		[SerializeField] private GameObject m_physicsPrefab;
		/// <summary>
		/// Overrides the base Gravity; GDProjectilePhysicsComponent reads it through the logic's
		/// Data as a downward acceleration.
		/// </summary>
		[SerializeField] private float m_gravity = 100.0f;
		[SerializeField, Tooltip("The minimal bounce speed under which the bounce doesn't trigger any event")] private float m_minimumBounceSpeed = 0.5f;

		//================================================

		public GameObject PhysicsPrefab { get { return m_physicsPrefab; } }
		public override float Gravity { get { return m_gravity; } }
		public float MinimumBounceSpeed { get { return m_minimumBounceSpeed; } }

		//================================================

		public override GDProjectileLogic CreateProjectileLogic(GDObject owner, GDProjectileGameplayData gameplayData, IGDProjectileEventReceiver eventReceiver)
		{
			return new GDProjectileLogicBouncing(owner, gameplayData, this, eventReceiver);
		}
	}
}
