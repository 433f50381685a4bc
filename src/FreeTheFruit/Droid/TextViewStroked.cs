/*
 * TextView that draws its text twice to give it an outline: first in orange with a 15-pixel,
 * round-joined fill-and-stroke, then in plain white fill on top. The order matters, because the
 * wide orange pass drawn last would cover the white text.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Widget;

using FreeTheFruit.Core;

namespace FreeTheFruit.Droid
{
    public class TextViewStroked : TextView
    {
        public TextViewStroked(Context context) : base(context)
        {
        }

        public TextViewStroked(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public override void Draw(Canvas canvas)
        {
            SetTextColor(Colours.Orange.ToColor());
            Paint.StrokeWidth = 15;
            Paint.StrokeJoin = Android.Graphics.Paint.Join.Round;
            Paint.SetStyle(Android.Graphics.Paint.Style.FillAndStroke);
            base.Draw(canvas);

            SetTextColor(Color.White);
            Paint.StrokeWidth = 0;
            Paint.SetStyle(Android.Graphics.Paint.Style.Fill);
            base.Draw(canvas);
        }
    }
}
