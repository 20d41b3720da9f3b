/*
 * An unlock description for an emote: it holds a serialized emote reference string, reports the
 * Emote reward type, and adds one validity check of its own.
 */
using UnityEngine;
using Engine;
using Gameplay;

namespace Progression
{	
	[GameAsset( Category = "Customisation", PrefixWithType = true, RemovePrefix = "UnlockDescription", LoadAtStartup = true )]
	[DebugLogOptions(16007790, typeof(EmoteDescription), 
	                 ShowLog = DebugEntryManager.ShowLogMode.On, 
	                 ShowTimeStamp = false, 
	                 ShowHierarchyIndicator = false, 
	                 ShowPropertyLayout = true)]
	public class EmoteDescription : UnlockDescription
	{

		[SerializeField]
		private string m_emoteReference;
		public string EmoteReference { get { return m_emoteReference; } }

		public override Shared.ERewardType GetUnlockType()
		{
			return Shared.ERewardType.Emote;
		}

		protected override void ComputeValidityInternal()
		{
			// Only a null reference clears ErrorFree here; an empty string still passes, unlike
			// the title check in PlayerTitleDescription.
			if ( m_emoteReference == null )
			{
				m_validityFlags &= ~ValidityFlags.ErrorFree;
			}
		}
	}
}
