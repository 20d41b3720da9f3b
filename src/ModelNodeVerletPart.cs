/*
 * A ModelNodeVehicle subtype that adds an IgnoreVerlet flag and a PositionStrength that defaults
 * to 1.
 */
using UnityEngine;

public class ModelNodeVerletPart : ModelNodeVehicle
{
	public bool IgnoreVerlet;

	public float PositionStrength = 1f;

	public ModelNodeVerletPart()
	{
	}
}
