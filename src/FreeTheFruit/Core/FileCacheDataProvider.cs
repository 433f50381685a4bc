/*
 * Stores values as JSON text through the cache directory manager, wrapping each value in a
 * CacheItem that carries its expiry time. Set serialises and saves. Get loads and deserialises,
 * and once the expiry has passed it deletes the entry and returns the type's default.
 */
using System;
using Millipede.Core;
using Newtonsoft.Json;

namespace FreeTheFruit.Core
{
	public class FileCacheDataProvider : ICacheDataProvider
	{
		protected readonly ICacheDirectoryManager cacheDirectory;

		public FileCacheDataProvider(ICacheDirectoryManager cacheDirectory)
		{
			this.cacheDirectory = cacheDirectory;
		}

		#region ICacheDataProvider implementation

		public bool HasKey(string key)
		{
			string path;
			// Only checks that a file exists, so it can be true for an expired item that Get then
			// deletes and reports as default.
			return cacheDirectory.CacheFileExists(key, out path);
		}

		public T Get<T>(string key)
		{
			var data = LoadCacheData(key);

			if (string.IsNullOrEmpty(data))
			{
				return default(T);
			}

			try
			{
				// Deserialisation errors are logged and give default(T), so a null or zero result
				// cannot be told apart from a missing key.
				var cacheItem = JsonConvert.DeserializeObject<CacheItem<T>>(data);

				// has this expired?
				if (DateTime.Now.Ticks > cacheItem.ExpiresAt.Ticks)
				{
					Logger.Debug(this.GetType().Name, "Get({0}) CacheItem Expired!", key);

					cacheDirectory.DeleteCacheData(key);
					return default(T);
				}

				// cachable objects should return their value directly!
				return cacheItem.Value;
			}
			catch (Exception ex)
			{
				Logger.Error(this.GetType().Name, ex);
			}

			return default(T);
		}

		public void Set<T>(string key, T value, DateTime expiresAt)
		{
			var cacheItem = new CacheItem<T>() {
				Value = value,
				ExpiresAt = expiresAt,
				LastModifiedTicks = DateTime.Now.Ticks
			};

			try
			{
				// Serialisation and save errors are logged and swallowed, so the caller is not
				// told that a Set failed.
				var json = JsonConvert.SerializeObject(cacheItem);

				this.SaveCacheData(key, json);
			}
			catch (Exception ex)
			{
				Logger.Error(this.GetType().Name, ex);
			}
		}

		public void Clear(string key)
		{
			if (!string.IsNullOrEmpty(key))
			{
				cacheDirectory.DeleteCacheData(key);
			}
		}

		#endregion

		#region Internal methods

		/// <summary>
		/// Virtual, so a subclass can change how the raw text is read or written without touching
		/// the expiry logic.
		/// </summary>
		protected virtual string LoadCacheData(string key)
		{
			return cacheDirectory.LoadCacheData(key);
		}

		protected virtual void SaveCacheData(string key, string data)
		{
			cacheDirectory.SaveCacheData(key, data);
		}

		#endregion
	}
}
