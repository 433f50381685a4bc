/*
 * Overlay where the player types an unlock code; its view model comes from the IoC container.
 * OnCreateView decides whether another code may be entered, and the keyboard Done action sends the
 * text to ValidateUnlockCode. Closing either resumes the game or, once a code is current, returns
 * to the home screen.
 */
using Android.App;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

using Millipede.Core;

using FreeTheFruit.Core;

namespace FreeTheFruit.Droid
{
    public class UnlockCodeFragment : Fragment, IViewModel<UnlockCodeViewModel>
    {
        ImageButton closeButton;
        EditText codeTextField;
        TextView captionLabel;

        public UnlockCodeFragment() => ViewModel = IoC.Resolve<UnlockCodeViewModel>();

        public UnlockCodeViewModel ViewModel { get; private set; }

        public static UnlockCodeFragment Create()
        {
            var fragment = new UnlockCodeFragment();
            fragment.Arguments = new Bundle();

            return fragment;
        }

        public override void OnCreate(Bundle savedInstanceState) => base.OnCreate(savedInstanceState);

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            Analytics.Instance.TrackPage("unlock_code");

            var view = inflater.Inflate(Resource.Layout.unlock_code, container, false);
            view.SetBackgroundColor(Colours.OverlayColour.ToColorWithAlpha(0.9f));

            var titleLabel = view.FindViewById<TextView>(Resource.Id.titleLabel);
            closeButton = view.FindViewById<ImageButton>(Resource.Id.closeButton);
            var helpLabel = view.FindViewById<TextView>(Resource.Id.helpLabel);
            codeTextField = view.FindViewById<EditText>(Resource.Id.codeField);
            captionLabel = view.FindViewById<TextView>(Resource.Id.captionLabel);

            titleLabel.Text = AppContent.UnlockTitle;
            Fonts.Font(titleLabel, Fonts.Plump, 32);

            closeButton.Alpha = 0;
            closeButton.Click += (sender, e) => OnCloseButton();

            helpLabel.Text = AppContent.UnlockCodeHelp1;
            Fonts.Font(helpLabel, Fonts.RouterMedium, 16);


            // When no further code may be unlocked, the field is disabled and the view model's
            // caption explains why. Otherwise the caption is the standard help text.
            if (!ViewModel.CanUnlockAnotherCode(out string caption))
                codeTextField.Enabled = false;
            else
                caption = AppContent.UnlockCodeHelp2;

            Fonts.Font(captionLabel, Fonts.RouterMedium, 16);
            captionLabel.Text = caption;

            codeTextField.Text = string.Empty;
            // Forces typed letters to upper case, so "abc" is entered as "ABC".
            codeTextField.SetFilters(new IInputFilter[] { new InputFilterAllCaps() });
            Fonts.Font(codeTextField, Fonts.RouterBold, 24);

            codeTextField.EditorAction += (sender, e) =>
            {
                // Only the IME Done action submits the code; other editor actions are ignored.
                if (e.ActionId == ImeAction.Done)
                    ValidateUnlockCode(codeTextField.Text);
            };
            codeTextField.FocusChange += (sender, e) =>
            {
                if (!e.HasFocus)
                    DismissKeyboard();
            };

            return view;
        }

        public override void OnStart()
        {
            base.OnStart();

            // Fade in the close button
            closeButton.Animate().Alpha(1.0f);
        }

        void OnCloseButton()
        {
            Activity.FragmentManager.PopBackStack();

            var screenCoordinator = IoC.Resolve<IAppScreenCoordinator>();

            // With no current unlocked code the game simply resumes. Otherwise the player is sent
            // home, and the fruit shower code is first marked as activated.
            if (ViewModel.Current is null)
            {
                screenCoordinator.Resume();
            }
            else
            {
                if (ViewModel.Current.Code == UnlockCodes.FruitShower)
                    ViewModel.Activated();

                screenCoordinator.JumpToScreen(AppScreens.Home);
            }
        }

        void ValidateUnlockCode(string code)
        {
            DismissKeyboard();

            // On a failed unlock the field is cleared and left enabled for another try. The
            // caption goes back to RouterMedium 16 and shows the view model's error message.
            if (!ViewModel.Unlock(code, out string caption))
            {
                codeTextField.Text = string.Empty;

                Fonts.Font(captionLabel, Fonts.RouterMedium, 16);
                captionLabel.Text = caption;
                return;
            }

            var unlockMessage = ViewModel.Current.CaptionText();

            // An empty unlock message leaves the caption and field unchanged. A non-empty one is
            // shown in Plump 20, and the field is disabled so no second code can be entered here.
            if (!string.IsNullOrEmpty(unlockMessage))
            {
                Fonts.Font(captionLabel, Fonts.Plump, 20);
                captionLabel.Text = unlockMessage;

                codeTextField.Enabled = false;
            }
        }
    
        void DismissKeyboard()
        {
            // Uses the field's window token, so codeTextField must already be set by OnCreateView.
            var imm = (InputMethodManager)Activity.GetSystemService(Android.Content.Context.InputMethodService);
            imm.HideSoftInputFromWindow(codeTextField.WindowToken, 0);
        }
    }
}
