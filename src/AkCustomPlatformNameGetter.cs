/*
 * Supplies the sound engine's platform name, always the fixed string Windows.
 */
using UnityEngine;

public class AkCustomPlatformNameGetter {

	public static string GetPlatformName()
	{
        return "Windows";
	}
}
