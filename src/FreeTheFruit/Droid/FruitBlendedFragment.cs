/*
 * End-of-game overlay on a transparent background. It reports how many fruits were blended, read
 * from app settings, and shows fixed leaderboard and vouchers-finished messages. The game resumes
 * as soon as the fragment starts, and the clapperboard button pops the overlay and jumps to the
 * home screen. No page view is recorded for this screen.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;

using Millipede.Core;

using FreeTheFruit.Core;
using Android.Graphics;

namespace FreeTheFruit.Droid
{
    public class FruitBlendedFragment : Fragment
    {
        public FruitBlendedFragment()
        {
        }

        public static FruitBlendedFragment Create()
        {
            var fragment = new FruitBlendedFragment();
            fragment.Arguments = new Bundle();

            return fragment;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fruit_blender, container, false);
            view.SetBackgroundColor(Color.Transparent);

            var message1Label = view.FindViewById<TextView>(Resource.Id.titleLabel);
            var message2Label = view.FindViewById<TextView>(Resource.Id.message2Label);
            var message3Label = view.FindViewById<TextView>(Resource.Id.message3Label);
            var clapperboard = view.FindViewById<ImageButton>(Resource.Id.doneButton);

            int titleFontSize = 28, regularFontSize = 14;

            var metrics = Resources.DisplayMetrics;

            // Screens taller than 1280 pixels get larger text: 32 and 18 instead of 28 and 14. The
            // third message is always two points smaller, so 16 or 12.
            if (metrics.HeightPixels > 1280)
            {
                titleFontSize = 32;
                regularFontSize = 18;
            }

            Fonts.Font(message1Label, Fonts.Plump, titleFontSize);
            message1Label.SetTextColor(Color.White);
            // The newline puts the count on its own line, for example "You blended \n12 fruits!".
            message1Label.Text = $"You blended \n{AppSettings.LastFruitBlended} fruits!";

            Fonts.Font(message2Label, Fonts.RouterMedium, regularFontSize);
            message2Label.SetTextColor(Color.White);
            message2Label.Text = "Check out the leaderboard\nto see how you rank!";

            Fonts.Font(message3Label, Fonts.RouterMedium, regularFontSize - 2);
            message3Label.SetTextColor(Color.White);
            message3Label.Text = "\"Where the fruit is my voucher?\"\nwe hear you scream. They're all\nfinished for now but watch this\nspace... they'll be back!";

            clapperboard.Click += (sender, e) => DismissView();

            return view;
        }

        public override void OnStart()
        {
            base.OnStart();

            // Un-pause the game
            IoC.Resolve<IAppScreenCoordinator>().Resume();
        }

        /// <summary>
        /// Unlike the other overlays, this one does not resume the game here, because that already
        /// happened in OnStart.
        /// </summary>
        void DismissView()
        {
            Activity.FragmentManager.PopBackStack();

            IoC.Resolve<IAppScreenCoordinator>().JumpToScreen(AppScreens.Home);
        }
    }
}
