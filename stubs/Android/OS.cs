// Stand-in for Android's Android.OS (no Android workload here).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        public void PutString(string key, string value) => strings[key] = value;

        public string GetString(string key) => strings.TryGetValue(key, out var value) ? value : null;
    }

    public interface IBinder
    {
    }

    /// <summary>The device facts, taken from the machine the app runs on.</summary>
    public static class Build
    {
        public static string Serial => Environment.MachineName;
        public static string Display => RuntimeInformation.OSDescription;
        public static string Model => RuntimeInformation.OSArchitecture.ToString();

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)28;
            public static string Release => Environment.OSVersion.Version.ToString();
        }
    }

    public enum BuildVersionCodes
    {
        Honeycomb = 11
    }

    /// <summary>Vibrations are printed.</summary>
    public class Vibrator : Java.Lang.Object
    {
        public bool HasVibrator => true;

        public void Vibrate(long milliseconds) => Console.WriteLine($"[Android] Vibrate: {milliseconds} ms");
    }
}

namespace Android.Provider
{
    /// <summary>The app names this namespace in a using directive only.</summary>
    internal static class Settings
    {
    }
}

namespace Android.Opengl
{
    /// <summary>The app names this namespace in a using directive only; the GL view is the engine's.</summary>
    internal static class GLES
    {
    }
}
