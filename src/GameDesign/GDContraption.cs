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
	[DebugLogOptions(DebugLogTags.GameDesignContraption, typeof(GDContraption), ShowLog = DebugEntryManager.ShowLogMode.On, ShowTimeStamp = false, ShowHierarchyIndicator = false, ShowPropertyLayout = true)]
	public abstract class GDContraption : GDElement
	{
	}
}
