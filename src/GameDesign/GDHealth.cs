/*
 * Design asset holding starting health for two modes, low and very-low thresholds given in
 * percent, and action arrays run on entering and leaving each threshold band. The percent fields
 * are exposed as ratios, and only the two health values feed the checksum.
 */
using Engine;
using UnityEngine;
using UnityEngine.Serialization;

namespace GameDesign
{
	[GameAsset(8, Category = GDHealth.ASSET_CATEGORY, PrefixWithType = true, RemovePrefix = GDHealth.ASSET_PREFIX)]
	public class GDHealth : GDElement, IChecksumable
	{
		#region Constants
		public new const string ASSET_CATEGORY = "GameDesignHealth";
		public const string ASSET_PREFIX = "GDHealth";
		#endregion

		#region Variables
		[SerializeField]
		private float m_health = 100.0f;
		/// <summary>
		/// Data saved under m_health with no m_healthInRace entry is loaded into both this field
		/// and m_health, so such assets start with equal values.
		/// </summary>
		[SerializeField, FormerlySerializedAs("m_health")]
		private float m_healthInRace = 100.0f;
		[SerializeField]
		private float m_lowHealthThresholdPercent = 25.0f;
		[SerializeField]
		private float m_veryLowHealthThresholdPercent = 10.0f;
		[SerializeField, FormerlySerializedAs("m_onLowHealth")]
		private GDActionArray m_onLowHealthStart = new GDActionArray(0);
		[SerializeField]
		private GDActionArray m_onLowHealthStop = new GDActionArray(0);
		[SerializeField]
		private GDActionArray m_onVeryLowHealthStart = new GDActionArray(0);
		[SerializeField]
		private GDActionArray m_onVeryLowHealthStop = new GDActionArray(0);
		#endregion Variables

		#region Properties
		public float Health { get { return m_health; } }
		public float HealthInRace { get { return m_healthInRace; } }
		/// <summary>
		/// Percent to ratio: 25 becomes 0.25 and 10 becomes 0.1.
		/// </summary>
		public float LowHealthThresholdRatio { get { return m_lowHealthThresholdPercent * 0.01f; } }
		public float VeryLowHealthThresholdRatio { get { return m_veryLowHealthThresholdPercent * 0.01f; } }
		public GDActionArray OnLowHealthStart { get { return m_onLowHealthStart; } }
		public GDActionArray OnLowHealthStop { get { return m_onLowHealthStop; } }
		public GDActionArray OnVeryLowHealthStart { get { return m_onVeryLowHealthStart; } }
		public GDActionArray OnVeryLowHealthStop { get { return m_onVeryLowHealthStop; } }
		#endregion Properties

		#region IChecksumable Implementation
		/// <summary>
		/// Appends m_health, then m_healthInRace. SDBM is order sensitive, so swapping the calls
		/// changes the checksum; thresholds and actions are not covered.
		/// </summary>
		public void AppendToChecksum(OnlineServices.Utility.SDBMHash hash)
		{
			hash.Append(m_health);
			hash.Append(m_healthInRace);
		}
		#endregion
	}
}
