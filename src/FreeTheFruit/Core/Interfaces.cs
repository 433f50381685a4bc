/*
 * The services the game resolves from IoC; the Android side registers the implementations.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FreeTheFruit.Core
{
    /// <summary>
    /// Marks the host activity; nothing is called through it.
    /// </summary>
    public interface IAppInterface
    {
    }

    /// <summary>
    /// Shows the non-scene screens and alerts over the game, and resumes the game they paused.
    /// </summary>
    public interface IAppScreenCoordinator
    {
        void JumpToScreen(AppScreens screen, AppScreenData data = null);

        void Resume();

        Task<bool> ShowAlert(string title, string message, string accept, string cancel);

        Task<string> ShowAlertYesNoCancel(string title, string message, string yes, string no, string cancel);

        void OpenUrl(string url);
    }

    public interface IRenderingThreadActionQueue
    {
        void OnTheRenderingThread(Action doThis);

        void OnTheUIThread(Action doThis);
    }

    public interface IAnalyticsService
    {
        void TrackPage(string page);

        void TrackEvent(string category, string evt);

        void TrackEvent(string category, Dictionary<string, string> parameters);

        void TrackError(Exception ex);
    }

    public interface IDeviceIdService
    {
        string DeviceId { get; }

        string Name { get; }

        string ModelName { get; }

        string AppVersion { get; }
    }

    public interface IVibrate
    {
        void Vibrate(int milliseconds = 500);
    }

    /// <summary>
    /// Values kept under a key until an absolute expiry time.
    /// </summary>
    public interface ICacheDataProvider
    {
        bool HasKey(string key);

        T Get<T>(string key);

        void Set<T>(string key, T value, DateTime expiresAt);

        void Clear(string key);
    }

    /// <summary>
    /// Text files for cache keys in the current user's cache folder.
    /// </summary>
    public interface ICacheDirectoryManager
    {
        bool CacheFileExists(string key, out string path);

        string LoadCacheData(string key);

        void SaveCacheData(string key, string data);

        void DeleteCacheData(string key);
    }

    /// <summary>
    /// Registered at start-up; nothing is read through it, the game's settings are kept by
    /// AppSettings over Plugin.Settings.
    /// </summary>
    public interface IUserSettings
    {
    }

    public class UserSettings : IUserSettings
    {
    }
}
