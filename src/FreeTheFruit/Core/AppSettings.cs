/*
 * Persists the player's identity, progress, tutorial flags and hint flags through the
 * Plugin.Settings store, caching several values in static fields after the first read. The setters
 * of the user ID, Facebook ID, token and rescued-fruit count write to the store only when the
 * value changes, then call Update, which stores a SHA-1 hash of the user ID, token and
 * rescued-fruit count. Validate recomputes that hash and, on a mismatch, clears the stored user
 * and tutorial values. As a result, a change to those three stored values that skips the setters
 * is caught on the next Validate. Some flags are plain auto-properties that live only in memory
 * and reset when the process restarts.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using FreeTheFruit.Core;
using Millipede.Core;
using Plugin.Settings.Abstractions;
using Plugin.Settings;

namespace FreeTheFruit.Core
{
	public static class AppSettings
	{
		/// <summary>
		/// Settings key under which Update stores the hash and from which Validate reads it.
		/// </summary>
		private const string HashKey = "tmp";
		private const string UserIdKey = "user.id";
		private const string UserGuidKey = "user.guid";
		private const string UserTokenKey = "user.token";
		private const string UserDeviceKey = "user.device.id";
        private const string UserFacebookIDKey = "user.facebook.id";
		private const string FruitBlendedKey = "user.fruitblended";
		private const string LastBlendedDateKey = "user.lastblended.date";
		private const string SegmentNumberKey = "user.segmentnumber";

		private const string Round1TutorialCompleteKey = "user.tutorialcomplete.round1";
		private const string BossTutorialCompleteKey = "user.tutorialcomplete.boss";
		private const string BlenderTutorialCompleteKey = "user.tutorialcomplete.blender";
		private const string VictoryBlenderTutorialCompleteKey = "user.tutorialcomplete.blender.victory";

		private const string SeenLightsOutHintKey = "user.hints.lightsout";
		private const string SeenAnvilHintKey = "user.hints.anvil";
		private const string SeenRogueFruitHintKey = "user.hints.roguefruit";

		private const string UserDismissedReviewPromptKey = "user.reviewprompt.dismissed";
        private const string UserDismissedFacebookPromptKey = "user.facebookprompt.dismissed";

		/// <summary>
		/// Tag names for use with OneSignal.SendTag; only the fruit-to-blend tag is sent from this
		/// class.
		/// </summary>
		public const string OneSignalTagFacebookLoggedIn = "fbLoggedIn";
		public const string OneSignalTagFruitToBlend = "fruitToBlend";
		public const string OneSignalTagHasBlended = "hasBlendedFruit";
		public const string OneSignalTagSegmentNumber = "segmentNumber";

		/// <summary>
		/// Null means the value has not yet been read from the store. After the first get or set,
		/// the field answers on its own without touching settings.
		/// </summary>
		private static int? userID;
		private static string facebookID;
		private static string userToken;
		private static int? fruitBlended;

		private static bool? round1TutorialComplete;
		private static bool? bossTutorialComplete;
		private static bool? blenderTutorialComplete;
		private static bool? victoryBlenderTutorialComplete;

        private static ISettings Settings
        {
            get
            {
                return CrossSettings.Current;
            }
        }

		#region Public properties

		public static int UserID {
			get {
				if (userID != null)
				{
					return userID.Value;
				}

				// A missing stored ID reads as 0.
				userID = Settings.GetValueOrDefault<int>(UserIdKey, 0);
				return userID.Value;
			}
            set {
				if(userID == null || userID.Value != value)
				{
					Settings.AddOrUpdateValue(UserIdKey, value);
				}

				userID = value;
				Update();
			}
		}

		public static string FacebookID {
			get {
                // This getter does not fill the cache, so until a value is set in this process
                // every read goes to the store; UserToken behaves the same way.
                return (facebookID != null) ? facebookID : Settings.GetValueOrDefault<string>(UserFacebookIDKey, null);
			}
            set {
				if(facebookID != value)
				{
					Settings.AddOrUpdateValue(UserFacebookIDKey, value);
				}

				facebookID = value;
				// FacebookID is not one of the hashed values, so this Update stores the same hash
				// unless the ID, token or fruit count has changed.
				Update();
			}
		}

		/// <summary>
		/// UserGuid and UserDeviceToken go straight to the store and are not part of the hash.
		/// </summary>
		public static string UserGuid
		{
			get
			{
				return Settings.GetValueOrDefault<string>(UserGuidKey, null);
			}
			set
			{
				Settings.AddOrUpdateValue(UserGuidKey, value);
			}
		}

		public static string UserToken
		{
			get
			{
				return (userToken != null) ? userToken : Settings.GetValueOrDefault<string>(UserTokenKey, null);
			}
            set {
				if(userToken != value)
				{
					Settings.AddOrUpdateValue(UserTokenKey, value);
				}

				userToken = value;
				Update();
			}
		}

		public static string UserDeviceToken
		{
			get
			{
				return Settings.GetValueOrDefault<string>(UserDeviceKey, null);
			}
			set
			{
				Settings.AddOrUpdateValue(UserDeviceKey, value);
			}
		}

		/// <summary>
		/// Not persisted: this and the other auto-properties in the class reset to false or 0 on
		/// each app start.
		/// </summary>
		public static bool LastSeenBlendingFruit
		{
			get;
			set;
		}

		public static int PlayCounter
		{
			get;
			set;
		}

		public static int RescuedFruit
		{
			get {

				if (fruitBlended != null)
				{
					return fruitBlended.Value;
				}

				fruitBlended = Settings.GetValueOrDefault<int>(FruitBlendedKey, 0);
				return fruitBlended.Value;
			}

			set {

				if(fruitBlended == null || fruitBlended.Value != value)
				{
					Settings.AddOrUpdateValue(FruitBlendedKey, value);
				}
                
				fruitBlended = value;
				Update();
				// The count is sent to OneSignal as a tag on every set, even when the stored value
				// did not change.
				Com.OneSignal.OneSignal.SendTag(OneSignalTagFruitToBlend, fruitBlended.ToString());
			}
		}

		public static DateTime LastBlendedDate
		{
			get {
				// Reads DateTime.MinValue when nothing has been stored.
				return Settings.GetValueOrDefault<DateTime>(LastBlendedDateKey, default(DateTime));
			}
			set {
					Settings.AddOrUpdateValue(LastBlendedDateKey, value);
				}
		}

		public static int SegmentNumber
		{
			get {
				return Settings.GetValueOrDefault<int>(SegmentNumberKey, 0);
			}
			set {
				Settings.AddOrUpdateValue(SegmentNumberKey, value);
			}
		}

		/// <summary>
		/// The tutorial flags use the same lazy cache and write-on-change pattern as UserID. Their
		/// setters do not call Update because these flags are not hashed.
		/// </summary>
		public static bool CompletedRound1Tutorial {
			get {
				if (round1TutorialComplete != null)
				{
					return round1TutorialComplete.Value;
				}

				round1TutorialComplete = Settings.GetValueOrDefault<bool>(Round1TutorialCompleteKey, false);
				return round1TutorialComplete.Value;
			}
			set {
				if(round1TutorialComplete == null || round1TutorialComplete.Value != value)
				{
					Settings.AddOrUpdateValue(Round1TutorialCompleteKey, value);
				}

				round1TutorialComplete = value;
			}
		}

		public static bool CompletedBossTutorial {
			get {
				if (bossTutorialComplete != null)
				{
					return bossTutorialComplete.Value;
				}

				bossTutorialComplete = Settings.GetValueOrDefault<bool>(BossTutorialCompleteKey, false);
				return bossTutorialComplete.Value;
			}
			set {
				if(bossTutorialComplete == null || bossTutorialComplete.Value != value)
				{
					Settings.AddOrUpdateValue(BossTutorialCompleteKey, value);
				}

				bossTutorialComplete = value;
			}
		}

		public static bool BlenderTutorialComplete {
			get {
				if (blenderTutorialComplete != null)
				{
					return blenderTutorialComplete.Value;
				}

				blenderTutorialComplete = Settings.GetValueOrDefault<bool>(BlenderTutorialCompleteKey, false);
				return blenderTutorialComplete.Value;
			}
			set {
				if(blenderTutorialComplete == null || blenderTutorialComplete.Value != value)
				{
					Settings.AddOrUpdateValue(BlenderTutorialCompleteKey, value);
				}

				blenderTutorialComplete = value;
			}
		}

		public static bool ShowGameVictoryBlenderTutorial
		{
			get;
			set;
		}



		public static bool VictoryBlenderTutorialComplete {
			get {
				if (victoryBlenderTutorialComplete != null)
				{
					return victoryBlenderTutorialComplete.Value;
				}

				victoryBlenderTutorialComplete = Settings.GetValueOrDefault<bool>(VictoryBlenderTutorialCompleteKey, false);
				return victoryBlenderTutorialComplete.Value;
			}
			set {
				if(victoryBlenderTutorialComplete == null || victoryBlenderTutorialComplete.Value != value)
				{
					Settings.AddOrUpdateValue(VictoryBlenderTutorialCompleteKey, value);
				}

				victoryBlenderTutorialComplete = value;
			}
		}

		public static bool ShowAfterBlenderTutorial
		{
			get;
			set;
		}

		/// <summary>
		/// The hint and prompt flags read and write the store on every access, with no static
		/// cache.
		/// </summary>
		public static bool SeenAnvilHint {
			get {
				return Settings.GetValueOrDefault<bool>(SeenAnvilHintKey, false);
			}
			set {
				Settings.AddOrUpdateValue(SeenAnvilHintKey, value);
			}
		}

		public static bool SeenLightsOutHint {
			get {
				return Settings.GetValueOrDefault<bool>(SeenLightsOutHintKey, false);
			}
			set {
				Settings.AddOrUpdateValue(SeenLightsOutHintKey, value);
			}
		}

		public static bool SeenRogueFruitHint {
			get {
				return Settings.GetValueOrDefault<bool>(SeenRogueFruitHintKey, false);
			}
			set {
				Settings.AddOrUpdateValue(SeenRogueFruitHintKey, value);
			}
		}

		/// <summary>
		/// Stores the last count of fruit the user blended so we can animate after login.
		/// </summary>
		/// <value>The last fruit blended.</value>
		public static int LastFruitBlended {
			get;
			set;
		}

		/// <summary>
		/// Internal flag to show review prompt
		/// </summary>
		public static bool FlagShowReviewPrompt {
			get;
			set;
		}
		public static bool HasUserDismissedReviewPrompt {
			get {
				return Settings.GetValueOrDefault<bool>(UserDismissedReviewPromptKey, false);
			}
			set {
				Settings.AddOrUpdateValue(UserDismissedReviewPromptKey, value);
			}
		}

		public static bool HasUserDismissedFacebookPrompt {
			get {
				return Settings.GetValueOrDefault<bool>(UserDismissedFacebookPromptKey, false);
			}
			set {
				Settings.AddOrUpdateValue(UserDismissedFacebookPromptKey, value);
			}
		}

		#endregion

		#region Public public methods

		public static void Clear()
		{
			// Removes the stored hash, user and tutorial values, and forgets their cached copies, so
			// getters read the store again and setters write to it.
			Settings.Remove(HashKey);
			Settings.Remove(UserIdKey);
			Settings.Remove(UserGuidKey);
			Settings.Remove(UserTokenKey);
			Settings.Remove(FruitBlendedKey);
			Settings.Remove(Round1TutorialCompleteKey);
			Settings.Remove(BossTutorialCompleteKey);
			Settings.Remove(BlenderTutorialCompleteKey);
			Settings.Remove(VictoryBlenderTutorialCompleteKey);

			userID = null;
			userToken = null;
			fruitBlended = null;
			round1TutorialComplete = null;
			bossTutorialComplete = null;
			blenderTutorialComplete = null;
			victoryBlenderTutorialComplete = null;
		}

		public static void SaveUserTokenValues(int userid, string token)
		{
				// Each setter calls Update, so the hash is written twice; the second write, after
				// UserToken is set, covers both new values.
				UserID = userid;
				UserToken = token;
        }

		#endregion

		#region Private methods

		private static byte[] ComputeHash(string value)
		{
			var bytes = Encoding.UTF8.GetBytes(value);
			// SHA-1 over the UTF-8 bytes yields a 20-byte digest.
			return SHA1.Create().ComputeHash(bytes);
		}

		private static void Update()
		{
			// compute a hash from the username & token.
			var hash = GenerateHash();

			// save the hash
			Settings.AddOrUpdateValue(HashKey, hash);
		}

		private static string GenerateHash()
		{
			// The getters used here fill the static caches if needed. For example, user 42 with
			// token abc and 7 rescued fruit hashes the text "42-abc-7"; a null token joins as
			// empty, giving "42--7".
			var values = new string[] {
				UserID.ToString(),
				UserToken,
				RescuedFruit.ToString()
			};

			var value = string.Join("-", values);

			// convert the computed hash into a base64 safe filename
			return ComputeHash(value).ToBase64StringSafeFilename();
		}

		public static bool Validate()
		{
			// Validate only compares and never writes a hash, so a new user gets one on the first
			// setter call that runs Update.
			var computedHash = GenerateHash();

			var hash = Settings.GetValueOrDefault<string>(HashKey, null);

			// if we don't have a hash, we probably are a new user!
			if (!string.IsNullOrEmpty(hash) && hash != computedHash)
			{
				Clear();
				return false;
			}

			return true;
		}

		#endregion
	}}
