/*
 * Shows a leaderboard with three segment buttons for all-time, last-week and this-week rankings,
 * loaded through a LeaderboardViewModel from IoC and listed by a LeaderboardAdapter. When no
 * FacebookID is stored, OnCreate sets up the Facebook SDK, a login callback and a profile tracker,
 * and the branded button forwards taps to a hidden LoginButton. The login activity result must
 * pass through OnActivityResult to the callback manager. A profile change hides the sign-in panel
 * and starts a Graph "me" request, and OnCompleted stores the returned details through
 * PlayerViewModel and reloads all-time rankings with the cache cleared. LoadData is the shared
 * refresh path, and it shows or hides the sign-in panel by whether FacebookID is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;

using Millipede.Core;

using Newtonsoft.Json;

using Xamarin.Facebook;
using Xamarin.Facebook.Login;
using Xamarin.Facebook.Login.Widget;

using JSONObject = Org.Json.JSONObject;
using Button = Android.Widget.Button;

using FreeTheFruit.Core;

namespace FreeTheFruit.Droid
{
    /// <summary>
    /// Implements IGraphJSONObjectCallback so the fragment itself can be handed to NewMeRequest,
    /// and the Graph reply arrives in OnCompleted.
    /// </summary>
    public class LeaderboardFragment : Fragment, IViewModel<LeaderboardViewModel>, GraphRequest.IGraphJSONObjectCallback
    {
        private readonly Logger logger = new Logger(nameof(LeaderboardFragment), Logger.Levels.Verbose);

        /// <summary>
        /// Read permissions requested at sign-in; email must be included here for the email field
        /// in OnCompleted to come back.
        /// </summary>
        private readonly List<string> readPermissions = new List<string>()
        {
            "public_profile",
            "email"
        };
        private ImageButton backButton;
        private ImageButton customFacebookButton;
        private Button alltimeButton;
        private Button lastweekButton;
        private Button thisweekButton;
        private RelativeLayout facebookLayout;
        private ImageView dividerImage;
        private TextView calloutLabel;
        private ListView listView;
        private LoginButton loginButton;

        /// <summary>
        /// profileTracker and callbackManager are created only in OnCreate's no-FacebookID branch,
        /// so they stay null for a player who already has an id.
        /// </summary>
        private FacebookProfileTracker profileTracker;
        private ICallbackManager callbackManager; 
        private CampaignStatus campaignStatus;

        /// <summary>
        /// The campaign status passed here decides which callout text UpdateCalloutText shows; the
        /// view model is resolved here, so it already exists before any view is built.
        /// </summary>
        public LeaderboardFragment(CampaignStatus status)
        {
            ViewModel = IoC.Resolve<LeaderboardViewModel>();
            campaignStatus = status;
        }

        /// <summary>
        /// For the system, which recreates the fragment this way; OnCreate reads the status back
        /// from Arguments.
        /// </summary>
        public LeaderboardFragment() : this(null)
        {
        }

        public LeaderboardViewModel ViewModel { get; private set; }

        /// <summary>
        /// The status reaches the fragment through the constructor, and whether the campaign is
        /// closed is kept in Arguments too, so a recreated fragment shows the same callout.
        /// </summary>
        public static LeaderboardFragment Create(CampaignStatus status)
        {
            var fragment = new LeaderboardFragment(status)
            {
                Arguments = new Bundle()
            };
            if (status != null)
            {
                fragment.Arguments.PutString("campaignClosed", status.CampaignClosed.ToString());
            }

            return fragment;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            var campaignClosed = Arguments?.GetString("campaignClosed");
            if (campaignStatus == null && campaignClosed != null)
            {
                campaignStatus = new CampaignStatus { CampaignClosed = bool.Parse(campaignClosed) };
            }

            // Login wiring is set up only when no FacebookID is stored; for an existing player
            // none of it is created, and LoadData hides the sign-in panel.
            if (string.IsNullOrEmpty(AppSettings.FacebookID))
            {
                FacebookSdk.SdkInitialize(Activity.ApplicationContext);
                callbackManager = CallbackManagerFactory.Create();

                // These handlers only log; the player update is driven by the profile tracker
                // below, not by login success.
                var loginCallback = new FacebookCallback<LoginResult>
                {
                    HandleSuccess = loginResult =>
                    {
                        logger.V("FacebookCallback", "Success");
                    },
                    HandleCancel = () =>
                    {
                        logger.V("FacebookCallback", "Cancel");
                    },
                    HandleError = loginError =>
                    {
                        logger.V("FacebookCallback", "Error {0}", loginError.Message);
                        loginError.PrintStackTrace();
                    }
                };

                // Registering against callbackManager is what lets results forwarded in
                // OnActivityResult reach loginCallback.
                LoginManager.Instance.RegisterCallback(callbackManager, loginCallback);

                // Constructing a ProfileTracker starts tracking, and OnDestroy stops it; each
                // profile change runs FacebookProfileChanged with the new profile.
                profileTracker = new FacebookProfileTracker
                {
                    HandleProfileChanged = async profile => await FacebookProfileChanged(profile)
                };
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // attachToRoot is false because the fragment manager attaches the returned view
            // itself.
            var view = inflater.Inflate(Resource.Layout.LeaderboardFragment, container, false);
            view.SetBackgroundResource(Resource.Drawable.estabilish_background);

            var titleTextview = view.FindViewById<TextView>(Resource.Id.titleTextview);
            titleTextview.Typeface = Fonts.RouterMedium;

            backButton = view.FindViewById<ImageButton>(Resource.Id.backButton);
            backButton.Click += (sender, e) => DismissView();

            alltimeButton = view.FindViewById<Button>(Resource.Id.alltimeButton);
            lastweekButton = view.FindViewById<Button>(Resource.Id.lastweekButton);
            thisweekButton = view.FindViewById<Button>(Resource.Id.thisweekButton);

            alltimeButton.Click += async (sender, e) => await LoadData(LeaderboardType.AllTime, clearCache: false);
            lastweekButton.Click += async (sender, e) => await LoadData(LeaderboardType.LastWeek, clearCache: false);
            thisweekButton.Click += async (sender, e) => await LoadData(LeaderboardType.ThisWeek, clearCache: false);

            Fonts.Font(alltimeButton, Fonts.RouterMedium, 15);
            Fonts.Font(lastweekButton, Fonts.RouterMedium, 15);
            Fonts.Font(thisweekButton, Fonts.RouterMedium, 15);

            // The initial highlight is AllTime, which matches the first load that OnStart
            // performs.
            UpdateSegmentButtonStates(LeaderboardType.AllTime);

            listView = view.FindViewById<ListView>(Resource.Id.listview);
            // The adapter reads from the same ViewModel instance, so LoadData only needs
            // NotifyDataSetChanged to redraw it.
            listView.Adapter = new LeaderboardAdapter(this.Activity, this.ViewModel);

            loginButton = view.FindViewById<LoginButton>(Resource.Id.login_button);
            // The hidden LoginButton performs the login. SetFragment routes its activity result
            // back to this fragment's OnActivityResult, and NativeWithFallback uses the installed
            // app if available or a web dialog otherwise.
            loginButton.SetReadPermissions(readPermissions.ToArray());
            loginButton.LoginBehavior = LoginBehavior.NativeWithFallback;
            loginButton.SetFragment(this);
            loginButton.Visibility = ViewStates.Invisible;

            customFacebookButton = view.FindViewById<ImageButton>(Resource.Id.customFacebookButton);
            customFacebookButton.Click += (sender, e) =>
            {
                // CallOnClick fires the hidden button's own click handler, so the branded image
                // button starts the same login flow.
                loginButton.CallOnClick();
            };

            facebookLayout = view.FindViewById<RelativeLayout>(Resource.Id.facebookLayout);
            dividerImage = view.FindViewById<ImageView>(Resource.Id.dividerImage);

            var facebookConnectLabel = view.FindViewById<TextView>(Resource.Id.facebookConnectLabel);
            facebookConnectLabel.SetTextColor(Color.White);
            Fonts.Font(facebookConnectLabel, Fonts.RouterMedium, 14);

            // The panel and divider start invisible, and LoadData decides their final state after
            // data loads, so a signed-in player never sees the panel appear.
            facebookLayout.Visibility = ViewStates.Invisible;
            dividerImage.Visibility = ViewStates.Invisible;

            calloutLabel = view.FindViewById<TextView>(Resource.Id.calloutLabel);
            calloutLabel.Text = string.Empty;

            UpdateCalloutText();

            return view;
        }

        /// <summary>
        /// Every button is reset to the off style first, then only the chosen one is turned on; a
        /// type outside the three cases leaves all of them off.
        /// </summary>
        private void UpdateSegmentButtonStates(LeaderboardType type)
        {
            alltimeButton.SetBackgroundResource(Resource.Drawable.segment_bg_off);
            lastweekButton.SetBackgroundResource(Resource.Drawable.segment_bg_off);
            thisweekButton.SetBackgroundResource(Resource.Drawable.segment_bg_off);

            // On is opaque white; off is white at alpha 68 of 255, about 27% opacity.
            var colourOn = Color.Argb(255, 255, 255, 255);
            var colourOff = Color.Argb(68, 255, 255, 255);

            alltimeButton.SetTextColor(colourOff);
            lastweekButton.SetTextColor(colourOff);
            thisweekButton.SetTextColor(colourOff);

            switch (type)
            {
                case LeaderboardType.AllTime:
                    alltimeButton.SetBackgroundResource(Resource.Drawable.segment_bg_on);
                    alltimeButton.SetTextColor(colourOn);
                    break;
                case LeaderboardType.LastWeek:
                    lastweekButton.SetBackgroundResource(Resource.Drawable.segment_bg_on);
                    lastweekButton.SetTextColor(colourOn);
                    break;
                case LeaderboardType.ThisWeek:
                    thisweekButton.SetBackgroundResource(Resource.Drawable.segment_bg_on);
                    thisweekButton.SetTextColor(colourOn);
                    break;
            }
        }

        private void UpdateCalloutText()
        {
            // Callout1 is shown only when a status exists and the campaign is open; a null status
            // or a closed campaign gives Callout2.
            calloutLabel.Text = campaignStatus != null && !campaignStatus.CampaignClosed
                                ? AppContent.LeaderboardCallout1
                                : AppContent.LeaderboardCallout2;

            calloutLabel.SetTextColor(Colours.GrayText.ToColor());
            Fonts.Font(calloutLabel, Fonts.RouterMedium, 14);
        }

        /// <summary>
        /// Pops this fragment off the back stack, then resumes the app screen coordinator.
        /// </summary>
        private void DismissView()
        {
            Activity.FragmentManager.PopBackStack();
            IoC.Resolve<IAppScreenCoordinator>().Resume();
        }

        public override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Forwarding the result is required for loginCallback to fire after the login activity
            // returns; Result is cast to the int the SDK expects.
            callbackManager.OnActivityResult(requestCode, (int)resultCode, data);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            // The tracker is null when OnCreate skipped the login setup.
            if (profileTracker != null)
            {
                profileTracker.StopTracking();
            }
        }

        /// <summary>
        /// Because this is async void, Android does not wait for it. After a 2000 ms delay it loads
        /// all-time rankings with the cache kept, and it repeats on every start.
        /// </summary>
        public override async void OnStart()
        {
            base.OnStart();
            await Task.Delay(2000);
            await LoadData(LeaderboardType.AllTime);
        }

        /// <summary>
        /// The null checks let this run before OnCreateView has set the fields. The list is
        /// notified once before the await, to redraw the new selection, and once after data
        /// arrives.
        /// </summary>
        private async Task LoadData(LeaderboardType type, bool clearCache = false)
        {
            if (alltimeButton != null)
            {
                UpdateSegmentButtonStates(type);
            }
            if (listView != null)
            {
                ((LeaderboardAdapter)listView.Adapter).NotifyDataSetChanged();
            }

            // clearCache true (used after sign-in) calls ReloadData; button clicks and OnStart
            // pass false and call LoadData.
            if (clearCache)
            {
                await this.ViewModel.ReloadData(type);
            }
            else
            {
                await this.ViewModel.LoadData(type);
            }

            if (facebookLayout != null)
            {
                var hasPlayer = !string.IsNullOrEmpty(AppSettings.FacebookID);
                // Gone, rather than Invisible, collapses the panel's space once a player id
                // exists.
                facebookLayout.Visibility = hasPlayer ? ViewStates.Gone : ViewStates.Visible;
                dividerImage.Visibility = hasPlayer ? ViewStates.Gone : ViewStates.Visible;
            }

            if (listView != null)
            {
                ((LeaderboardAdapter)listView.Adapter).NotifyDataSetChanged();
            }
        }

        private async Task FacebookProfileChanged(Profile profile)
        {
            // A null profile means there is no current profile, so the sign-in panel and divider
            // are shown again.
            if (profile == null)
            {
                facebookLayout.Visibility = ViewStates.Visible;
                dividerImage.Visibility = ViewStates.Visible;
                return;
            }

            Logger.Debug("Facebook.ProfileChanged", "UserID: {0}", profile.Id);
            Logger.Debug("Facebook.ProfileChanged", "Name: {0}", profile.Name);
            Logger.Debug("Facebook.ProfileChanged", "FirstName: {0}", profile.FirstName);
            Logger.Debug("Facebook.ProfileChanged", "LastName: {0}", profile.LastName);

            facebookLayout.Visibility = ViewStates.Gone;
            dividerImage.Visibility = ViewStates.Gone;

            // graph request for the email address
            var request = GraphRequest.NewMeRequest(Xamarin.Facebook.AccessToken.CurrentAccessToken, this);
            var bundle = new Bundle();
            // The email comes only from the Graph request, since the profile object exposes just
            // the id and name parts. ExecuteAsync returns immediately, and the reply arrives in
            // OnCompleted.
            bundle.PutString("fields", "id,first_name,last_name,email");
            request.Parameters = bundle;
            request.ExecuteAsync();
        }

        /// <summary>
        /// Graph reply handler. Missing or null email becomes an empty string, because IsNull is
        /// true for both. The details are stored before the reload, and the reload clears the
        /// cache.
        /// </summary>
        public async void OnCompleted(JSONObject json, GraphResponse response)
        {
            // A failed request (network error or expired token) brings no reply object.
            if (json == null)
            {
                return;
            }

            Logger.Debug("OnGraphCallCompleted", json.ToString());

            // now update the player
            var firstName = json.GetString("first_name");
            var facebookId = json.GetString("id");
            var lastName = json.GetString("last_name");
            var email = json.IsNull("email") ? string.Empty : json.GetString("email");

            Logger.Debug("OnGraphCallCompleted", "GraphRequest {0} {1}", facebookId, email);
            Analytics.Instance.TrackEvent("facebook", "profile_success");

            var playerViewModel = IoC.Resolve<PlayerViewModel>();
            await playerViewModel.UpdateFacebookDetails(facebookId, firstName, lastName, email);

            // refresh the data - will remove the login/create profile fields
            await LoadData(LeaderboardType.AllTime, clearCache: true);
        }
    }
}
