// Stand-in for Android's Android.Content, Android.Content.PM, Android.Content.Res, Android.Net and Android.Util (no Android workload here).
using System;
using System.IO;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Views.InputMethods;

namespace Android.Content
{
    /// <summary>
    /// Imitates the content, package, resource and network types the app uses, with versions,
    /// package name and asset paths taken from the app assembly and its folder.
    /// </summary>
    public class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method";
        public const string VibratorService = "vibrator";

        static readonly AssetManager assets = new AssetManager();
        static readonly Resources resources = new Resources();

        public AssetManager Assets => assets;

        public Resources Resources => resources;

        public Context ApplicationContext => Application.Context;

        public PackageManager PackageManager => new PackageManager();

        /// <summary>As Xamarin names it by default: the app's namespace in lower case.</summary>
        public string PackageName => ResourceTable.AppResource.Namespace.ToLowerInvariant();

        public Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case InputMethodService: return new InputMethodManager();
                case VibratorService: return new Vibrator();
                // Only these two names give a service; every other name gives null, even ones
                // Android provides.
                default: return null;
            }
        }

        /// <summary>An activity class starts through the launcher's ActivityThread; any other intent is printed.</summary>
        public void StartActivity(Intent intent)
        {
            if (intent.Component != null)
            {
                var type = intent.Component;
                ActivityThread.Post(() => ActivityThread.Start(type));
            }
            else
            {
                // An intent without an activity class is only printed, where Android would open a
                // matching app or throw ActivityNotFoundException.
                Console.WriteLine($"[Android] StartActivity: {intent.Action} {intent.Data}");
            }
        }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";

        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public string Action { get; }
        public Android.Net.Uri Data { get; }
        internal Type Component { get; }
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        KeyboardHidden = 0x20,
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    public enum ScreenOrientation
    {
        Portrait = 1
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; internal set; }
        public int VersionCode { get; internal set; }
        public string VersionName { get; internal set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        /// <summary>Versions come from the app assembly's version (1.0.0.0 gives code 1, name "1.0").</summary>
        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            // The package name and flags are ignored, so no NameNotFoundException is thrown as on
            // Android.
            var version = ResourceTable.AppResource.Assembly.GetName().Version;
            return new PackageInfo { PackageName = packageName, VersionCode = version.Major, VersionName = $"{version.Major}.{version.Minor}" };
        }
    }
}

namespace Android.Content.Res
{
    /// <summary>The app's assets: files under &lt;app folder&gt;/Assets.</summary>
    public class AssetManager : Java.Lang.Object
    {
        internal string PathOf(string fileName) => Path.Combine(AppContext.BaseDirectory, "Assets", fileName);
    }

    public class Resources : Java.Lang.Object
    {
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
    }
}

namespace Android.Util
{
    public interface IAttributeSet
    {
    }

    /// <summary>The screen's size in pixels; the launcher may set it.</summary>
    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 1920;
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;

        Uri(string text)
        {
            this.text = text;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => text;
    }
}
