/*
 * Timed state asset whose activations create GDStatePlacementTransporterInstance objects.
 */
using UnityEngine;

using Engine;

namespace GameDesign
{
	public class GDStatePlacementTransporter : GDStateTimed
    {
		// ========= GDState =========
		public override GDStateInstance CreateInstance( GDObject owner )
		{
			return new GDStatePlacementTransporterInstance( this, owner );
		}
	}
}
