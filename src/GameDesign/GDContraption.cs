using Engine;
using UnityEngine;
using GameDesign;
namespace GameDesign
{
	/// <summary>
	/// Abstract base for contraption assets; the attributes register it as a game asset and set its
	/// debug log layout.
	/// </summary>
	[GameAsset(8, Category = "GameDesignContraption", PrefixWithType = true, RemovePrefix = "GDContraption")]
	[DebugLogOptions(0x8FBC8F, typeof(GDContraption), ShowLog = DebugEntryManager.ShowLogMode.On, ShowTimeStamp = false, ShowHierarchyIndicator = false, ShowPropertyLayout = true)]
	public abstract class GDContraption : GDElement
	{
		/// <summary>
		/// GDObject takes the network message ids below TypesCount for its own messages (status
		/// and trigger requests and notifications), so the messages a contraption object adds
		/// start at TypesCount.
		/// </summary>
		public enum ETrackNetMessageType
		{
			TypesCount = 6
		}
	}
}
