/*
 * Pause overlay that shows the screen data's title and content, with play, audio and exit buttons.
 * Each button handler first disables its button, then records a "game_pause" event, then acts.
 * Play pops the overlay and resumes the game, exit pops it and jumps to the home screen, and audio
 * toggles sound while the overlay stays open.
 */
using System;

using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;

using Millipede.Core;

using FreeTheFruit.Core;

namespace FreeTheFruit.Droid
{
    public class PauseFragment : Fragment, IViewModel<AppScreenData>
    {
        ImageButton playButton, audioButton, closeButton;

        public PauseFragment(AppScreenData data)
        {
            // Null data is replaced with a default instance, so ViewModel is never null.
            ViewModel = data ?? new AppScreenData();
        }

        /// <summary>
        /// For the system, which recreates the fragment this way.
        /// </summary>
        public PauseFragment() : this(null)
        {
        }

        public AppScreenData ViewModel { get; private set; }

        public static PauseFragment Create(AppScreenData data)
        {
            var fragment = new PauseFragment(data);
            fragment.Arguments = new Bundle();

            return fragment;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            Analytics.Instance.TrackPage("game_pause");

            var view = inflater.Inflate(Resource.Layout.pause, container, false);
            view.SetBackgroundColor(Colours.OverlayColour.ToColorWithAlpha(0.9f));

            var panel = view.FindViewById<LinearLayout>(Resource.Id.panel);
            panel.SetBackgroundColor(Colours.DarkPanel.ToColor());

            var titleLabel = view.FindViewById<TextView>(Resource.Id.titleLabel);
            var contentLabel = view.FindViewById<TextView>(Resource.Id.contentLabel);
            playButton = view.FindViewById<ImageButton>(Resource.Id.playButton);
            audioButton = view.FindViewById<ImageButton>(Resource.Id.audioButton);
            closeButton = view.FindViewById<ImageButton>(Resource.Id.closeButton);

            Fonts.Font(titleLabel, Fonts.Plump, 32);
            titleLabel.Text = ViewModel.Title;

            Fonts.Font(contentLabel, Fonts.RouterBook, 16);
            contentLabel.Text = ViewModel.Content;

            SetAudioButtonImage();

            playButton.Click += OnPlayButton;
            audioButton.Click += OnAudioButton;
            closeButton.Click += OnCloseButton;

            return view;
        }

        /// <summary>
        /// The icon mirrors the audio engine's current Enabled state. It is set once when the view
        /// is built and again after each toggle.
        /// </summary>
        void SetAudioButtonImage()
        {
            if (IoC.Resolve<IAudioEngine>().Enabled)
                audioButton.SetImageResource(Resource.Drawable.btn_audio_on);
            else
                audioButton.SetImageResource(Resource.Drawable.btn_audio_off);
        }

        void OnCloseButton(object sender, EventArgs e)
        {
            // Disabling first stops a second tap from popping the back stack twice. The button is
            // not re-enabled because the overlay is removed.
            closeButton.Enabled = false;

            Analytics.Instance.TrackEvent("game_pause", "exit");

            Activity.FragmentManager.PopBackStack();

            IoC.Resolve<IAppScreenCoordinator>().JumpToScreen(AppScreens.Home);
        }

        void OnAudioButton(object sender, EventArgs e)
        {
            audioButton.Enabled = false;

            Analytics.Instance.TrackEvent("game_pause", "toggle_audio");

            // The toggle runs synchronously between disabling and re-enabling the button. The icon
            // is refreshed only afterwards, so it shows the new state.
            IoC.Resolve<FreeTheFruitApp>().ToggleSound();

            audioButton.Enabled = true;

            SetAudioButtonImage();
        }

        void OnPlayButton(object sender, EventArgs e)
        {
            playButton.Enabled = false;

            Analytics.Instance.TrackEvent("game_pause", "resume");

            // Popped before Resume, so the game restarts with the overlay already removed.
            Activity.FragmentManager.PopBackStack();

            // Un-pause the game
            IoC.Resolve<IAppScreenCoordinator>().Resume();
        }
    }
}
