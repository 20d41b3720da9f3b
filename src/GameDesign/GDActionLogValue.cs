/*
 * Execute has an empty body, so running this action has no effect.
 */
using UnityEngine;

namespace GameDesign
{
	public class GDActionLogValue : GDAction
	{
		public override void Execute(ref GDContext context)
		{
		}
	}
}
