/*
 * Lets a designer pick one projectile logic type for an asset. A data block for every type is
 * serialized, and m_type chooses which one is used. CreateProjectileLogic delegates to the chosen
 * block's factory, and Get returns the block itself. Both return null for a type value not listed.
 */
namespace GameDesign
{
	using System;
	using UnityEngine;

	/// <summary>
	/// Defines the type of projectile logic, plus the data required to build that logic.
	/// </summary>
	[Serializable]
	public class GDProjectileLogicData
	{
		/// <summary>
		/// Unity stores enum fields by their integer value, so reordering or inserting members
		/// changes what existing assets select.
		/// </summary>
		public enum EType
		{
			Ballistic,
			Bouncing,
			Spline,
			Grounded,
			BouncingBoomerang
		}

		[SerializeField] private EType m_type;
		[SerializeField] private GDProjectileLogicDataBallistic m_ballisticData = new GDProjectileLogicDataBallistic();
		[SerializeField] private GDProjectileLogicDataBouncing m_bouncingData = new GDProjectileLogicDataBouncing();
		[SerializeField] private GDProjectileLogicDataSpline m_splineData = new GDProjectileLogicDataSpline();
		[SerializeField] private GDProjectileLogicDataGrounded m_groundedData = new GDProjectileLogicDataGrounded();
		[SerializeField] private GDProjectileLogicDataBouncingBoomerang m_bouncingBoomerangData = new GDProjectileLogicDataBouncingBoomerang();

		/// <summary>
		/// Each data block builds its own logic class and passes itself in as that logic's data.
		/// </summary>
		public GDProjectileLogic CreateProjectileLogic(GDObject owner, GDProjectileGameplayData gameplayData, IGDProjectileEventReceiver eventReceiver)
		{
			switch(m_type)
			{
			case EType.Ballistic:
				return m_ballisticData.CreateProjectileLogic(owner, gameplayData, eventReceiver);

			case EType.Bouncing:
				return m_bouncingData.CreateProjectileLogic(owner, gameplayData, eventReceiver);

			case EType.Spline:
				return m_splineData.CreateProjectileLogic(owner, gameplayData, eventReceiver);

			case EType.Grounded:
				return m_groundedData.CreateProjectileLogic(owner, gameplayData, eventReceiver);

			case EType.BouncingBoomerang:
				return m_bouncingBoomerangData.CreateProjectileLogic(owner, gameplayData, eventReceiver);

			default:
				return null;
			}
		}

		public GDProjectileLogicDataBase Get()
		{
			switch(m_type)
			{
			case EType.Ballistic:
				return m_ballisticData;

			case EType.Bouncing:
				return m_bouncingData;

			case EType.Spline:
				return m_splineData;

			case EType.Grounded:
				return m_groundedData;

			case EType.BouncingBoomerang:
				return m_bouncingBoomerangData;

			default:
				return null;
			}
		}
	}
}
