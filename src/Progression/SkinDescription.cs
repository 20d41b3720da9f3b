/*
 * An unlock description for a vehicle skin: it holds a reference to the skin's model and reports
 * the VehicleSkin reward type. It stays error free only when the base m_vehicleReference is set
 * and the model reference has a name, and ModelName returns that name.
 */
using UnityEngine;
using Engine;

namespace Progression
{
	[GameAsset( Category = "Customisation", PrefixWithType = true, RemovePrefix = "UnlockDescription", LoadAtStartup = true )]
	[DebugLogOptions(10124973, typeof(SkinDescription), 
	                 ShowLog = DebugEntryManager.ShowLogMode.On, 
	                 ShowTimeStamp = false, 
	                 ShowHierarchyIndicator = false, 
	                 ShowPropertyLayout = true)]
	public class SkinDescription : UnlockDescription
	{

		[SerializeField]
		AssetReference m_model = new AssetReference();

		public override Shared.ERewardType GetUnlockType()
		{
			return Shared.ERewardType.VehicleSkin;
		}

		protected override void ComputeValidityInternal()
		{
			// A skin must belong to a vehicle, so the vehicle field that is optional in the base
			// class is required here.
			if ( m_vehicleReference == null )
			{
				m_validityFlags &= ~ValidityFlags.ErrorFree;
			}
			if ( m_model == null || string.IsNullOrEmpty( m_model.ReferenceName ) )
			{
				m_validityFlags &= ~ValidityFlags.ErrorFree;
			}
		}

		public string ModelName { get { return m_model.ReferenceName; } }
	}
}
