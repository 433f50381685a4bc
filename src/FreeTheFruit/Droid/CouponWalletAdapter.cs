/*
 * Feeds CouponWalletViewModel.Prizes into coupon rows and keeps a CouponViewHolder in each row's
 * Tag, so recycled rows skip the view lookups. Each GetView passes the prize to the holder's
 * Update, along with whether its position equals SelectedIndex, and the holder draws it collapsed
 * or expanded. CouponWalletFragment changes that index on tap and finds the same holder through
 * Tag.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;

using FreeTheFruit.Core;
using Millipede.Core;

namespace FreeTheFruit.Droid
{
	public class CouponWalletAdapter : BaseAdapter<Prize>
	{
		private Activity context;
		private readonly CouponWalletViewModel model;

		public const int RowHeight = 100;
		public const int RowHeightExpanded = 480;
		public const int RowHeightRedeemed = 400;

		public CouponWalletAdapter(Activity context, CouponWalletViewModel model)
		{
			this.context = context;
			this.model = model;
		}

		public override long GetItemId(int position)
		{
			return position;
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			CouponViewHolder viewHolder = null;

			var view = convertView;
			if (view != null)
			{
				// A recycled view that has no holder tag is not reused; a fresh row is inflated in
				// its place.
				viewHolder = view.Tag as CouponViewHolder;
			}

			if (viewHolder == null)
			{
				viewHolder = new CouponViewHolder();
				view = context.LayoutInflater.Inflate(Resource.Layout.CouponRow, null);
				view.SetBackgroundColor(Android.Graphics.Color.Transparent);

				viewHolder.CouponView = view.FindViewById<LinearLayout>(Resource.Id.couponLayout);
				viewHolder.NameView = view.FindViewById<RelativeLayout>(Resource.Id.nameLayout);
				viewHolder.TopImage = view.FindViewById<ImageView>(Resource.Id.topImageView);
				viewHolder.ShineImage = view.FindViewById<ImageView>(Resource.Id.shineImageView);
				viewHolder.IconImage = view.FindViewById<ImageView>(Resource.Id.iconImageView);
				viewHolder.NameLabel = view.FindViewById<TextView>(Resource.Id.nameLabel);
				viewHolder.SeparatorImage = view.FindViewById<ImageView>(Resource.Id.separatorImageView);
				viewHolder.BottomImage = view.FindViewById<ImageView>(Resource.Id.bottomImageView);

				viewHolder.BarcodeView = view.FindViewById<LinearLayout>(Resource.Id.barcodeLayout);
				viewHolder.BarcodeImage = view.FindViewById<ImageView>(Resource.Id.barcodeImageView);
				viewHolder.PresentLabel = view.FindViewById<TextView>(Resource.Id.presentLabel);
				viewHolder.DisclaimerView = view.FindViewById<LinearLayout>(Resource.Id.disclaimerLayout);
				viewHolder.DisclaimerLabel = view.FindViewById<TextView>(Resource.Id.disclaimerLabel);
				viewHolder.DoneButton = view.FindViewById<ImageButton>(Resource.Id.doneButton);

				viewHolder.ExpiryView = view.FindViewById<RelativeLayout>(Resource.Id.expiryLayout);
				viewHolder.ExpiryLabel = view.FindViewById<TextView>(Resource.Id.expiryLabel);
				viewHolder.ToggleLabel = view.FindViewById<TextView>(Resource.Id.toggleLabel);

				// The four coupon images are set when the row is created; the holder's Update sets
				// the top image again for each coupon it binds.
				viewHolder.TopImage.SetImageResource(Resource.Drawable.coupon_top);
				viewHolder.ShineImage.SetImageResource(Resource.Drawable.coupon_shine);
				viewHolder.SeparatorImage.SetImageResource(Resource.Drawable.coupon_separator);
				viewHolder.BottomImage.SetImageResource(Resource.Drawable.coupon_bottom);

				// Storing the holder in Tag lets both this recycling path and the fragment's
				// OnItemClick find it.
				view.Tag = viewHolder;
			}

			var prize = this.model.Prizes[position];
			// Only the row whose position equals SelectedIndex is drawn expanded; -1 leaves every
			// row collapsed.
			var expanded = this.model.SelectedIndex == position;

			viewHolder.Update(prize, expanded);

			return view;
		}

		public override int Count
		{
			get { return this.model.Prizes.Count; }
		}

		public override Prize this[int index]
		{
			get { return this.model.Prizes[index]; }
		}

		/// <summary>
		/// Returns the base result unchanged and only logs each query.
		/// </summary>
		public override bool IsEnabled(int position)
		{
			var value = base.IsEnabled(position);
			Logger.Verbose("CouponWalletAdapter", "IsEnabled {0} {1}", position, value);
			return value;
		}
	}


}
