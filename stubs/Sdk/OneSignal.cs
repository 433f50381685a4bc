// Stand-in for OneSignal's cross-platform front (Com.OneSignal.OneSignal, OneSignalPlatform); it finds the app's platform class by reflection.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Com.OneSignal
{
    public interface OneSignalPlatform
    {
        void SendTag(string tagName, string tagValue);
        void SendTags(IDictionary<string, string> tags);
    }

    public static class OneSignal
    {
        /// <summary>Numbered as the native SDK expects.</summary>
        public enum LOG_LEVEL { NONE, FATAL, ERROR, WARN, INFO, DEBUG, VERBOSE }

        public static Action<string, string> idsAvailableDelegate;
        public static Action<string, Dictionary<string, object>, bool> notificationOpenedDelegate;
        public static Action<Dictionary<string, object>> tagsAvailableDelegate;
        public static Action<Dictionary<string, object>> onPostNotificationSuccessDelegate;
        public static Action<Dictionary<string, object>> onPostNotificationFailureDelegate;

        static OneSignalPlatform platform;

        public static void Init()
        {
            // The platform implementation lives in the app, so it is looked up among the loaded assemblies.
            var type = AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetType("Com.OneSignal.OneSignalAndroid"))
                .First(t => t != null);
            platform = (OneSignalPlatform)Activator.CreateInstance(type, LOG_LEVEL.INFO, LOG_LEVEL.NONE);
        }

        public static void SendTag(string tagName, string tagValue) => platform?.SendTag(tagName, tagValue);

        public static void SendTags(IDictionary<string, string> tags) => platform?.SendTags(tags);
    }
}
