/*
 * Holds the app's shared colour palette as static Color values, including the coupon tints chosen
 * in ModelExtensions.
 */
using System.Drawing;

namespace FreeTheFruit.Core
{
	public static class Colours
	{
		/// <summary>
		/// These are public static fields, not readonly, so assigning one changes the colour for
		/// every later reader.
		/// </summary>
		public static Color White = Color.White;
		public static Color GrayText = Color.FromArgb(152, 152, 152);
		public static Color Purple = Color.FromArgb(114, 43, 144);
		public static Color Blue = Color.FromArgb(87, 193, 232);
		public static Color Orange = Color.FromArgb(252, 177, 49);
		public static Color BreakfastColour = Color.FromArgb(244, 127, 81);
		public static Color OverlayColour = Color.FromArgb(22, 82, 119);
		public static Color DarkPanel = Color.FromArgb(11, 63, 89);
		public static Color LightPurple = Color.FromArgb(127, 64, 161);
		public static Color SelectedBlue = Color.FromArgb(85, 190, 228);
		public static Color Green = Color.FromArgb(33, 125, 40);
		public static Color WinterBackground = Color.FromArgb(2, 81, 129);
		public static Color GreenPlayerRanking = Color.FromArgb(107, 190, 161);
		public static Color PurpleDivider = Color.FromArgb(166, 122, 190);
		/// <summary>
		/// The four-argument FromArgb takes alpha first; 255 makes these opaque, the same as the
		/// three-argument form above.
		/// </summary>
		public static Color GameBGFruitMoundRear = Color.FromArgb(255, 41, 165, 231);
		public static Color GameBGFruitMoundFront = Color.FromArgb(255, 21, 120, 176);
		public static Color GameBGSolid = Color.FromArgb(255, 50, 179, 245);
	}
}
