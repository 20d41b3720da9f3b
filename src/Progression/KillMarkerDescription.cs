/*
 * An unlock description for a kill marker: it stores a GDKillMarker reference, exposes it through
 * KillMarker and reports the KillMarker reward type. During the base ComputeValidity pass it
 * clears ErrorFree when no marker is assigned.
 */
using UnityEngine;
using Engine;
using GameDesign;

namespace Progression
{	
	[GameAsset( Category = "Customisation", PrefixWithType = true, RemovePrefix = "UnlockDescription", LoadAtStartup = true )]
	[DebugLogOptions(11377022, typeof(KillMarkerDescription), 
	                 ShowLog = DebugEntryManager.ShowLogMode.On, 
	                 ShowTimeStamp = false, 
	                 ShowHierarchyIndicator = false, 
	                 ShowPropertyLayout = true)]
	public class KillMarkerDescription : UnlockDescription
	{

		[SerializeField]
		private GDKillMarker m_killMarker;

		public override Shared.ERewardType GetUnlockType()
		{
			return Shared.ERewardType.KillMarker;
		}

		protected override void ComputeValidityInternal()
		{
			if ( m_killMarker == null )
			{
				m_validityFlags &= ~ValidityFlags.ErrorFree;
			}
		}

		public GDKillMarker KillMarker { get { return m_killMarker; } }
	}
}
