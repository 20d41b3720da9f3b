/*
 * A startup-loaded asset with separate catch-up parameters for race and elimination. Each set
 * holds the start and maximum distances (default maximum 100), the default and catch-up
 * modification values, and a tween curve that starts linear from 0 to 1.
 */
using System;
using UnityEngine;

namespace GameDesign
{
	[Engine.GameAsset((int)GameAssetType.GameProperty, FriendlyName = "Catch-up", LoadAtStartup = true)]
	public class VehicleCatchupProperties : ScriptableObject
	{
		[Serializable]
		public class Parameters
		{
			public float StartCatchupDistance;
			public GDModificationValueArray DefaultModifications = new GDModificationValueArray();
			public GDModificationValueArray CatchupModificationsValues = new GDModificationValueArray();
			public float MaxCatchupDistance = 100.0f;
			public AnimationCurve CatchupTweenCurve = AnimationCurve.Linear( 0.0f, 0.0f, 1.0f, 1.0f );
		}

		public Parameters RaceParameters = new Parameters();
		public Parameters EliminationParameters = new Parameters();
	}

} // namespace GameDesign
