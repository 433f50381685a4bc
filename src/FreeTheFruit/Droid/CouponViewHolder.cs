/*
 * Binds one Prize to a set of Android views held in properties and keeps their look in step with
 * the prize's status and an expanded flag. Update is the entry point: it sets tints, fonts, texts,
 * terms and barcode visibility, and on its first call wires the click, focus and done handlers.
 * Taps and focus gains switch between ShowBarcode and Collapse, which change only the barcode area
 * and the toggle label. The done handler asks a resolved CouponWalletViewModel to redeem the
 * current prize and, if one comes back, restyles the views as redeemed. Every view property must
 * be assigned before Update runs.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Millipede.Core;
using FreeTheFruit.Core;

namespace FreeTheFruit.Droid
{
	public class CouponViewHolder : Java.Lang.Object
	{
		/// <summary>
		/// Static, so the colour is converted once and shared by every holder.
		/// </summary>
		private static Color GrayText = Core.Colours.GrayText.ToColor();

		/// <summary>
		/// Guards the handler wiring in Update so a holder that is updated again for another prize
		/// does not subscribe the same handlers twice, which would make each tap run them more than
		/// once.
		/// </summary>
		private bool isRegistered = false;

		public CouponViewHolder()
		{
		}

	    public CouponStatus Status { get; set; }
	    public bool Expanded { get; set; }

		public LinearLayout CouponView { get; set; }
        public RelativeLayout NameView { get; set; }
        public LinearLayout BarcodeView { get; set; }
        public LinearLayout DisclaimerView { get; set; }
        public RelativeLayout ExpiryView { get; set; }

	    public int HeightDP { get; set; }

        public ImageView TopImage { get; set; }
        public ImageView ShineImage { get; set; }
		public ImageView IconImage { get; set; }
		public ImageView SeparatorImage { get; set; }
		public ImageView BottomImage { get; set; }

		public TextView NameLabel { get; set; }
		public TextView PresentLabel { get; set; }
		public ImageView BarcodeImage { get; set; }
		public TextView DisclaimerLabel { get; set; }
		public ImageButton DoneButton { get; set; }
		public TextView ExpiryLabel { get; set; }
		public TextView ToggleLabel { get; set; }

        /// <summary>
        /// The prize shown now; the click log and the done handler read it, and a successful redeem
        /// replaces it.
        /// </summary>
        private Prize ViewModel { get; set; }

		public void Update(Prize prize, bool isExpanded)
		{
			ViewModel = prize;
		    Status = prize.Status();
		    Expanded = isExpanded;

            // Redeemed and expired coupons share the gray tint; other coupons use the prize's own
            // colour, multiplied over the top image.
            var tintColor = (Status == CouponStatus.Redeemed || Status == CouponStatus.Expired) ?
                GrayText : prize.TintColour().ToColor();  
            // A reused holder may hold the redeemed background of the coupon it showed before.
            TopImage.SetImageResource(Status == CouponStatus.Redeemed ? Resource.Drawable.coupon_bg_redeemed : Resource.Drawable.coupon_top);
            TopImage.SetColorFilter(tintColor, PorterDuff.Mode.Multiply);
            ShineImage.Visibility = prize.ShowShine() ? ViewStates.Visible : ViewStates.Gone;

            var imageResourceId = prize.IconImageResourceId();
            IconImage.SetImageResource(imageResourceId);
            if (Status == CouponStatus.Redeemed || Status == CouponStatus.Expired)
            {
                IconImage.SetColorFilter(Core.Colours.GrayText.ToColorWithAlpha(0.8f), PorterDuff.Mode.Multiply);
                IconImage.Alpha = 0.5f;
            }
            else
            {
                // Both branches set the filter and alpha, so a holder that last showed a gray
                // coupon is fully restored for an active one.
                IconImage.SetColorFilter(null);
                IconImage.Alpha = 1.0f;
            }

		    // With a programid the name comes from CouponNames, otherwise from the prize itself;
		    // for example "FTF Free Juice" becomes "Free Juice", while a name holding "FTF" with
		    // no following space is left as is.
		    var name = !string.IsNullOrEmpty(prize.programid) ?
		        AppContent.CouponNames[prize.programid] : prize.name;
            if (!string.IsNullOrEmpty(name) && name.Contains("FTF"))
            {
                name = name.Replace("FTF ", string.Empty);
            }
			Fonts.Font(NameLabel, Fonts.Plump, prize.FontSizeForName());
		    Color nameTextColor;
            if (Status == CouponStatus.Redeemed || Status == CouponStatus.Expired)
            {
                nameTextColor = Colours.White.ToColorWithAlpha(0.5f);
            }
            else
            {
                nameTextColor = Color.White;
            }
			NameLabel.SetTextColor(nameTextColor);
			NameLabel.Text = name;

			Fonts.Font(PresentLabel, Fonts.RouterMedium, 14);
			PresentLabel.SetTextColor(GrayText);
            PresentLabel.Text = Status == CouponStatus.Redeemed ? AppContent.CouponScanBarcode2 : AppContent.CouponScanBarcode1;

			Fonts.Font(ExpiryLabel, Fonts.RouterMedium, 14);
            ExpiryLabel.SetTextColor(GrayText);
            // Redeemed coupons show when they were redeemed; all others show their expiry.
            ExpiryLabel.Text = Status == CouponStatus.Redeemed ? prize.FriendlyRedeemedOn() : prize.FriendlyExpiry();

		    Fonts.Font(ToggleLabel, Fonts.RouterMedium, 14);
		    ToggleLabel.SetTextColor(GrayText);
		    // Expired coupons cannot expand, so their toggle text is empty; otherwise it offers
		    // the opposite of the current state.
		    ToggleLabel.Text = Status == CouponStatus.Expired ? string.Empty :
                Expanded ? "Hide" : "View";

            // Falls back to fixed terms when the prize has no programid.
            string terms = !string.IsNullOrEmpty(prize.programid) ? 
                AppContent.CouponTerms[prize.programid] : "Scan in-store to redeem. Single use only. Not valid with app orders or any other offer including Vibe club.";
            Fonts.Font(DisclaimerLabel, Fonts.RouterBook, 9);
            DisclaimerLabel.SetTextColor(GrayText);
            DisclaimerLabel.Text = terms;
            DisclaimerView.Visibility = Status == CouponStatus.Redeemed ? 
                ViewStates.Gone : ViewStates.Visible;

            // The barcode is generated only when it will be shown; otherwise the bitmap is cleared
            // so a reused holder cannot keep another coupon's barcode.
            if (Status != CouponStatus.Expired && Expanded)
            {
                BarcodeView.Visibility = ViewStates.Visible;
                BarcodeImage.SetImageBitmap(prize.GenerateBarcode());
            }
            else
            {
                BarcodeView.Visibility = ViewStates.Gone;
                BarcodeImage.SetImageBitmap(null);
            }

		    if (!isRegistered)
		    {
                isRegistered = true;
                CouponView.Click += OnCouponView;
                DoneButton.Click += OnDoneButton;
                CouponView.FocusChange += OnCouponFocus;
            }
		}

		private void OnCouponView(object sender, EventArgs e)
		{
            Logger.Verbose("CouponViewHolder", "Click {0} {1} {2}", 
                ViewModel.id, ViewModel.programid, ViewModel.name);

            // Expired coupons ignore taps, matching their empty toggle label.
            if (Status == CouponStatus.Expired)
		    {
                return;
            }

            if (Expanded)
            {
                Collapse();
            }
		    else
		    {
                ShowBarcode();
            }
		}

        private void OnCouponFocus(object sender, View.FocusChangeEventArgs e)
        {
            if (Status == CouponStatus.Expired)
            {
                return;
            }

            Logger.Verbose("CouponViewHolder", "HasFocus {0} {1}", e.HasFocus, Expanded);

            // Focus gain only ever expands; losing focus leaves the barcode open.
            if (e.HasFocus && !Expanded)
            {
                ShowBarcode();
            }
        }

        public async void ShowBarcode()
        {
            // Focus handling stays off after expanding; only Collapse subscribes it again.
            CouponView.FocusChange -= OnCouponFocus;

            Expanded = true;
            if (Status != CouponStatus.Expired) 
            {
                BarcodeImage.SetImageBitmap(ViewModel.GenerateBarcode());
            }
            DisclaimerView.Visibility = Status == CouponStatus.Redeemed ? ViewStates.Gone : ViewStates.Visible;
            ToggleLabel.Text = "Hide";
            BarcodeView.Visibility = ViewStates.Visible;
            BarcodeView.RequestLayout();

            await Task.Delay(1500);
        }

        public async void Collapse()
        {
            // Unsubscribing for the 500 ms delay means a focus gain caused by the collapse cannot
            // call ShowBarcode and reopen the coupon at once.
            CouponView.FocusChange -= OnCouponFocus;

            Expanded = false;
            // Expanded is already false here, so this yields "View" unless the coupon is expired.
            ToggleLabel.Text = Status == CouponStatus.Expired ? string.Empty :
                Expanded ? "Hide" : "View";
            BarcodeView.Visibility = ViewStates.Gone;
            BarcodeView.RequestLayout();

            await Task.Delay(500);

            // Subscribed once, and only while still collapsed: another collapse or an expand may
            // have come during the delay.
            CouponView.FocusChange -= OnCouponFocus;
            if (!Expanded)
            {
                CouponView.FocusChange += OnCouponFocus;
            }
        }

        private async void OnDoneButton(object sender, EventArgs e)
        {
            if (ViewModel == null)
            {
                return;
            }
            
            Logger.Verbose("CouponViewHolder", "OnDoneButton {0}", ViewModel.id);
            var model = Millipede.Core.IoC.Resolve<CouponWalletViewModel>();
            // A null result leaves the coupon and all views unchanged.
            var prize = await model.Redeem(ViewModel.id);
            if (prize != null)
            {
                ViewModel = prize;
                Status = prize.Status();

                // Collapse is async void and runs synchronously up to its delay, so the barcode is
                // hidden before the restyling below; the handler does not wait for focus to be
                // resubscribed.
                Collapse();

                PresentLabel.Text = Status == CouponStatus.Redeemed ? AppContent.CouponScanBarcode2 : AppContent.CouponScanBarcode1;
                // Shows the redeemed date without checking the new status.
                ExpiryLabel.Text = prize.FriendlyRedeemedOn();

                // Swaps in the redeemed background and grays the top image and icon as Update does
                // for redeemed coupons.
                TopImage.SetImageResource(Resource.Drawable.coupon_bg_redeemed);
                TopImage.SetColorFilter(Core.Colours.GrayText.ToColor(), PorterDuff.Mode.Multiply);

                var imageResourceId = prize.IconImageResourceId();
                IconImage.SetImageResource(imageResourceId);
                IconImage.SetColorFilter(Core.Colours.GrayText.ToColorWithAlpha(0.8f), PorterDuff.Mode.Multiply);
                IconImage.Alpha = 0.5f;
            }
        }
	}
}
