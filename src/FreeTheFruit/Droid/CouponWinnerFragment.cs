/*
 * Shows the prize just won as a coupon card, built from the coupon wallet view model resolved from
 * the IoC container. OnCreateView tints the card, picks the icon, shine, title and expiry from the
 * prize and wires the dismiss taps. OnStart fades in the done button and jumps to the blender
 * tutorial if it is unfinished. Dismissing pops the overlay, resumes the game and then opens the
 * coupons screen.
 */
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;

using Millipede.Core;

using FreeTheFruit.Core;

namespace FreeTheFruit.Droid
{
    public class CouponWinnerFragment : Fragment, IViewModel<CouponWalletViewModel>
    {
        ImageButton doneButton;
        LinearLayout couponView;

        public CouponWinnerFragment() => ViewModel = IoC.Resolve<CouponWalletViewModel>();

        public CouponWalletViewModel ViewModel { get; private set; }

        public static CouponWinnerFragment Create()
        {
            var fragment = new CouponWinnerFragment();
            fragment.Arguments = new Bundle();

            return fragment;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            Analytics.Instance.TrackPage("coupon_winner");

            var view = inflater.Inflate(Resource.Layout.coupon_view, null);
            view.SetBackgroundColor(Color.Transparent);

            couponView = view.FindViewById<LinearLayout>(Resource.Id.couponView);

            var couponBackgroundImage = view.FindViewById<ImageView>(Resource.Id.couponBackground);
            var couponShineImage = view.FindViewById<ImageView>(Resource.Id.couponShine);
            var couponIcon = view.FindViewById<ImageView>(Resource.Id.couponIcon);
            var couponName = view.FindViewById<TextView>(Resource.Id.couponName);
            var couponDateLabel = view.FindViewById<TextView>(Resource.Id.expiryDate);
            var couponSourceLabel = view.FindViewById<TextView>(Resource.Id.couponSource);

            doneButton = view.FindViewById<ImageButton>(Resource.Id.doneButton);

            var prize = ViewModel.PrizeWon;

            couponBackgroundImage.SetImageResource(Resource.Drawable.card_blank_side);
            // Multiply mode blends the tint into the blank card image, so white areas take the
            // full tint colour and darker areas stay darker.
            couponBackgroundImage.SetColorFilter(prize.TintColour().ToColor(), PorterDuff.Mode.Multiply);

            // Resource id 0 clears the image, so prizes without shine show no shine layer.
            couponShineImage.SetImageResource(prize.ShowShine() ? Resource.Drawable.card_shine : 0);

            couponIcon.SetImageResource(prize.IconImageResourceId());

            // A prize with a program id takes its display name from AppContent.CouponNames;
            // otherwise the prize's own name is used.
            var couponTitle = !string.IsNullOrEmpty(prize.programid)
                                ? AppContent.CouponNames[prize.programid]
                                : prize.name;

            // Strips the "FTF " prefix, so "FTF Free Smoothie" becomes "Free Smoothie". A title
            // containing "FTF" without a following space is left as it is.
            if (!string.IsNullOrEmpty(couponTitle) && couponTitle.Contains("FTF"))
                couponTitle = couponTitle.Replace("FTF ", string.Empty);

            Fonts.Font(couponName, Fonts.Plump, prize.FontSizeForName());

            couponName.SetTextColor(Color.White);
            couponName.Text = couponTitle;

            Fonts.Font(couponDateLabel, Fonts.RouterMedium, 14);
            couponDateLabel.SetTextColor(Colours.GrayText.ToColor());
            couponDateLabel.Text = prize.FriendlyExpiry();

            Fonts.Font(couponSourceLabel, Fonts.RouterMedium, 14);
            couponSourceLabel.SetTextColor(Colours.GrayText.ToColor());

            // Hidden until OnStart fades it in over 400 ms.
            doneButton.Alpha = 0;

            // Wired here, once for the views, not in OnStart, which runs again after the app
            // returns from the background.
            doneButton.Click += (sender, e) => DismissView();
            couponView.Click += (sender, e) => DismissView();

            return view;
        }

        public override void OnStart()
        {
            base.OnStart();

            // Fade in the done button
            doneButton.Animate().Alpha(1.0f).SetDuration(400).Start();

            // Show the blender tutorial if it hasn't been completed yet
            if (!AppSettings.BlenderTutorialComplete)
            {
                // Sets ShowAfterBlenderTutorial before jumping to the tutorial screen; this
                // overlay is not popped first.
                AppSettings.ShowAfterBlenderTutorial = true;
                IoC.Resolve<IAppScreenCoordinator>().JumpToScreen(AppScreens.BlenderTutorial);
            }
        }

        void DismissView()
        {
            Activity.FragmentManager.PopBackStack();

            IoC.Resolve<IAppScreenCoordinator>().Resume();
            // Resume is called before the jump to the coupons screen, and each call resolves the
            // coordinator again.
            IoC.Resolve<IAppScreenCoordinator>().JumpToScreen(AppScreens.Coupons);
        }
    }
}
