/*
 * An empty on-screen display component that adds nothing to its base class.
 */
namespace GameDesign
{
	using Engine.UI;
	using UI;

	public class GDGameModeIndicatorComponent : GDOsdComponent
	{

	};
}
