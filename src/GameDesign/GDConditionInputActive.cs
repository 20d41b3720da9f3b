/*
 * Abstract base shared by the pad input conditions; it adds no members.
 */
using Engine;
namespace GameDesign
{
	public abstract class GDConditionInputActive : GDCondition
	{
	}
}
