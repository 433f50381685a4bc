/*
 * Converts System.Drawing colours to Android colours and ignores the source alpha. The alpha
 * variant scales a 0–1 fraction, so 0.9 gives (int)229.5 = 229.
 */
using System.Drawing;

using Color = Android.Graphics.Color;

namespace FreeTheFruit.Droid
{
    public static class Extensions
    {
        public static Color ToColor(this System.Drawing.Color value) => Color.Rgb(value.R, value.G, value.B);
        public static Color ToColorWithAlpha(this System.Drawing.Color value, float alpha) => Color.Argb((int)(alpha * 255), value.R, value.G, value.B);
    }
}
