/*
 * Tracks the player's account state and calls PlayerService. The constructor sets Status from the
 * stored UserID and UserToken. Register creates an account whose username and email use a fresh
 * GUID with a fixed password, then logs in; a successful Login stores the returned token values in
 * AppSettings. CheckToken and ShowVersionAlert call the service only when both an ID and a token
 * are stored. UpdateFacebookDetails links Facebook and, if the server returns a different player
 * id, logs out, logs in as that player and reloads the coupon wallet.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace FreeTheFruit.Core
{
	public class PlayerViewModel
	{
		private readonly PlayerService service;
		private const string DefaultPassword = "<default-password>";

		public PlayerViewModel ()
		{
			this.service = new PlayerService();
			Status = PlayerStatus.None;
			
			if (AppSettings.UserID > 0)
			{
				Status = PlayerStatus.Registered;

				if (!string.IsNullOrEmpty(AppSettings.UserToken))
				{
					Status = PlayerStatus.Authenticated;
				}
			}
		}

		public PlayerStatus Status { get; private set;}

		public async Task<bool> Register()
		{
			var userGuid = Guid.NewGuid();
			// The "N" format gives 32 hex digits with no hyphens, which is used as both the
			// username and the start of the email.
			var userGuidAsString = userGuid.ToString("N");
			var player = await service.Create(userGuidAsString, DefaultPassword, userGuidAsString + "@players.example");
			
			if (player != null)
			{
				AppSettings.UserGuid = userGuidAsString;
				Status = PlayerStatus.Registered;

				// Status stays Registered if this login fails, and the GUID is already saved for a
				// later Login() call.
				return await Login(userGuidAsString, DefaultPassword);
			}

			return false;
		}
			
		public async Task<bool> Login(string usr = null)
		{
			// A null or empty name falls back to the saved GUID.
			if (string.IsNullOrEmpty(usr))
			{
				usr = AppSettings.UserGuid;
			}

			return await Login(usr, DefaultPassword);
		}

		public async Task<bool> Login(string usr, string pwd)
		{
			var token = await service.Login(usr, pwd);
			if (token != null)
			{
                AppSettings.SaveUserTokenValues(token.userId, token.id);
				AppSettings.UserGuid = usr;
				Status = PlayerStatus.Authenticated;

				Millipede.Core.Logger.Debug("Login", "UserId:{0} TTL: {1} mins", token.userId, token.ttl / 60);
				return true;
			}

			return false;
		}

		public async Task<bool> CheckToken()
		{
			if (AppSettings.UserID > 0)
			{
				if (!string.IsNullOrEmpty(AppSettings.UserToken))
				{	
					var player = await service.Status();
					if (player != null)
					{
						Millipede.Core.Logger.Debug("CheckToken", "Username={0}", player.username);
						Millipede.Core.Logger.Debug("CheckToken", "Facebookid={0}", player.facebookId);

						if (!string.IsNullOrEmpty(player.facebookId))
						{
							AppSettings.FacebookID = player.facebookId;
							Com.OneSignal.OneSignal.SendTag("fbLoggedIn", "true");
						}

						Status = PlayerStatus.Authenticated;
						return true;
					}
				}

				// Reached when the token is empty or the status call returns null, so an account
				// that still has an ID is downgraded to Registered.
				Status = PlayerStatus.Registered;
			}
			else
			{
				Status = PlayerStatus.None;
			}

			return false;
		}

		public async Task<bool> ShowVersionAlert()
		{
			if (AppSettings.UserID > 0 && !string.IsNullOrEmpty(AppSettings.UserToken))
			{
				var details = await service.Version();
				if (details != null && details.updateAlert)
				{
					return true;
				}
			}

			return false;
		}

		public async Task UpdateFacebookDetails(string facebookId, string firstName, string lastName, string email)
		{
			var player = await service.Facebook(facebookId, firstName, lastName, email);
			if (player != null)
			{
				AppSettings.FacebookID = facebookId;
				var analytics = Analytics.Instance;
				analytics.TrackEvent("facebook", "details_updated");
				Com.OneSignal.OneSignal.SendTag("fbLoggedIn", "true");

				// A different id means the Facebook account belongs to another player, so the
				// session is switched to that player's username before the wallet is reloaded.
				if (AppSettings.UserID != player.id)
				{
                    await service.Logout();
                    var loggedIn = await Login(player.username, DefaultPassword);
					if (loggedIn)
					{
						analytics.TrackEvent("facebook", "relogin");

						var wallet = Millipede.Core.IoC.Resolve<CouponWalletViewModel>();
						await wallet.LoadData();
					}
				}
			}
		}
	}
}
