// Stand-in for Android's Android.Graphics (no Android workload here; nothing is drawn).
using System;
using System.IO;
using Android.Content.Res;

namespace Android.Graphics
{
    public struct Color
    {
        readonly int argb;

        public Color(int argb)
        {
            this.argb = argb;
        }

        public static Color White => new Color(unchecked((int)0xFFFFFFFF));
        public static Color Transparent => new Color(0);

        public static Color Argb(int alpha, int red, int green, int blue) => new Color((alpha & 255) << 24 | (red & 255) << 16 | (green & 255) << 8 | (blue & 255));
        public static Color Rgb(int red, int green, int blue) => Argb(255, red, green, blue);

        public int ToArgb() => argb;

        public override string ToString() => "#" + ((uint)argb).ToString("X8");
    }

    public class Typeface : Java.Lang.Object
    {
        readonly string name;

        Typeface(string name)
        {
            this.name = name;
        }

        /// <summary>Like Android, a missing font asset is an error.</summary>
        public static Typeface CreateFromAsset(AssetManager mgr, string path)
        {
            if (!File.Exists(mgr.PathOf(path))) throw new FileNotFoundException("Font asset not found " + path);
            return new Typeface(System.IO.Path.GetFileNameWithoutExtension(path));
        }

        public override string ToString() => name;
    }

    public class Bitmap : Java.Lang.Object
    {
        readonly int[] pixels;

        Bitmap(int width, int height)
        {
            Width = width;
            Height = height;
            pixels = new int[width * height];
        }

        public int Width { get; }
        public int Height { get; }

        /// <summary>
        /// The config argument is ignored: every bitmap here holds one int per pixel, whereas
        /// Android lays out a bitmap's pixels by its config.
        /// </summary>
        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            if (width <= 0 || height <= 0) throw new ArgumentException("width and height must be > 0");
            return new Bitmap(width, height);
        }

        /// <summary>
        /// No bounds checks are made beyond Array.Copy's own. Android throws when the area leaves
        /// the bitmap or the stride is below width. Here a row wider than the space right of x runs
        /// on into the next row.
        /// </summary>
        public void SetPixels(int[] pixels, int offset, int stride, int x, int y, int width, int height)
        {
            for (var row = 0; row < height; row++)
            {
                Array.Copy(pixels, offset + row * stride, this.pixels, (y + row) * Width + x, width);
            }
        }

        public int GetPixel(int x, int y) => pixels[y * Width + x];

        public sealed class Config
        {
            Config()
            {
            }

            public static Config Argb8888 { get; } = new Config();
        }
    }

    public class PorterDuff
    {
        public enum Mode
        {
            Multiply
        }
    }

    public class ColorFilter : Java.Lang.Object
    {
    }

    public class Canvas : Java.Lang.Object
    {
    }

    public class Paint : Java.Lang.Object
    {
        public float StrokeWidth { get; set; }
        public Join StrokeJoin { get; set; }
        Style style;

        public void SetStyle(Style style) => this.style = style;

        public enum Join
        {
            Round
        }

        public enum Style
        {
            Fill,
            FillAndStroke
        }
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
    }
}

namespace Android.Text
{
    public class TextPaint : Android.Graphics.Paint
    {
    }
}
