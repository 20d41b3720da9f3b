/*
 * Abstract base for cooldown assets, registered as a game design asset; a concrete cooldown turns
 * its settings into a runtime GDCooldownInstance bound to one weapon component through
 * CreateInstance.
 */
using Engine;

namespace GameDesign
{
//====================================================================================================
// Abstract Class
//====================================================================================================
[DebugLogOptions(0xF4A460, typeof(GDCooldown), ShowPropertyLayout = true, ShowLog = DebugEntryManager.ShowLogMode.On, ShowTimeStamp = false, ShowHierarchyIndicator = false)]
[GameAsset((int)GameAssetType.GameDesignAsset, Category="GameDesignCooldown", PrefixWithType=true, RemovePrefix="GDCooldown")]
public abstract class GDCooldown : GDElement
{
#region Public Methods

	/// <summary>
	/// GDCooldownHeatMeter returns a new instance on every call.
	/// </summary>
	public abstract GDCooldownInstance CreateInstance(GDWeaponComponent owner);

#endregion // Public Methods
}
}
