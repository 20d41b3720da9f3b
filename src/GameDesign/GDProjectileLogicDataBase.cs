/*
 * Serves as the abstract serialized base for each logic type's data. It holds the art radius,
 * defaults the movement tuning values to zero or false for subtypes to override, and makes each
 * subtype build its own logic.
 */
namespace GameDesign
{
	using System;
	using UnityEngine;

	[Serializable]
	public abstract class GDProjectileLogicDataBase
	{
		public float Radius { get { return m_radius; } }
		public virtual float ReturnSpeed { get { return 0.0f; } }
		public virtual float Gravity { get { return 0.0f; } }
		public virtual bool IgnoreGravityAboveDrops { get { return false; } }
		public virtual bool LimitUpwardsSpeed { get { return false; } }
		public virtual float UpwardsSpeedLimit { get { return 0.0f; } }

		public abstract GDProjectileLogic CreateProjectileLogic(GDObject owner, GDProjectileGameplayData gameplayData, IGDProjectileEventReceiver eventReceiver);

		[SerializeField]  private float m_radius;
	}
}
