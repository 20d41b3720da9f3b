/*
 * Serialized settings for a projectile that first follows a Bezier curve and then flies straight,
 * consumed by GDProjectileLogicSpline, which this class creates.
 */
using UnityEngine;

namespace GameDesign
{
	[System.Serializable]
	public class GDProjectileLogicDataSpline : GDProjectileLogicDataBase
	{
		/// <summary>
		/// Yaw bounds in degrees for Random.Range when the logic picks the curve's end offset; the
		/// defaults of 0 to 360 allow any direction.
		/// </summary>
		[SerializeField] private float m_minAngle = 0.0f;
		/// <summary>
		/// The properties call GetValue on every access, so the spline logic reads each one only
		/// once per launch.
		/// </summary>
		[SerializeField] private GDRandomFloat m_targetDistanceToCentre = new GDRandomFloat(10.0f, 20.0f);
		[SerializeField] private GDRandomFloat m_followSplineDuration = new GDRandomFloat(1.0f, 1.0f);
		/// <summary>
		/// Straight-line flight time after the curve ends; it is added to the curve duration to
		/// form the lifetime.
		/// </summary>
		[SerializeField] private float m_additionalLifetime = 1.0f;
		[SerializeField] private float m_maxAngle = 360.0f;

		//================================================
		
		public float TargetDistanceToCentre { get { return m_targetDistanceToCentre.GetValue(); } }
		public float FollowSplineDuration { get { return m_followSplineDuration.GetValue(); } }
		public float AdditionalLifetime { get { return m_additionalLifetime; } }
		public float MinAngle { get { return m_minAngle; } }
		public float MaxAngle { get { return m_maxAngle; } }

		//================================================

		public override GDProjectileLogic CreateProjectileLogic(GDObject owner, GDProjectileGameplayData gameplayData, IGDProjectileEventReceiver eventReceiver)
		{
			return new GDProjectileLogicSpline(owner, gameplayData, this, eventReceiver);
		}
	}
}
