/*
 * Holds the app's four shared typefaces, loaded from asset font files by Configure, and an
 * extension method that applies a typeface and size to a text view. Configure must run before any
 * of the properties is read, or they stay null.
 */
using System;

using Android.Graphics;
using Android.Content.Res;
using Android.Widget;

namespace FreeTheFruit.Droid
{
    public static class Fonts
    {
        public static Typeface Plump { get; set; }
        public static Typeface RouterBook { get; set; }
        public static Typeface RouterMedium { get; set; }
        public static Typeface RouterBold { get; set; }

        public static void Configure(AssetManager assets)
        {
            Plump = Typeface.CreateFromAsset(assets, "assets/fonts/Plump.ttf");
            RouterBook = Typeface.CreateFromAsset(assets, "assets/fonts/Router-Book.otf");
            RouterMedium = Typeface.CreateFromAsset(assets, "assets/fonts/Router-Medium.otf");
            RouterBold = Typeface.CreateFromAsset(assets, "assets/fonts/Router-Bold.otf");
        }

        /// <summary>
        /// A null view is ignored. The size goes into TextSize, which Android reads as scaled
        /// pixels, so 15 means 15sp.
        /// </summary>
        public static void Font(this TextView textview, Typeface typeface, Int32 size)
        {
            if (textview == null) return;

            textview.Typeface = typeface;
            textview.TextSize = size;
        }
    }
}
