/*
 * Wraps each backend player call (sign-up, login, logout, status, version check, coupons, social
 * sign-in, blend prize, redeem, score) in an async method. Each method builds a request through
 * Api, deserializes the response, and returns the result. If a FlurlHttpException occurs, it is
 * reported to Analytics and the method returns null, or false for Logout. Other exception types
 * are not caught.
 */
using System.Threading.Tasks;
using Millipede.Core;
using Flurl.Http;

namespace FreeTheFruit.Core {
	public class PlayerService {
		/// <summary>
		/// Supplies the device name, model and app version sent by Version and Facebook.
		/// </summary>
		readonly IDeviceIdService deviceService;

		public PlayerService() {
			deviceService = IoC.Resolve<IDeviceIdService>();
		}

		public async Task<Player> Create(string username, string password, string email) {
			try {
				var payload = new {
					username = username,
					password = password,
					email = email
				};
				// Create and Login use Api.Url rather than Api.UrlWithToken.
				var response = await Api.Url("players").PostJsonAsync(payload);
				return await Api.DeserializeJson<Player>(response);
			} catch (FlurlHttpException fe) {
				Analytics.Instance.TrackError(fe);
			}
			return null;
		}

		public async Task<AccessToken> Login(string username, string password) {
			try {
				var payload = new {
					username = username,
					password = password
				};
				var response = await Api.Url("players/login").PostJsonAsync(payload);
				return await Api.DeserializeJson<AccessToken>(response);
			} catch (FlurlHttpException fe) {
				Analytics.Instance.TrackError(fe);
			}
			return null;
		}

		public async Task<bool> Logout() {
			try {
				var response = await Api.UrlWithToken("players/logout").PostAsync(null);
				// A non-success status makes Flurl throw by default, so false normally comes from
				// the catch below.
				return response.IsSuccessStatusCode;
			} catch (FlurlHttpException fe) {
				Analytics.Instance.TrackError(fe);
			}
			return false;
		}

		public async Task<Player> Status() {
			try {
				// Allowing 4xx means those responses don't throw. Their body is deserialized as a
				// Player instead, so callers may get a Player built from an error reply.
				var response = await Api.UrlWithToken("players/status").AllowHttpStatus("4xx").GetAsync();
				return await Api.DeserializeJson<Player>(response);
			} catch (FlurlHttpException fe) {
				Analytics.Instance.TrackError(fe);
			}
			return null;
		}

		public async Task<VersionCheck> Version() {
			try {
				var deviceId = deviceService.DeviceId;
				// A device Name "Pixel" and ModelName "XL" give "Pixel (XL)".
				var modelName = string.Format("{0} ({1})", deviceService.Name, deviceService.ModelName);
				// The version name is dotted ("1.0") whatever the device's locale. Only
				// FlurlHttpException is caught, so a version string that can't be converted to a
				// double escapes to the caller.
				var version = System.Convert.ToDouble(deviceService.AppVersion, System.Globalization.CultureInfo.InvariantCulture);
				var payload = new {
					version = version,
					deviceName = modelName,
					deviceId = deviceId
				};
				var response = await Api.UrlWithToken("players/version").AllowHttpStatus("4xx").PostJsonAsync(payload);
				return await Api.DeserializeJson<VersionCheck>(response);
			} catch (FlurlHttpException fe) {
				Analytics.Instance.TrackError(fe);
			}
			return null;
		}

		public async Task<Prize[]> Prizes() {
			try {
				// The path is filled from AppSettings.UserID, which must already hold the player's
				// id.
				var response = await Api.UrlWithToken("players/{0}/coupons", AppSettings.UserID).GetAsync();
				return await Api.DeserializeJson<Prize[]>(response);
			} catch (FlurlHttpException fe) {
				Analytics.Instance.TrackError(fe);
			}
			return null;
		}

		public async Task<Player> Facebook(string facebookId, string firstName, string lastName, string email) {
			try {
				var modelName = string.Format("{0} ({1})", deviceService.Name, deviceService.ModelName);
				var payload = new {
					facebookId = facebookId,
					firstName = firstName,
					lastName = lastName,
					email = email,
					deviceName = modelName
				};
				var response = await Api.UrlWithToken("players/facebook").PostJsonAsync(payload);
				return await Api.DeserializeJson<Player>(response);
			} catch (FlurlHttpException fe) {
				Analytics.Instance.TrackError(fe);
			}
			return null;
		}

		public async Task<Prize> Blend(int score) {
			try {
				var response = await Api.UrlWithToken("players/blend?score={0}", score).PostAsync(null);
				var prize = await Api.DeserializeJson<Prize>(response);
				// A reply with id 0, or a missing name or barcode, is treated as no prize and
				// yields null.
				if (prize != null && prize.id > 0 && !string.IsNullOrEmpty(prize.name) && !string.IsNullOrEmpty(prize.barcode)) {
					return prize;
				}
			} catch (FlurlHttpException fe) {
				Analytics.Instance.TrackError(fe);
			}
			return null;
		}

		public async Task<Prize> Redeem(int id) {
			try {
				// The prize id travels in the query string and the POST has no body, as in Blend.
				var response = await Api.UrlWithToken("players/redeem?prize={0}", id).PostAsync(null);
				return await Api.DeserializeJson<Prize>(response);
			} catch (FlurlHttpException fe) {
				Analytics.Instance.TrackError(fe);
			}
			return null;
		}

		public async Task<Score> Score(int score) {
			try {
				var payload = new {
					score = score
				};
				// Unlike Blend, the score is sent as a JSON body.
				var response = await Api.UrlWithToken("players/score").PostJsonAsync(payload);
				return await Api.DeserializeJson<Score>(response);
			} catch (FlurlHttpException fe) {
				Analytics.Instance.TrackError(fe);
			}
			return null;
		}
	}
}
