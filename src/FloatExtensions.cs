/// <summary>
/// Adds miscellaneous extension methods to floats.
/// </summary>
public static class FloatExtensions
{
	/// <summary>
	/// Performs correct float modulo arithmetic.
	/// </summary>
	public static float Mod(this float i, float modulus)
	{
		// C# % keeps the dividend's sign: -1 % 360 = -1, shifted to 359. Assumes a positive
		// modulus.
		float modulo = i % modulus;
		if (modulo < 0)
			modulo += modulus;
		return modulo;
	}

	/// <summary>
	/// Centers this float around a number based on the provided modulus.
	/// </summary>
	/// <param name="i">The target to adjust.</param>
	/// <param name="center">The number to center the target around.</param>
	/// <param name="modulus">The perimeter of the center number plus/minus modulus.</param>
	/// <returns>The closest number to <paramref name="center"/> that's equal to <paramref name="i"/> modulo <paramref name="modulus"/>.</returns>
	public static float CenterAround(this float i, float center, float modulus)
	{
		// The result lies in [center − m/2, center + m/2). For example, 350 around 0 with modulus
		// 360 gives -180 + 170 = -10.
		return center - modulus / 2 + Mod(i - center + modulus / 2, modulus);
	}
}
