/*
 * Reports device and app details to the shared core code. Hardware values are read from
 * Android.OS.Build on each access, while app version values come from package info looked up once
 * in the constructor.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Provider;

using FreeTheFruit.Core;

namespace FreeTheFruit.Droid
{
    public class DeviceIdService : IDeviceIdService
    {
        readonly Context context;
        readonly PackageInfo packageInfo;

        public DeviceIdService()
        {
            context = Application.Context;
            packageInfo = context.PackageManager.GetPackageInfo(context.PackageName, 0);
        }

        public string DeviceId => Android.OS.Build.Serial;

        public string Name => Android.OS.Build.Display;

        public string ModelName => Android.OS.Build.Model;

        public string Platform => "Android";

        public string Version => string.Empty;

        /// <summary>
        /// The integer version code is returned as text, so 42 gives "42"; AppVersion returns the
        /// version name string instead.
        /// </summary>
        public string Build => packageInfo.VersionCode.ToString();

        public string OSVersion => Android.OS.Build.VERSION.Release;

        public string AppVersion => packageInfo.VersionName;
    }
}
