/*
 * Serialized tuning asset whose two read-only grace-period durations, in seconds, are copied by
 * the deserter tracking subsystem when it initialises; without the asset, that subsystem keeps its
 * own 30 and 10 second defaults.
 */
using UnityEngine;
using Engine;
using UI;

namespace Gameplay
{
	[GameAsset( 0, FriendlyName = "Deserter Properties", LoadAtStartup = true)]
	public class DeserterSystemProperties : ScriptableObject
	{
		[SerializeField, Tooltip( "This is how long users get to quit after another player deserts without incurring a penalty" )]
		private float m_gracePeriodDuration = 30f;

		/// <summary>
		/// With the defaults, a penalty-free quit with 4 seconds of grace left moves the end to now
		/// plus 10, while one with 15 seconds left leaves the end unchanged.
		/// </summary>
		[SerializeField, Tooltip( "If there is less than this much time remaining when a player quits penalty free the timer is reset to this value" )]
		private float m_gracePeriodRefreshDuration = 10f;

		public float GracePeriodDuration
		{
			get
			{
				return m_gracePeriodDuration;
			}
		}

		public float GracePeriodRefreshDuration
		{
			get
			{
				return m_gracePeriodRefreshDuration;
			}
		}
	}
}
