/*
 * Base type for game-design actions: each subclass implements Execute, reading and updating the
 * shared GDContext it receives by reference.
 */
namespace GameDesign
{
	[Engine.GameAsset(8, Category = "GameDesignAction", PrefixWithType = true, RemovePrefix = "GDAction")]
	[Engine.DebugLogOptions(0x43E0DC, typeof(GDAction), ShowLog = Engine.DebugEntryManager.ShowLogMode.On, ShowTimeStamp = false, ShowHierarchyIndicator = false, ShowPropertyLayout = true)]
	public abstract class GDAction : GDElement
	{
		public abstract void Execute(ref GDContext context);
	}
}
