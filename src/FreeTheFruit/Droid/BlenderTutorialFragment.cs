/*
 * Shows the blender tutorial one step at a time as a callout, with the current step and its text
 * held in a view model resolved from the IoC container. A tap on the character image, the callout
 * image or the next button advances the view model, fades the callout out, swaps in the new text
 * and fades it back in if there is any. After each advance, CompleteStep closes the fragment for
 * the dismissing steps by popping the back stack and resuming the app screen coordinator. Steps
 * the view model marks as hidden are inflated as Gone and completed in OnStart.
 */
using System;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using Millipede.Core;
using FreeTheFruit.Core;

namespace FreeTheFruit.Droid
{
    public class BlenderTutorialFragment : Fragment, IViewModel<BlenderTutorialViewModel>
    {
        TextView calloutLabel;
        ImageView calloutImageView, janineImageView;
        ImageButton nextButton;
        bool isStepping;

        public BlenderTutorialViewModel ViewModel { get; private set; }

        public BlenderTutorialFragment()
        {
            // The first step is entered at construction, so OnCreateView can read its content and
            // hidden state before any tap.
            ViewModel = IoC.Resolve<BlenderTutorialViewModel>();
            ViewModel.NextStep();
        }

        public static BlenderTutorialFragment Create()
        {
            var fragment = new BlenderTutorialFragment
            {
                Arguments = new Bundle()
            };

            return fragment;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            Analytics.Instance.TrackPage("blender_tutorial");

            var view = inflater.Inflate(Resource.Layout.blender_tutorial_fragment, container, false);

            // A hidden step still inflates and wires every view, so later code can use the fields;
            // OnStart then runs CompleteStep for it.
            if (ViewModel.ShouldHideStep())
            {
                view.Visibility = ViewStates.Gone;
            }
         
            calloutLabel = view.FindViewById<TextView>(Resource.Id.blender_callout_label);
            janineImageView = view.FindViewById<ImageView>(Resource.Id.blender_janine);
            calloutImageView = view.FindViewById<ImageView>(Resource.Id.blender_callout);
            nextButton = view.FindViewById<ImageButton>(Resource.Id.blender_next_button);

            Fonts.Font(calloutLabel, Fonts.RouterMedium, 14);
            calloutLabel.SetTextColor(FreeTheFruit.Core.Colours.GrayText.ToColor());
            calloutLabel.Text = ViewModel.StepContent();

            janineImageView.Click += OnClick;
            calloutImageView.Click += OnClick;
            nextButton.Click += OnClick;

            view.SetBackgroundResource(Resource.Drawable.blue_gray);

            return view;
        }

        async void OnClick(object sender, EventArgs e)
        {
            // A tap while a step's fades run is ignored, so each step is taken once.
            if (isStepping)
            {
                return;
            }
            isStepping = true;
            await NextStep();
            isStepping = false;
        }

        /// <summary>
        /// Only these four steps end the overlay; for any other step nothing happens here and the
        /// fragment stays up for the next tap.
        /// </summary>
        void CompleteStep()
        {
            switch (ViewModel.Step)
            {
                case BlenderTutorialSteps.DismissIntro:
                case BlenderTutorialSteps.DismissBlend:
                    DismissView();
                    break;

                case BlenderTutorialSteps.Complete:
                    AppSettings.BlenderTutorialComplete = true;
                    DismissView();
                    break;

                // The victory variant clears its show flag and sets its own completion flag,
                // leaving BlenderTutorialComplete untouched.
                case BlenderTutorialSteps.GameVictoryBlendDismiss:
                    AppSettings.ShowGameVictoryBlenderTutorial = false;
                    AppSettings.VictoryBlenderTutorialComplete = true;
                    DismissView();
                    break;
            }
        }

        void DismissView()
        {
            // Back may have closed the overlay, and resumed the app, while the fades ran.
            if (Activity == null)
            {
                return;
            }
            Activity.FragmentManager.PopBackStack();
            IoC.Resolve<IAppScreenCoordinator>().Resume();
        }

        public override async void OnStart()
        {
            base.OnStart();

            if (ViewModel.ShouldHideStep())
            {
                CompleteStep();
            }
        }

        async Task HideCallout(int duration = 400)
        {
            calloutLabel.Animate()
                        .Alpha(0)
                        .SetDuration(duration)
                        .Start();

            calloutImageView.Animate()
                            .Alpha(0)
                            .SetDuration(duration)
                            .Start();

            nextButton.Animate()
                      .Alpha(0)
                      .SetDuration(duration)
                      .Start();

            // ViewPropertyAnimator runs on its own, so this delay makes the returned task finish
            // only once the 400 ms fade has had time to end.
            await Task.Delay(duration);
        }

        async Task ShowCallout(int duration = 400)
        {
            calloutLabel.Animate()
                        .Alpha(1)
                        .SetDuration(duration)
                        .Start();

            calloutImageView.Animate()
                            .Alpha(1)
                            .SetDuration(duration)
                            .Start();

            nextButton.Animate()
                      .Alpha(1)
                      .SetDuration(duration)
                      .Start();

            await Task.Delay(duration);
        }

        /// <summary>
        /// Order matters: the view model advances first, the old text fades out, and only then is
        /// the new text read, so the label never changes while visible.
        /// </summary>
        async Task NextStep()
        {
            ViewModel.NextStep();

            await HideCallout();

            var stepContent = ViewModel.StepContent();

            // An empty step text leaves the callout faded out at alpha 0, and the step is
            // completed without being shown.
            if (!string.IsNullOrEmpty(stepContent))
            {
                calloutLabel.Text = ViewModel.StepContent();

                await ShowCallout();
            }

            // Runs after the animations, so a dismissing step that has text is faded in fully
            // before the fragment is popped.
            CompleteStep();
        }
    }
}
