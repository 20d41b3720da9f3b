namespace Engine
{
	/// <summary>
	/// Names of the input manager axes of each joystick: JoyAxes[pad][axis] is "Joy{pad + 1}Axis{axis + 1}",
	/// ten axes for each of four pads.
	/// </summary>
	public static class InputAxesNames
	{
		public const int c_padCount = 4;
		public const int c_axesPerPad = 10;

		public static readonly string[][] JoyAxes = CreateJoyAxes();

		private static string[][] CreateJoyAxes()
		{
			string[][] axes = new string[c_padCount][];
			for (int pad = 0; pad < c_padCount; ++pad)
			{
				axes[pad] = new string[c_axesPerPad];
				for (int axis = 0; axis < c_axesPerPad; ++axis)
				{
					axes[pad][axis] = "Joy" + (pad + 1) + "Axis" + (axis + 1);
				}
			}
			return axes;
		}
	}
}
