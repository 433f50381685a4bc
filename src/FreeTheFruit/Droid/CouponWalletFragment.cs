/*
 * Shows the coupon wallet: a list of prizes from CouponWalletViewModel, back and help buttons that
 * jump to other app screens, and a Facebook login panel. Tapping a prize that has not expired
 * toggles its row between collapsed and barcode view, and the open row is recorded in
 * ViewModel.SelectedIndex so the adapter draws it the same way on later binds. Facebook setup
 * happens in OnCreate only when no Facebook ID is stored. A profile change then sends a Graph "me"
 * request, and its reply in OnCompleted passes the id, names and email to PlayerViewModel and
 * reloads the list. OnStart waits, loads data, waits again and then asks the view model to show
 * the Facebook prompt.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using FreeTheFruit.Core;
using Millipede.Core;
using Xamarin.Facebook;
using Xamarin.Facebook.Login;
using Xamarin.Facebook.Login.Widget;
using Xamarin.Facebook.Share;
using Org.Json;
using System.Runtime.CompilerServices;

namespace FreeTheFruit.Droid
{
	/// <summary>
	/// Acts as its own Graph callback, so the JSON reply to the "me" request arrives in OnCompleted
	/// on this fragment.
	/// </summary>
	public class CouponWalletFragment : Fragment, IViewModel<CouponWalletViewModel>, GraphRequest.IGraphJSONObjectCallback
	{
		private readonly ILogger logger;
		/// <summary>
		/// Permissions are handed to the hidden LoginButton, and the visible custom button only
		/// forwards its clicks to it.
		/// </summary>
		private List<string> readPermissions;

		private ImageButton backButton;
		private ImageButton infoButton;
		private ImageButton customFacebookButton;
		private ListView listView;
		private RelativeLayout facebookLayout;
		private LoginButton loginButton;
		private FacebookProfileTracker profileTracker;
		/// <summary>
		/// Created in OnCreate, and only when AppSettings.FacebookID is empty. It routes activity
		/// results back to the login callback registered there.
		/// </summary>
		private ICallbackManager callbackManager;

		public CouponWalletFragment()
		{
			this.logger = new Logger("CouponWallet", Logger.Levels.Verbose);

			this.readPermissions = new List<string>
			{
				"public_profile",
				"email"
			};

			// The view model is resolved at construction, before any view exists, so the adapter
			// and the click handler both work on this one instance.
			this.ViewModel = IoC.Resolve<CouponWalletViewModel>();
		}

		public CouponWalletViewModel ViewModel { get; private set; }



		public static CouponWalletFragment Create()
		{
			var fragment = new CouponWalletFragment();
			fragment.Arguments = new Android.OS.Bundle();
			return fragment;
		}



		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
		{
			View view = inflater.Inflate(Resource.Layout.CouponWalletView, container, false);

			var titleLabel = view.FindViewById<TextView>(Resource.Id.title);
			titleLabel.Typeface = Fonts.RouterMedium;

			this.backButton = view.FindViewById<ImageButton>(Resource.Id.backButton);
			this.backButton.Click += (sender, e) =>
			{
				this.DismissView();
			};

			this.infoButton = view.FindViewById<ImageButton>(Resource.Id.infoButton);
			this.infoButton.Click += (sender, e) =>
			{
				this.HelpView();
			};

			this.listView = view.FindViewById<ListView>(Resource.Id.listView);
			// The adapter reads the same ViewModel, so the SelectedIndex set in OnItemClick
			// decides which row the adapter draws expanded.
			this.listView.Adapter = new CouponWalletAdapter(this.Activity, this.ViewModel);
			this.listView.Divider = null;
			this.listView.DividerHeight = 0;
			this.listView.ItemClick += this.OnItemClick;

			this.loginButton = view.FindViewById<LoginButton>(Resource.Id.loginButton);
			this.loginButton.SetReadPermissions(this.readPermissions.ToArray());
			this.loginButton.LoginBehavior = LoginBehavior.NativeWithFallback;
			this.loginButton.SetFragment(this);
			// The SDK button stays invisible but still logs in when the custom button calls
			// CallOnClick. SetFragment makes the login result come back to this fragment's
			// OnActivityResult.
			this.loginButton.Visibility = ViewStates.Invisible;

			this.customFacebookButton = view.FindViewById<ImageButton>(Resource.Id.customFacebookButton);
			this.customFacebookButton.Click += (sender, e) =>
			{
				// Trigger Login Button for safety
				this.loginButton.CallOnClick();
			};

			this.facebookLayout = view.FindViewById<RelativeLayout>(Resource.Id.facebookLayout);
			this.facebookLayout.SetBackgroundColor(Colours.DarkPanel.ToColorWithAlpha(0.8f));

			var facebookLabel = view.FindViewById<TextView>(Resource.Id.facebookLabel);
			facebookLabel.SetTextColor(Color.White);
			Fonts.Font(facebookLabel, Fonts.RouterMedium, 14);

			// Stays hidden until LoadData decides from the stored Facebook ID whether to show it.
			this.facebookLayout.Visibility = ViewStates.Invisible;

			return view;
		}

		public override void OnActivityResult(int requestCode, [GeneratedEnum] Android.App.Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);
			// Passes the result code as an int to the callback manager, which dispatches it to the
			// login callback registered in OnCreate.
			this.callbackManager.OnActivityResult(requestCode, (int)resultCode, data);
		}

		public override async void OnCreate(Android.OS.Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// Facebook login is wired up only while no Facebook ID is stored for the player;
			// otherwise profileTracker and callbackManager stay null.
			if (string.IsNullOrEmpty(AppSettings.FacebookID))
			{

				FacebookSdk.SdkInitialize(this.Activity.ApplicationContext);
				this.callbackManager = CallbackManagerFactory.Create();

				var loginCallback = new FacebookCallback<LoginResult>
				{
					HandleSuccess = loginResult =>
					{
						this.logger.V("FacebookCallback", "Success");
						this.logger.V("FacebookCallback", "Token received");
					},
					HandleCancel = () =>
					{
						this.logger.V("FacebookCallback", "Cancel");
					},
					HandleError = loginError =>
					{
						this.logger.V("FacebookCallback", "Error {0}", loginError.Message);
						loginError.PrintStackTrace();
					}
				};
				LoginManager.Instance.RegisterCallback(this.callbackManager, loginCallback);

				// Each profile change goes to FacebookProfileChanged, which hides or shows the
				// Facebook panel and fetches the Graph details.
				this.profileTracker = new FacebookProfileTracker
				{
					HandleProfileChanged = async profile =>
					{
						await this.FacebookProfileChanged(profile);
					}
				};

			}
		}

		/// <summary>
		/// As an async void override it is not awaited, so the two one-second delays, the load and
		/// the prompt all run after OnStart has returned.
		/// </summary>
		public override async void OnStart()
		{
			base.OnStart();

			// Give it a while to load the data
			await Task.Delay(1000);

			await this.LoadData();

			// Small delay after load
			await Task.Delay(1000);

			// Show Facebook prompt
			await this.ViewModel.ShowFacebookPrompt();
		}

		public override void OnDestroy()
		{
			base.OnDestroy();
			if (this.profileTracker != null)
			{
				this.profileTracker.StopTracking();
			}
		}

		private void OnItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			this.logger.V("#OnItemClick", "{0}", e.Position);

			// Guards against a position past the end of Prizes: position 5 with 5 prizes gives
			// null, and the click is ignored.
			var prize = (e.Position < this.ViewModel.Prizes.Count) ? this.ViewModel.Prizes[e.Position] : null;

			if (prize == null || prize.IsExpired())
			{
				return;
			}
			this.logger.V("#OnItemClick", "{0} {1} {2} {3}", e.Position, prize.programid, prize.type, prize.status);

			// Tag holds the CouponViewHolder set by CouponWalletAdapter.GetView; a row without one
			// is left alone.
			var viewHolder = e.View.Tag as CouponViewHolder;
			if (viewHolder == null)
			{
				return;
			}

			// Collapsing sets SelectedIndex to -1, which matches no position. Expanding records
			// this position so that a later GetView keeps this row open.
			if (viewHolder.Expanded)
			{
				this.ViewModel.SelectedIndex = -1;
				viewHolder.Collapse();
			}
			else
			{
				this.ViewModel.SelectedIndex = e.Position;
				viewHolder.ShowBarcode();
			}
		}

		/// <summary>
		/// Loads the prizes, shows the Facebook panel only when no Facebook ID is stored, then
		/// refreshes the list. The null checks skip the view work if the views have not been
		/// created.
		/// </summary>
		private async Task LoadData()
		{
			// Load Coupon List
			await this.ViewModel.LoadData();

			if (this.facebookLayout != null)
			{
				var hideFacebook = !string.IsNullOrEmpty(AppSettings.FacebookID);
				this.facebookLayout.Visibility = hideFacebook ? ViewStates.Gone : ViewStates.Visible;
			}

			// Update rest of UI
			if (this.listView != null)
			{
				((CouponWalletAdapter)this.listView.Adapter).NotifyDataSetChanged();
			}
		}

		private void DismissView()
		{
			// Pops this fragment off the back stack, then asks the coordinator for the home screen
			// with no data.
			this.Activity.FragmentManager.PopBackStack();
			IoC.Resolve<IAppScreenCoordinator>().JumpToScreen(AppScreens.Home, null);
		}

		private void HelpView()
		{
			// Reuses the terms screen to show the coupon help text without its extra buttons or
			// image.
			var data = new AppScreenData
			{
				Title = "Coupon wallet",
				Content = AppContent.CouponHelp,
				HideExtraButtons = true,
				HideImage = true,
			};
			IoC.Resolve<IAppScreenCoordinator>().JumpToScreen(AppScreens.Terms, data);
		}

		private async Task FacebookProfileChanged(Xamarin.Facebook.Profile profile)
		{
			// A null profile shows the Facebook panel again.
			if (profile != null)
			{
				Logger.Debug("Facebook.ProfileChanged", "UserID: {0}", profile.Id);
				Logger.Debug("Facebook.ProfileChanged", "Name: {0}", profile.Name);
				Logger.Debug("Facebook.ProfileChanged", "FirstName: {0}", profile.FirstName);
				Logger.Debug("Facebook.ProfileChanged", "LastName: {0}", profile.LastName);

				// Hide delete profile function
				this.facebookLayout.Visibility = ViewStates.Gone;

				// Asks only for id, first_name, last_name and email on the current token. The
				// reply reaches OnCompleted because this fragment is the callback.
				var request = GraphRequest.NewMeRequest(Xamarin.Facebook.AccessToken.CurrentAccessToken, this);
				var parameters = new Bundle();
				parameters.PutString("fields", "id,first_name,last_name,email");
				request.Parameters = parameters;
				request.ExecuteAsync();
			}
			else
			{
				this.facebookLayout.Visibility = ViewStates.Visible;
			}
		}

		public async void OnCompleted(Org.Json.JSONObject json, GraphResponse response)
		{
			Logger.Debug("OnGraphCallCompleted", json.ToString());
			var facebookId = json.GetString("id");
			var firstName = json.GetString("first_name");
			var lastName = json.GetString("last_name");
			// Only email is treated as optional: when it is absent or null it becomes an empty
			// string.
			var email = !json.IsNull("email") ? json.GetString("email") : string.Empty;

			Logger.Debug("OnGraphCallCompleted", "GraphRequest {0} {1}", facebookId, email);
			Analytics.Instance.TrackEvent("facebook", "profile_success");

			// Update Player details
			var player = IoC.Resolve<PlayerViewModel>();
			// Runs before the reload, so the list is refreshed only after the player record has
			// been updated.
			await player.UpdateFacebookDetails(facebookId, firstName, lastName, email);

			// Refresh list view
			await this.LoadData();
		}
	}
}
