/*
 * Tracks how fresh a cache is, and wraps an ICacheDataProvider with get-or-fetch and set helpers
 * that turn an optional relative lifetime into an absolute expiry time. Calls without a lifetime
 * store DateTime.MaxValue as the expiry, and those with one use the local clock at the moment of
 * the call.
 */
using System;
using Android.Views;
using Xamarin.Facebook;
using PCLStorage;
using Newtonsoft.Json;

namespace FreeTheFruit.Core
{
    /// <summary>
    /// Describes a cache's expiry, consisting of a Key, a Duration, and an optional LastUpdated.
    /// If LastUpdated is NULL that means we don't have it cached yet, and it thus considered expired.
    /// </summary>
    public class CacheExpiry
    {
        public CacheExpiry(string key, TimeSpan duration)
        {
            this.Key = key;
            this.Duration = duration;
        }
        
        public string Key { get; set; }
        public TimeSpan Duration { get; set; }
        public DateTime? LastUpdated { get; set; }

        /// <summary>
        /// Is it expired? If it hasn't been cached, return TRUE
        /// </summary>
        public bool IsExpired
        {
            // The check is inclusive and uses local time. With a Duration of 5 minutes and
            // LastUpdated exactly 5 minutes ago, 300 >= 300 and the entry is expired.
            get { return this.LastUpdated.HasValue == false || DateTime.Now.Subtract(this.LastUpdated.Value).TotalSeconds >= this.Duration.TotalSeconds; }
        }    
    }

    /// <summary>
    /// Holds a cached value together with its absolute expiry and a modification stamp in ticks.
    /// </summary>
    public class CacheItem<T>
    {
        public CacheItem() { }

        public DateTime ExpiresAt { get; set; }
        public long LastModifiedTicks { get; set; }
        public T Value { get; set; }
    }    

    public static class CacheExtensions
    {
        public static T GetFetchAndSet<T>(this ICacheDataProvider provider, string key, Func<T> fetch)
        {
            return provider.GetFetchAndSet<T>(key, fetch, DateTime.MaxValue);
        }
        public static T GetFetchAndSet<T>(this ICacheDataProvider provider, string key, Func<T> fetch, TimeSpan expiresIn)
        {
            return provider.GetFetchAndSet<T>(key, fetch, DateTime.Now.Add(expiresIn));
        }

        /// <summary>
        /// Reached only through the two public overloads. fetch is called, and its result stored,
        /// only when Get returns null; a null fetch leaves a missing item as it is. A null result
        /// from fetch is still passed to Set and returned.
        /// </summary>
        private static T GetFetchAndSet<T>(this ICacheDataProvider provider, string key, Func<T> fetch, DateTime expiresAt)
        {
            var item = provider.Get<T>(key);
            if (item == null && fetch != null)
            {
                item = fetch();
                provider.Set(key, item, expiresAt);
            }
            return item;
        }

        public static void Set<T>(this ICacheDataProvider provider, string key, T value)
        {
            provider.Set(key, value, DateTime.MaxValue);
        }
        /// <summary>
        /// For example, a lifetime of 10 minutes gives an expiry 10 minutes after the call.
        /// </summary>
        public static void Set<T>(this ICacheDataProvider provider, string key, T value, TimeSpan expiresIn)
        {
            provider.Set(key, value, DateTime.Now.Add(expiresIn));
        }       
    }   
}
