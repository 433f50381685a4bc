/*
 * Derives display data for prize coupons and unlock codes from their raw string fields. ToDate
 * turns date strings into DateTime, with DateTime.MinValue standing for a missing date, and the
 * expiry, redemption and status helpers all build on that value. Coupon type strings, refined by
 * programid in some cases, choose the tint, icon name and name font size. Unlock codes map to
 * display names, tiers and captions, and bytes convert to and from a Base64 form usable in file
 * names.
 */
using System;
using System.Drawing;
using FreeTheFruit.Core;

namespace FreeTheFruit.Core
{
	public static class ModelExtensions
	{
		public static DateTime ToDate(this string value)
		{
			// Null, empty and the literal text "(null)" map to DateTime.MinValue, which the
			// callers below treat as no date. Any other text that DateTime.Parse cannot read
			// throws FormatException.
			return (string.IsNullOrEmpty(value) || value == "(null)") ? DateTime.MinValue : DateTime.Parse(value);
		}

		public static string FriendlyExpiry(this DateTime value)
		{
			if (DateTime.Now > value)
			{
				return "Expired";
			}

			// Days counts whole days; below two days the totals in hours, minutes or seconds are
			// shown. For example, 3 days 5 hours gives "Expires in 3 days" and 1 day 5 hours
			// gives "Expires in 29 hours".
			var timespan = value.Subtract(DateTime.Now);

			// anything above 7 days just show the date.
			if (timespan.Days > 7)
			{
				return string.Format("Expires {0}", value.ToString("dd/MM/yy"));
			}

			if (timespan.Days > 1)
			{
				return string.Format("Expires in {0} days", timespan.Days);
			}

			if ((int)timespan.TotalHours > 1)
			{
				return string.Format("Expires in {0} hours", (int)timespan.TotalHours);
			}

			if ((int)timespan.TotalMinutes > 1)
			{
				return string.Format("Expires in {0} minutes", (int)timespan.TotalMinutes);
			}

			if ((int)timespan.TotalSeconds > 1)
			{
				return string.Format("Expires in {0} seconds", (int)timespan.TotalSeconds);
			}

			return "Expired";
		}

		public static bool IsExpired(this Prize value)
		{
			var expiry = value.expires.ToDate();

			// A missing expiry (MinValue) counts as never expiring.
			return (expiry != DateTime.MinValue && DateTime.Now > expiry);
		}

		public static string FriendlyExpiry(this Prize value)
		{
			var expiry = value.expires.ToDate();

			// A missing expiry (MinValue) never expires, so there is nothing to show.
			return expiry == DateTime.MinValue ? string.Empty : expiry.FriendlyExpiry();
		}

		public static bool IsRedeemed(this Prize value)
		{
			var redeemed = value.redeemed.ToDate();

			// A redemption date counts only once it is in the past; a missing date means not
			// redeemed.
			return (redeemed != DateTime.MinValue && DateTime.Now > redeemed);
		}

		public static string FriendlyRedeemedOn(this Prize value)
		{
			// With no redeemed date, MinValue is formatted, which gives "Redeemed on 01/01/01".
			var redeemed = value.redeemed.ToDate();

			return string.Format("Redeemed on {0}", redeemed.ToString("dd/MM/yy"));
		}

		public static CouponStatus Status(this Prize value)
		{
			var status = CouponStatus.None;

			if (value == null || string.IsNullOrEmpty(value.status))
			{
				return status;
			}

			// Status strings are matched exactly and case-sensitively; any other value leaves
			// None.
			switch (value.status)
			{
				case "claimed":
					// Only "claimed" coupons are refined by their dates, while "redeemed" and
					// "expired" are taken as given. Expiry is checked before redemption, so a
					// claimed coupon whose expiry and redemption dates have both passed reports
					// Expired.
					if (value.IsExpired())
					{
						status = CouponStatus.Expired;
					}
					else if (value.IsRedeemed())
					{
						status = CouponStatus.Redeemed;
					}
					else
					{
						status = CouponStatus.Claimed;
					}

					break;
				case "redeemed":
					status = CouponStatus.Redeemed;
					break;
				case "expired":
					status = CouponStatus.Expired;
					break;
			}

			return status;
		}

		public static bool ShowShine(this Prize value)
		{
			if (value == null || string.IsNullOrEmpty(value.type))
			{
				return false;
			}

			return (value.type == "free-boost");
		}

		public static Color TintColour(this Prize value)
		{
			if (value == null || string.IsNullOrEmpty(value.type))
			{
				return Colours.GrayText;
			}

			// Unknown types fall through to GrayText, the same colour returned for a null prize or
			// an empty type.
			switch (value.type)
			{
				case "free-boost":
				case "free-original":
				case "free-medium":
				case "free-water":
					return Colours.Purple;
				case "discount":
					// Only "discount" looks at programid; a discount with any other programid is
					// Blue.
					if (value.programid == "990076" || value.programid == "990077" || value.programid == "990078") {
						return Colours.Purple;

					}

					if (value.programid == "990140") {
						return Colours.BreakfastColour;
					}

					return Colours.Blue;
				case "free-power":
					return Colours.Blue;
				case "free-protein":
					return Colours.Orange;
				case "free-b2go":
				case "discount-b2go":
				case "free-bananab":
				case "discount-bananab":
					return Colours.BreakfastColour;
			}

			return Colours.GrayText;
		}

		public static string IconImageName(this Prize value)
		{
			if (value == null || string.IsNullOrEmpty(value.type))
			{
				return null;
			}

			// Null is returned for unknown types as well as for a null prize, so callers must
			// handle a missing icon name.
			switch (value.type)
			{
				case "free-boost":
				case "free-original":
				case "free-medium":
				case "free-power":
					return "coupon_boostcup";
				case "discount":
						if (value.programid == "990076") {
							return "coupon_5dollar";
						}

						if (value.programid == "990140") {
							return "coupon_5dollar_straw";
						}

						if (value.programid == "990077") {
							return "coupon_two_cups";
						}

						if (value.programid == "990078") {
							return "coupon_cups_coins";
						}

						return "coupon_coins";
				case "free-protein":
					return "coupon_proteinball";
				case "free-water":
					return "coupon_water_bottle";
				case "free-b2go":
					return "coupon_free_b2go";
				case "discount-b2go":
					return "coupon_discount_b2go";
				case "free-bananab":
					return "coupon_free_bananab";
				case "discount-bananab":
					return "coupon_discount_bananab";
			}

			return null;
		}

		public static int FontSizeForName(this Prize value)
		{
			if (value == null || string.IsNullOrEmpty(value.type))
			{
				return 14;
			}

			// "free-boost" and "discount" share this case, so the programid 990140 check applies
			// to both types and gives 18 instead of 28.
			switch (value.type)
			{
				case "free-boost":
				case "discount":
					if (value.programid == "990140") {
						return 18;
					}

					return 28;
				case "free-original":
				case "free-medium":
				case "free-power":
				case "free-b2go":
				case "discount-b2go":
					return 22;
				case "free-protein":
				case "free-water":
				case "free-bananab":
				case "discount-bananab":
					return 18;
			}

			return 14;
		}

		public static string ToBase64StringSafeFilename(this byte[] value)
		{
			// Base64 output can contain '+' and '/'; these become '-' and '_' so the text can
			// serve as a file name, while any '=' padding is kept. A 20-byte SHA-1 hash, for
			// example, gives 28 characters ending in one '='.
			var key = Convert.ToBase64String(value);

			return key.Replace("+", "-").Replace("/", "_");
		}

		public static byte[] FromBase64StringSafeFilename(this string filename)
		{
			// convert back to base64
			var key = filename.Replace("-", "+").Replace("_", "/");
			return Convert.FromBase64String(key);
		}

		public static string CodeName(this UnlockCodes code)
		{
			switch (code)
			{
				case UnlockCodes.Supernovas:
					return "Superfruits";
				case UnlockCodes.DoubleFruit:
					return "2x Fruit";
				case UnlockCodes.ExtraMoves:
					return "Extra Moves";
				case UnlockCodes.ExtraLife:
					return "Extra Life";
				case UnlockCodes.FruitShower:
					return "Bonus Fruit Shower";
				default:
					return string.Empty;
			}
		}

		public static UnlockCodeTypes CodeType(this UnlockCodes code)
		{
			switch (code)
			{
				case UnlockCodes.Supernovas:
				case UnlockCodes.DoubleFruit:
				case UnlockCodes.ExtraMoves:
					return UnlockCodeTypes.Normal;
				case UnlockCodes.ExtraLife:
				case UnlockCodes.FruitShower:
					return UnlockCodeTypes.Gold;
				default:
					return UnlockCodeTypes.None;
			}
		}

		public static string CaptionText(this UnlockCode unlock)
		{
			if (unlock == null)
			{
				return null;
			}

			// The tier comes from the UnlockCode's own CodeType member, and the name comes from
			// CodeName on its Code. Each tier picks its own AppContent format string with the name
			// as the only argument, and any other tier yields null.
			switch (unlock.CodeType)
			{
				case UnlockCodeTypes.Normal:
					return string.Format(AppContent.UnlockCodeSuccessNormal, unlock.Code.CodeName());

				case UnlockCodeTypes.Gold:
					return string.Format(AppContent.UnlockCodeSuccessGold, unlock.Code.CodeName());

				default:
					return null;
			}
		}
	}
}
