//! Base class for a component that is placed on a gameobject to identify whether that gameobject should
//! display as a captureable/holdable objective over the top of a gameobject in world space
using UnityEngine;
using Engine;

namespace GameDesign
{
	/// <summary>
	/// Marks an object to show a capturable or holdable objective indicator over it in world space.
	/// </summary>
	public abstract class GDObjectiveIndicatorComponent : GDOsdComponent
	{
	}
}
