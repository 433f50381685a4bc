// Stand-in for ZXing.Net.Mobile's Android BarcodeWriter: ZXing.Net encodes the matrix, drawn here into an Android.Graphics.Bitmap.
using Android.Graphics;
using ZXing;

namespace ZXing.Mobile
{
    public class BarcodeWriter : BarcodeWriterGeneric
    {
        /// <summary>Set modules are black, the rest white.</summary>
        public Bitmap Write(string contents)
        {
            var matrix = Encode(contents);
            int width = matrix.Width, height = matrix.Height;
            var pixels = new int[width * height];
            for (var y = 0; y < height; y++)
            {
                for (var x = 0; x < width; x++)
                {
                    pixels[y * width + x] = matrix[x, y] ? unchecked((int)0xFF000000) : -1;
                }
            }
            var bitmap = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);
            bitmap.SetPixels(pixels, 0, width, 0, 0, width, height);
            return bitmap;
        }
    }
}
