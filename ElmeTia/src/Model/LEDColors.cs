/*
 * Fixed RGB colours for status LEDs, with every channel at most 100, built with full alpha by
 * Color.FromArgb.
 */
using System.Drawing;

namespace ElmeTia.Model
{
	public static class LEDColors
	{
		public static Color Green { get; } = Color.FromArgb(0, 100, 0);


		public static Color Yellow { get; } = Color.FromArgb(100, 100, 0);


		public static Color Red { get; } = Color.FromArgb(100, 0, 0);


		public static Color Orange { get; } = Color.FromArgb(100, 40, 0);


		public static Color Cyan { get; } = Color.FromArgb(0, 50, 50);


		public static Color White { get; } = Color.FromArgb(100, 100, 100);

	}
}
