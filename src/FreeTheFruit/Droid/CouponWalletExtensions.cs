/*
 * Adds Prize helpers for the coupon wallet: one maps a prize's icon name to a drawable resource
 * id, the other renders its barcode string as a Code 128 bitmap with ZXing.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using FreeTheFruit.Core;

using ZXing;
using ZXing.Common;
using ZXing.Mobile;

namespace FreeTheFruit.Droid
{
    public static class CouponWalletExtensions
    {
        private static System.Collections.Generic.Dictionary<string, int> lookup;

        /// <summary>
        /// Returns 0 for a null prize or any icon name not listed; 0 is never a valid Android
        /// resource id, so callers can test for it as no icon.
        /// </summary>
        public static int IconImageResourceId(this Prize value)
        {
            if (value == null)
            {
                return 0;
            }

            string imageName = value.IconImageName();

            // Each case string matches a drawable of the same name; a new coupon icon needs both
            // the drawable and a case here, or it falls through to 0.
            switch (imageName)
            {
                case "coupon_boostcup":
                    return Resource.Drawable.coupon_boostcup;
                case "coupon_coins":
                    return Resource.Drawable.coupon_coins;
                case "coupon_proteinball":
                    return Resource.Drawable.coupon_proteinball;
                case "coupon_5dollar":
                    return Resource.Drawable.coupon_5dollar;
                case "coupon_5dollar_straw":
                    return Resource.Drawable.coupon_5dollar_straw;
                case "coupon_two_cups":
                    return Resource.Drawable.coupon_two_cups;
                case "coupon_cups_coins":
                    return Resource.Drawable.coupon_cups_coins;
                case "coupon_water_bottle":
                    return Resource.Drawable.coupon_water_bottle;
                case "coupon_free_b2go":
                    return Resource.Drawable.coupon_free_b2go;
                case "coupon_discount_b2go":
                    return Resource.Drawable.coupon_discount_b2go;
                case "coupon_free_bananab":
                    return Resource.Drawable.coupon_free_bananab;
                case "coupon_discount_bananab":
                    return Resource.Drawable.coupon_discount_bananab;
                default:
                    return 0;
            }
        }

        public static Bitmap GenerateBarcode(this Prize value)
        {
            // A null prize or an empty barcode gives null instead of a bitmap, so callers must
            // handle a missing image.
            if (value == null || string.IsNullOrEmpty(value.barcode))
            {
                return null;
            }

            // Code 128 encodes the barcode string as-is at 300 by 100 pixels with a margin of 10.
            var writer = new BarcodeWriter
            {
                Format = BarcodeFormat.CODE_128,
                Options = new ZXing.Common.EncodingOptions
                {
                    Width = 300,
                    Height = 100,
                    Margin = 10
                }
            };

            return writer.Write(value.barcode);
        }
    }
}
