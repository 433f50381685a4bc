/*
 * Screen extension that aligns a display item's bounds to an edge or the centre of the given
 * ScreenFit, working like FreeTheFruitAppNode.AlignToScreen.
 */
using Millipede.Core;
using TK421;

namespace FreeTheFruit.Core {
	public static class Extensions {

		/// <summary>
		/// For the right or bottom edge, the item's far bound stops padding short of the screen
		/// size; Centre ignores padding.
		/// </summary>
		public static void Align (this ScreenFit screen, DisplayObject item, Alignment h, Alignment v, float padding = 0)
		{
			var rect = item.GetBounds (null);
			var center = MilliMath.Center (rect);
			
			float delta;
			
			switch (h) {
			case Alignment.Left:
				delta = item.X - rect.Left;
				item.X = padding + delta;
				break;
			case Alignment.Centre:
				delta = item.X - center.X;
				item.X = screen.Width / 2 + delta;
				break;
			case Alignment.Right:
				delta = item.X - rect.Right;
				item.X = screen.Width - padding + delta;
				break;
			}
			
			switch (v) {
			case Alignment.Top:
				delta = item.Y - rect.Top;
				item.Y = padding + delta;
				break;
			case Alignment.Centre:
				delta = item.Y - center.Y;
				item.Y = screen.Height / 2 + delta;
				break;
			case Alignment.Bottom:
				delta = item.Y - rect.Bottom;
				item.Y = screen.Height - padding + delta;
				break;
			}
		}
	}
}
