/*
 * Serialized settings for the boomerang projectile, read by GDProjectileLogicBouncingBoomerang and
 * its GDProjectilePhysicsComponent, plus the factory that builds that logic around this object.
 * Several properties override base data members, so the physics component can read them without
 * knowing the concrete type.
 */
using UnityEngine;

namespace GameDesign
{
	[System.Serializable]
	public class GDProjectileLogicDataBouncingBoomerang : GDProjectileLogicDataBase
	{
		[SerializeField] private GameObject m_physicsPrefab;
		[SerializeField] private float m_gravity = 100.0f;
		[SerializeField, Tooltip("The minimal bounce speed under which the bounce doesn't trigger any event")] private float m_minimumBounceSpeed = 0.5f;
		/// <summary>
		/// The rate, in units per second, at which the rope shortens while reeled in.
		/// </summary>
		[SerializeField] private float m_returnSpeed = 100.0f;
		[SerializeField] private bool m_limitUpwardsSpeed = true;
		/// <summary>
		/// Cap on upward velocity, applied every fixed step when m_limitUpwardsSpeed is set.
		/// </summary>
		[SerializeField] private float m_upwardsSpeedLimit = 20.0f;

		//================================================

		public GameObject PhysicsPrefab { get { return m_physicsPrefab; } }
		public override float Gravity { get { return m_gravity; } }
		public float MinimumBounceSpeed { get { return m_minimumBounceSpeed; } }
		public override float ReturnSpeed { get { return m_returnSpeed; } }
		public override bool LimitUpwardsSpeed { get { return m_limitUpwardsSpeed; } }
		public override float UpwardsSpeedLimit { get { return m_upwardsSpeedLimit; } }

		/// <summary>
		/// Always true here. In free flight the physics component therefore drops gravity and
		/// zeroes vertical speed whenever no default-layer ground lies within 15 units below.
		/// </summary>
		public override bool IgnoreGravityAboveDrops { get { return true; } }

		//================================================

		public override GDProjectileLogic CreateProjectileLogic(GDObject owner, GDProjectileGameplayData gameplayData, IGDProjectileEventReceiver eventReceiver)
		{
			return new GDProjectileLogicBouncingBoomerang(owner, gameplayData, this, eventReceiver);
		}
	}
}
