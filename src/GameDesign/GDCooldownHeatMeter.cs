/*
 * Cooldown asset describing a heat meter by how long it takes to heat up and to cool down, both
 * defaulting to 2.0. CreateInstance hands the owning weapon component and this asset to a new
 * GDCooldownHeatMeterInstance, so the instance can reach the durations through the asset.
 */
using UnityEngine;

namespace GameDesign
{
//====================================================================================================
// Class
//====================================================================================================
public class GDCooldownHeatMeter : GDCooldown
{
#region Serialized Fields

	[Tooltip("The time it takes to heat up")]
	[SerializeField] private float m_heatUpDuration = 2.0f;
	[Tooltip("The time it takes to coold down")]
	[SerializeField] private float m_coolDownDuration = 2.0f;

#endregion // Serialized Fields

#region Properties

	public float HeatUpDuration
	{
		get
		{
			return m_heatUpDuration;
		}
	}

	public float CoolDownDuration
	{
		get
		{
			return m_coolDownDuration;
		}
	}

#endregion // Properties

#region Public Methods

	public override GDCooldownInstance CreateInstance(GDWeaponComponent owner)
	{
		return new GDCooldownHeatMeterInstance(owner, this);
	}

#endregion // Public Methods
}
}
