/*
 * An unlock description for a player title named by a localisation tag; it reports the PlayerTitle
 * reward type.
 */
using UnityEngine;
using Engine;

namespace Progression
{
	[GameAsset( Category = "Customisation", PrefixWithType = true, RemovePrefix = "UnlockDescription", LoadAtStartup = true )]
	[DebugLogOptions(8294317, typeof(PlayerTitleDescription), 
	                 ShowLog = DebugEntryManager.ShowLogMode.On, 
	                 ShowTimeStamp = false, 
	                 ShowHierarchyIndicator = false, 
	                 ShowPropertyLayout = true)]
	public class PlayerTitleDescription : UnlockDescription
	{

		[SerializeField]
		public string m_titleLocTag;

		public override Shared.ERewardType GetUnlockType()
		{
			return Shared.ERewardType.PlayerTitle;
		}

		protected override void ComputeValidityInternal()
		{
			// Both a null and an empty tag clear ErrorFree, on top of the base class's own check
			// on m_nameLocTag.
			if ( string.IsNullOrEmpty( m_titleLocTag ) )
			{
				m_validityFlags &= ~ValidityFlags.ErrorFree;
			}
		}

	}

}
