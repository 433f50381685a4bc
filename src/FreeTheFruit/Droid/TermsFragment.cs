/*
 * Shows a full-screen overlay in one of two modes, chosen by the screen data: a titled message, or
 * the scrollable terms text with terms and privacy link buttons. OnCreateView builds the view and
 * records a page view, and OnStart fades in the close button. Closing pops the fragment off the
 * back stack and resumes the game through the screen coordinator. The link buttons open their URLs
 * in whichever app handles a view intent.
 */
using System;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using Millipede.Core;
using Button = Android.Widget.Button;

using FreeTheFruit.Core;

namespace FreeTheFruit.Droid
{
    public class TermsFragment : Fragment, IViewModel<AppScreenData>
    {
        ImageButton closeButton;

        public TermsFragment(AppScreenData data)
        {
            // Null data is replaced with a default instance, so ViewModel is never null in
            // OnCreateView.
            ViewModel = data ?? new AppScreenData();
        }

        public AppScreenData ViewModel { get; private set; }

        public static TermsFragment Create(AppScreenData data)
        {
            var fragment = new TermsFragment(data);
            fragment.Arguments = new Bundle();

            return fragment;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The page name is the lowercased title with spaces turned into underscores, plus
            // "_pause". For example, "Level Complete" gives "level_complete_pause"; without a
            // title and content the name is "terms".
            var pageName = ViewModel.HasTitleAndContent
                                ? $"{ViewModel.Title.ToLower().Replace(" ", "_")}_pause"
                                : "terms";
            Analytics.Instance.TrackPage(pageName);

            var view = inflater.Inflate(Resource.Layout.terms, container, false);
            view.SetBackgroundColor(Colours.OverlayColour.ToColorWithAlpha(0.9f));

            var titleLabel = view.FindViewById<TextView>(Resource.Id.titleLabel);
            closeButton = view.FindViewById<ImageButton>(Resource.Id.closeButton);
            var contentLabel = view.FindViewById<TextView>(Resource.Id.contentLabel);
            var extraLinksPanel = view.FindViewById<LinearLayout>(Resource.Id.visitBarLinks);
            var termsButton = view.FindViewById<Button>(Resource.Id.termsButton);
            var privacyButton = view.FindViewById<Button>(Resource.Id.privacyButton);

            Fonts.Font(titleLabel, Fonts.Plump, 32);

            // The button starts hidden and fades in over 400 ms in OnStart, so closeButton must be
            // assigned before OnStart runs.
            closeButton.Alpha = 0;
            closeButton.Click += (sender, e) => DismissView();

            Fonts.Font(contentLabel, Fonts.RouterBook, 12);

            if (ViewModel.HasTitleAndContent)
            {
                titleLabel.Text = ViewModel.Title;

                Fonts.Font(contentLabel, Fonts.RouterBook, 16);

                contentLabel.Text = ViewModel.Content;
                contentLabel.TextAlignment = TextAlignment.Center;

                extraLinksPanel.Visibility = ViewStates.Gone;
            }
            else
            {
                Fonts.Font(contentLabel, Fonts.RouterBook, 12);

                contentLabel.Text = AppContent.Terms;
                // Lets the long terms text scroll inside the label.
                contentLabel.MovementMethod = new ScrollingMovementMethod();

                extraLinksPanel.Visibility = ViewStates.Visible;

                Fonts.Font(termsButton, Fonts.RouterMedium, 12);
                termsButton.Click += (s, e) => OpenUrl(AppContent.TermsLinkUrl);
                Fonts.Font(privacyButton, Fonts.RouterMedium, 12);
                privacyButton.Click += (s, e) => OpenUrl(AppContent.PrivacyLinkUrl);
            }

            return view;
        }

        public override void OnStart()
        {
            base.OnStart();

            // Fade in the close button
            closeButton.Animate().Alpha(1.0f).SetDuration(400).Start();
        }

        void DismissView()
        {
            // Removes the overlay before resuming the game through the coordinator.
            Activity.FragmentManager.PopBackStack();//Pop this view off the stack

            IoC.Resolve<IAppScreenCoordinator>().Resume();//Un-pause the game
        }

        void OpenUrl(string url)
        {
            // Uses an implicit ACTION_VIEW intent, so the system chooses the app that opens the
            // link.
            var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url));

            StartActivity(intent);
        }
    }
}
