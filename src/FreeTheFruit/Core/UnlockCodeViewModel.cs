/*
 * Redeems bonus codes and stores per-player cached data on disk. UnlockCodeViewModel checks a
 * code, enforces a 24-hour gap since the newest redemption, and picks a reward from the history of
 * earlier redemptions. It saves the whole history through an ICacheDataProvider under one key.
 * Init must run to reload that history, and Current and Activated then work on the first entry not
 * yet activated. CacheDirectoryManager maps cache keys to hashed file names inside a folder hashed
 * from the current user ID, and remembers both in one dictionary that Clear and Purge reset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Millipede.Core;

namespace FreeTheFruit.Core {
	public class UnlockCodeViewModel {
		/// <summary>
		/// Minimum gap between two redemptions, measured from the newest Unlocked timestamp.
		/// </summary>
		public static TimeSpan TimeGateDuration = new TimeSpan (24, 0, 0);

		/// <summary>
		/// Returns true only when the code is in UnlockCodeValues and the time gate is open; it
		/// then appends the chosen reward and saves it. On failure, result holds the message to
		/// show.
		/// </summary>
		public bool Unlock (string code, out string result)
		{
			result = string.Empty;
			// The input is upper-cased (whatever the device's language) before the lookup, so
			// matching ignores case only while the list entries stay upper case.
			if (string.IsNullOrEmpty (code) || !UnlockCodeValues.Contains (code.ToUpperInvariant ())) {
				result = AppContent.UnlockCodeInvalid;
				return false;
			}

			if (!CanUnlockAnotherCode (out result)) {
				return false;
			}
			var item = UnlockAnotherCode (code);
			SaveCache (item);
			return true;
		}

		/// <summary>
		/// Chooses a reward from the existing history. The first two redemptions pick Supernovas or
		/// DoubleFruit at random, and the next one with no gold entry picks FruitShower or
		/// ExtraLife. After that, the reward is chosen so each kind keeps its share.
		/// </summary>
		UnlockCode UnlockAnotherCode (string code)
		{
			if (UnlockedCodes.Count (x => x.CodeType == UnlockCodeTypes.Normal) < 2)
				return Create (MilliMath.RandomInt (0, 100) > 50 ? UnlockCodes.Supernovas : UnlockCodes.DoubleFruit, code);

			if (UnlockedCodes.None (x => x.CodeType == UnlockCodeTypes.Gold))
				return Create (MilliMath.RandomInt (0, 100) > 50 ? UnlockCodes.FruitShower : UnlockCodes.ExtraLife, code);

			float goldCodes = UnlockedCodes.Count (x => x.CodeType == UnlockCodeTypes.Gold);
			var ratio = goldCodes / UnlockedCodes.Count;

			// Since 0.33333334f is 1f/3f, exactly one gold in three counts as low. With 2 normal
			// and 1 gold, the ratio is 0.333…, so another gold is chosen: FruitShower if at most
			// half of the golds are FruitShower.
			if (ratio <= 0.33333334f) {
				var fruitShowerRatio = UnlockedCodes.Count (x => x.Code == UnlockCodes.FruitShower) / goldCodes;
				return Create (fruitShowerRatio <= 0.5f ? UnlockCodes.FruitShower : UnlockCodes.ExtraLife, code);
			}

			float normalCodes = UnlockedCodes.Count (x => x.CodeType == UnlockCodeTypes.Normal);
			var supernovasRatio = UnlockedCodes.Count (x => x.Code == UnlockCodes.Supernovas) / normalCodes;
			// For example, with 3 normal entries and 2 gold ones, the gold ratio is 0.4, so the
			// branch above is skipped. If 1 of the 3 normals is Supernovas, the share is 0.333…
			// and Supernovas is chosen.
			if (supernovasRatio <= 0.33333334f)
				return Create (UnlockCodes.Supernovas, code);

			var doubleFruitRatio = UnlockedCodes.Count (x => x.Code == UnlockCodes.DoubleFruit) / normalCodes;

			return Create (doubleFruitRatio <= 0.33333334f ? UnlockCodes.DoubleFruit : UnlockCodes.ExtraMoves, code);
		}

		public bool CanUnlockAnotherCode (out string result)
		{
			result = string.Empty;

			TimeSpan remaining;
			// The TimeSpan is formatted as hh:mm:ss into the time-gated message.
			if (!CanUnlockAnotherCode (null, out remaining)) {
				result = string.Format (AppContent.UnlockCodeTimeGated, remaining.ToString ("hh\\:mm\\:ss"));
				return false;
			}
			return true;
		}

		bool CanUnlockAnotherCode (string code, out TimeSpan result)
		{
			result = new TimeSpan ();
			// With an empty history there is nothing to wait for.
			var data = UnlockedCodes.OrderByDescending (x => x.Unlocked).ToList ();
			if (data.None ()) {
				return true;
			}
			var max = data.First ().Unlocked;
			// Example: the newest code was unlocked at 10:00 UTC and it is now 16:00, so the
			// remaining time is 18:00:00 and the gate stays closed.
			result = max.Add (TimeGateDuration).Subtract (DateTime.UtcNow);
			return DateTime.UtcNow > max.Add (TimeGateDuration);
		}

		static UnlockCode Create (UnlockCodes code, string value)
		{
			return new UnlockCode {
				Code = code,
				CodeType = code.CodeType (),
				CodeValue = value,
				Unlocked = DateTime.UtcNow
			};
		}

		public void Activated ()
		{
			if (Current == null)
				return;
			// This is the entry that Current returns, so it is not null after the check above.
			var item = UnlockedCodes.FirstOrDefault (x => !x.IsActivated);
			item.IsActivated = true;
			SaveCache ();

			// add 400 rescued fruit for fruit shower
			if (item.Code == UnlockCodes.FruitShower) {
				AppSettings.RescuedFruit += 400;
			}
		}

		readonly ICacheDataProvider cache;

		public UnlockCodeViewModel (ICacheDataProvider cache)
		{
			this.cache = cache;
			UnlockedCodes = new List<UnlockCode> ();
		}
	
		public bool HasUnlockCode {
			get {
				return Current != null;
			}
		}

		public UnlockCode Current {
			get {
				return UnlockedCodes.FirstOrDefault (x => !x.IsActivated);
			}
		}

		public List<UnlockCode> UnlockedCodes { get; private set; }

		public void Init ()
		{
			// When nothing is cached, the in-memory list stays as it was.
			var data = cache.Get<List<UnlockCode>> ("unlockcodes");
			if (data == null) {
				return;
			}
			UnlockedCodes.Clear ();
			UnlockedCodes.AddRange (data);
		}

		void SaveCache (UnlockCode item = null)
		{
			if (item != null) {
				UnlockedCodes.Add (item);
			}
			// The whole list is written each time, not just the new item.
			cache.Set ("unlockcodes", UnlockedCodes);
		}

		public static List<string> UnlockCodeValues = new List<string> {
			"GGIATVCJY",
			"WXFNJVOBM",
			"ZHYGEKYDJ",
			"VWYAUKFKW",
			"VYCRMTUUE",
			"HJXNOCZPJ",
			"EDAUNKMDQ",
			"DLAZKTHQU",
			"HAFEUAEEX",
			"HENUKKNWJ",
			"WRJIUIXRG",
			"YCWBBYGEA",
			"MNJHAAYZV",
			"ROHJLCBCW",
			"GPPHJAJYN",
			"NKLUQSPQS",
			"PBCZFNVEC",
			"ENAQZQBQP",
			"NEHXQPISJ",
			"SBUMYGCAK",
			"IJAKTSUMV",
			"OXTZQXSCT",
			"MTLCJEPQI",
			"QMTTUGRJQ",
			"LYKKUYYJZ",
			"RQLQNBPGT",
			"YRUBISEMS",
			"WGZYQPBUV",
			"ESHYTOQTV",
			"VPCUGNMYW",
		};

		public const int ExtraMoves = 5;
	}

	public class CacheDirectoryManager : ICacheDirectoryManager {

		/// <summary>
		/// One memo for two mappings: user ID to folder path, and cache key to file name.
		/// </summary>
		Dictionary<string, string> CacheKeyHashedBase64Values;

		public CacheDirectoryManager ()
		{
			CacheFolderPath = GetCacheFolderPath();
			CacheKeyHashedBase64Values = new Dictionary<string, string> ();
		}
			
		public void Clear ()
		{
			CacheKeyHashedBase64Values.Clear ();
		}

		public string CacheFolderPath { get; private set; }

		static string GetCacheFolderPath ()
		{
			var dirPath = Environment.GetFolderPath (Environment.SpecialFolder.Personal);
			// The cache path is the Library/Caches folder next to the personal folder.
			var cacheFolderPath = Path.Combine (dirPath, "..", "Library", "Caches");
			Logger.Debug ("GetCacheFolderPath", "{0}", cacheFolderPath);
				
			return cacheFolderPath;
		}

		string GetPathForUserId ()
		{
			var userId = AppSettings.UserID.ToString ();
			if (CacheKeyHashedBase64Values.ContainsKey (userId)) {
				return CacheKeyHashedBase64Values [userId];
			}
			// The user ID is SHA-1 hashed and Base64-encoded into a safe folder name. The folder
			// is created the first time the ID is looked up.
			var name = ComputeHash (userId).ToBase64StringSafeFilename ();
			var path = Path.Combine (CacheFolderPath, name);
			Logger.Debug ("GetPathForUserId", "{0} {1}", userId, path);
			CacheKeyHashedBase64Values.Add (userId, path);
			{ // Ensure path was created
				if (!Directory.Exists (path)) {
					Directory.CreateDirectory (path);
				}
			}
			return path;
		}

		static byte[] ComputeHash (string value)
		{
			SHA1 sha = new SHA1CryptoServiceProvider ();
			return sha.ComputeHash (Encoding.UTF8.GetBytes (value));
		}

		public string GetCacheFilePath (string key)
		{
			string name;
			if (CacheKeyHashedBase64Values.ContainsKey (key)) {
				name = CacheKeyHashedBase64Values [key];
			} else {
				// Every key becomes "<hash>.db", so the file name does not reveal the key.
				name = string.Format ("{0}.db", ComputeHash (key).ToBase64StringSafeFilename ());
				Logger.Debug ("GetCacheFilePath", "{0} {1}", key, name);
				CacheKeyHashedBase64Values.Add (key, name);
			}
				
			// The file always sits under the current user's folder.
			var path = GetPathForUserId ();
			return Path.Combine (path, name);
		}

		public void Purge ()
		{
			var path = GetPathForUserId ();
			Logger.Debug ("Purge", "{0}", path);
			if (!Directory.Exists (path))
				return;

			// Clearing the memo makes the next GetPathForUserId call recreate the deleted folder.
			// Delete errors are reported to Analytics and not thrown.
			CacheKeyHashedBase64Values.Clear ();
			try {
				Logger.Debug ("Purge", "Delete recursively...");
				Directory.Delete (path, true);
				Logger.Debug ("Purge", "Done recursively!");
			} catch (Exception ex) {
				Analytics.Instance.TrackError (ex);
			}
		}

		public bool CacheFileExists (string key, out string path)
		{
			path = GetCacheFilePath (key);
			return !string.IsNullOrEmpty (path) && File.Exists (path);
		}

		public string LoadCacheData (string key)
		{
			string path;
			// Returns null when the file is missing or cannot be read.
			if (!CacheFileExists (key, out path))
				return null;
			
			try {
				Logger.Debug ("LoadCacheData", "{0}", key);
				string result;
				using (var sr = new StreamReader (path)) {
					result = sr.ReadToEnd ();
				}
				return result;
			} catch (Exception ex) {
				Analytics.Instance.TrackError (ex);
			}
			return null;
		}

		public void SaveCacheData (string key, string data)
		{
			var path = GetCacheFilePath (key);
			if (string.IsNullOrEmpty (path))
				return;
			
			// GetCacheFilePath has just stored this key, so the lookup finds the memoized file
			// name.
			var foldersSync = CacheKeyHashedBase64Values [key];
			if (string.IsNullOrEmpty (foldersSync))
				return;

			// lock on the file name
			lock (foldersSync) {
				try {
					Logger.Debug ("SaveCacheData", "{0}", key);
					// Passing false truncates and overwrites any earlier contents.
					using (var sw = new StreamWriter (path, false)) {
						sw.Write (data);
					}

				} catch (Exception ex) {
					Analytics.Instance.TrackError (ex);
				}
			}
		}

		public void DeleteCacheData (string key)
		{
			string path;
			if (!CacheFileExists (key, out path))
				return;
			Logger.Debug ("DeleteCacheData", "{0}", key);
			// Errors while deleting are reported to Analytics and not thrown.
			DeleteFile (path);
		}

		static void DeleteFile (string path)
		{
			if (string.IsNullOrEmpty (path))
				return;
			try {
				if (File.Exists (path)) {
					File.Delete (path);
				}
			} catch (Exception ex) {
				Analytics.Instance.TrackError (ex);
			}
		}

	}
}
