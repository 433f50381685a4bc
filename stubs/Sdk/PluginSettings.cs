// Stand-in for Plugin.Settings (CrossSettings, ISettings): values kept in settings.json in the app data folder, written on each change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        T GetValueOrDefault<T>(string key, T defaultValue);
        void AddOrUpdateValue<T>(string key, T value);
        void Remove(string key);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        static ISettings current;

        public static ISettings Current => current ??= new FileSettings(Path.Combine(PCLStorage.FileSystem.LocalStorage, "settings.json"));

        sealed class FileSettings : ISettings
        {
            readonly string file;
            readonly Dictionary<string, string> values;

            public FileSettings(string file)
            {
                this.file = file;
                // The file is read once, at first use of Current; later changes to it on disk are
                // not seen.
                values = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
            }

            public T GetValueOrDefault<T>(string key, T defaultValue)
            {
                if (!values.TryGetValue(key, out var text))
                {
                    return defaultValue;
                }
                if (typeof(T) == typeof(DateTime))
                {
                    return (T)(object)DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                }
                // Every value is kept as invariant-culture text, e.g. 1.5 as "1.5", and converted
                // back to T on each read.
                return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }

            public void AddOrUpdateValue<T>(string key, T value)
            {
                // A null value removes the key, so a later read gives the caller's default.
                if (value == null)
                {
                    values.Remove(key);
                }
                else
                {
                    values[key] = value is DateTime d ? d.ToString("o", CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);
                }
                Save();
            }

            public void Remove(string key)
            {
                if (values.Remove(key))
                {
                    Save();
                }
            }

            void Save() => File.WriteAllText(file, JsonSerializer.Serialize(values));
        }
    }
}
