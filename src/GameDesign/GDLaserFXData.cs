/*
 * Serializable effect settings for the laser. It holds the names of effect components for the beam
 * start, and for the end when hitting nothing, a target or an allied target. It also holds curves
 * that map the power value to effect scale. GDLaserFX resolves the names once when it is built and
 * evaluates the curves every frame.
 */
using System;
using UnityEngine;
using Engine;

namespace GameDesign
{
	[Serializable]
	public class GDLaserFXData
	{
		[SerializeField]
		private bool m_useDifferentFXForAllies;

		/// <summary>
		/// An empty array means GDLaserFX builds no list for that slot.
		/// </summary>
		[SerializeField]
		private StringArray m_startFX = new StringArray(0);

		/// <summary>
		/// The default curve rises linearly from scale 1 at power 0 to scale 2 at power 1, so a
		/// power value of 0.5 gives scale 1.5.
		/// </summary>
		[SerializeField]
		private AnimationCurve m_startFXScaleOverPower = AnimationCurve.Linear(0.0f, 1.0f, 1.0f, 2.0f);

		[SerializeField]
		private StringArray m_endNonTargetFX = new StringArray(0);

		[SerializeField]
		private StringArray m_endTargetFX = new StringArray(0);

		[SerializeField]
		private StringArray m_endTargetAllyFX = new StringArray(0);

		[SerializeField]
		private AnimationCurve m_endFXScaleOverPower = AnimationCurve.Linear(0.0f, 1.0f, 1.0f, 2.0f);

		public StringArray StartFX
		{
			get
			{
				return m_startFX;
			}
		}

		public AnimationCurve StartFXScaleOverPower
		{
			get
			{
				return m_startFXScaleOverPower;
			}
		}
		public StringArray EndNonTargetFX
		{
			get
			{
				return m_endNonTargetFX;
			}
		}

		public StringArray EndTargetFX
		{
			get
			{
				return m_endTargetFX;
			}
		}

		public bool UseDifferentFXForAllies
		{
			get
			{
				return m_useDifferentFXForAllies;
			}
		}

		public StringArray EndTargetAllyFX
		{
			get
			{
				return m_endTargetAllyFX;
			}
		}

		public AnimationCurve EndFXScaleOverPower
		{
			get
			{
				return m_endFXScaleOverPower;
			}
		}
	}
}
