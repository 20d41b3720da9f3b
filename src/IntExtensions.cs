/// <summary>
/// Adds miscellaneous extension methods to integers.
/// </summary>
public static class IntExtensions
{
	/// <summary>
	/// Performs correct int modulo arithmetic.
	/// </summary>
	public static int Mod(this int i, int modulus)
	{
		// -7 % 3 is -1 in C#, so the result is 2. A zero modulus throws DivideByZeroException.
		int modulo = i % modulus;
		if (modulo < 0)
		{
			modulo += modulus;
		}
		return modulo;
	}
}
