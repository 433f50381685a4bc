/*
 * Keeps a view model's cached values in a dictionary for tests; Set ignores the expiry, so an
 * entry lasts until Clear, and Get returns default for a missing key and throws when the type
 * differs.
 */
using System;
using System.Collections.Generic;
using FreeTheFruit.Core;

namespace FreeTheFruit.Tests
{
    /// <summary>A view model's cache, kept in memory.</summary>
    sealed class MemoryCache : ICacheDataProvider
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public bool HasKey(string key) => values.ContainsKey(key);
        public T Get<T>(string key) => values.TryGetValue(key, out var v) ? (T)v : default(T);
        public void Set<T>(string key, T value, DateTime expiresAt) => values[key] = value;
        public void Clear(string key) => values.Remove(key);
    }
}
