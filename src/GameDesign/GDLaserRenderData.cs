/*
 * Serializable laser render settings: power values, a power transition duration defaulting to
 * 0.25, and FX data, each read through a getter.
 */
using UnityEngine;

namespace GameDesign
{
	[System.Serializable]
	public class GDLaserRenderData
	{
		[SerializeField]
		private GDLaserPowerValues m_powerValues = new GDLaserPowerValues();
		[SerializeField]
		private float m_powerTransitionDuration = 0.25f;
		[SerializeField]
		private GDLaserFXData m_FXData = new GDLaserFXData();

		public GDLaserPowerValues PowerValues
		{
			get { return m_powerValues; }
		}

		public GDLaserFXData FXData
		{
			get { return m_FXData; }
		}

		public float PowerTransitionDuration
		{
			get { return m_powerTransitionDuration; }
		}
	}
}
