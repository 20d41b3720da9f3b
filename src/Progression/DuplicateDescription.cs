/*
 * Declares the duplicates reward type as an unlock description with no checks of its own, so its
 * validity rests only on the shared checks in the base ComputeValidity.
 */
using UnityEngine;
using Engine;
using Progression;

namespace Progression
{
	[GameAsset( Category = "Customisation", PrefixWithType = true, RemovePrefix = "UnlockDescription", LoadAtStartup = true )]
	[DebugLogOptions(8301997, typeof(DuplicateDescription), 
	                 ShowLog = DebugEntryManager.ShowLogMode.On, 
	                 ShowTimeStamp = false, 
	                 ShowHierarchyIndicator = false, 
	                 ShowPropertyLayout = true)]
	public class DuplicateDescription : UnlockDescription
	{

		public override Shared.ERewardType GetUnlockType()
		{
			return Shared.ERewardType.Duplicates;
		}
		
		protected override void ComputeValidityInternal()
		{
		}

	}
}
