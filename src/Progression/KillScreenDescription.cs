/*
 * An unlock description for a kill screen graphic: it stores a GDKillScreenGraphic, exposes it
 * through a property and reports the KillScreenGraphic reward type. Its validity hook runs last in
 * the base ComputeValidity and clears ErrorFree when no graphic is assigned.
 */
using UnityEngine;
using Engine;
using GameDesign;

namespace Progression
{
	[GameAsset( Category = "Customisation", PrefixWithType = true, RemovePrefix = "UnlockDescription", LoadAtStartup = true )]
	[DebugLogOptions(11370110, typeof(KillScreenDescription), 
	                 ShowLog = DebugEntryManager.ShowLogMode.On, 
	                 ShowTimeStamp = false, 
	                 ShowHierarchyIndicator = false, 
	                 ShowPropertyLayout = true)]
	public class KillScreenDescription : UnlockDescription
	{
		[SerializeField]
		private GDKillScreenGraphic m_killScreenGraphic;

		public override Shared.ERewardType GetUnlockType()
		{
			return Shared.ERewardType.KillScreenGraphic;
		}

		protected override void ComputeValidityInternal()
		{
			if ( m_killScreenGraphic == null )
			{
				m_validityFlags &= ~ValidityFlags.ErrorFree;
			}
		}

		public GDKillScreenGraphic KillScreenGraphic { get { return m_killScreenGraphic; } }
	}
}
