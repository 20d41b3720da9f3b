using UnityEngine;

using Engine;
using Game.Gameplay;
using Game.Race;

namespace GameDesign
{
	/// <summary>
	/// Timed state that creates its own placement transporter instance.
	/// </summary>
	public class GDStatePlacementTransporter : GDStateTimed
    {
		// ========= GDState =========
		public override GDStateInstance CreateInstance( GDObject owner )
		{
			return new GDStatePlacementTransporterInstance( this, owner );
		}
	}
}
