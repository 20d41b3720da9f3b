/*
 * Ballistic logic data adds a serialized gravity that the ballistic logic subtracts from vertical
 * velocity, scaled by deltaTime, each step.
 */
namespace GameDesign
{
	using System;
	using UnityEngine;

	#region Ballistic
	[Serializable]
	public class GDProjectileLogicDataBallistic : GDProjectileLogicDataBase
	{
		public override float Gravity { get { return m_gravity; } }

		[SerializeField]  private float m_gravity;

		public override GDProjectileLogic CreateProjectileLogic(GDObject owner, GDProjectileGameplayData gameplayData, IGDProjectileEventReceiver eventReceiver)
		{
			return new GDProjectileLogicBallistic(owner, gameplayData, this, eventReceiver);
		}
	}
	#endregion
}
