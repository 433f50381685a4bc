// Stand-in for OneSignal's native Android SDK (Com.OneSignal.Android): tags kept in memory, a local player id kept in the app data folder, notifications logged.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using OneSignalPush.MiniJSON;
using Org.Json;

namespace Com.OneSignal.Android
{
    public static class OneSignal
    {
        public interface IIdsAvailableHandler
        {
            void IdsAvailable(string p0, string p1);
        }

        public interface INotificationOpenedHandler
        {
            void NotificationOpened(string message, JSONObject additionalData, bool isActive);
        }

        public interface IGetTagsHandler
        {
            void TagsAvailable(JSONObject jsonObject);
        }

        public interface IPostNotificationResponseHandler
        {
            void OnSuccess(JSONObject jsonObject);
            void OnFailure(JSONObject jsonObject);
        }

        public class Builder
        {
            public Builder SetNotificationOpenedHandler(INotificationOpenedHandler handler)
            {
                openedHandler = handler;
                return this;
            }

            public void Init()
            {
                // Init registers with no service; it prints the player id, creating it on first
                // use.
                Log("Init, player " + PlayerId);
            }
        }

        static readonly Dictionary<string, string> tags = new Dictionary<string, string>();
        static INotificationOpenedHandler openedHandler;
        static string playerId;
        static int logLevel;
        static bool subscribed = true;

        /// <summary>The player id is made once and kept in the app data folder.</summary>
        static string PlayerId
        {
            get
            {
                if (playerId == null)
                {
                    var file = Path.Combine(PCLStorage.FileSystem.LocalStorage, "onesignal_id.txt");
                    if (!File.Exists(file))
                    {
                        // The id is a random GUID stored in the file, so it stays the same across
                        // runs until the file is removed.
                        File.WriteAllText(file, Guid.NewGuid().ToString());
                    }
                    playerId = File.ReadAllText(file).Trim();
                }
                return playerId;
            }
        }

        static void Log(string message)
        {
            if (logLevel >= (int)Com.OneSignal.OneSignal.LOG_LEVEL.INFO)
            {
                Console.WriteLine("[OneSignal] " + message);
            }
        }

        public static Builder StartInit(Context context) => new Builder();

        /// <summary>
        /// The visual level is ignored.
        /// </summary>
        public static void SetLogLevel(int level, int visualLevel) => logLevel = level;

        public static void SendTag(string key, string value)
        {
            tags[key] = value;
            Log("SendTag " + key + "=" + value);
        }

        public static void SendTags(string json)
        {
            foreach (var kv in (Dictionary<string, object>)Json.Deserialize(json))
            {
                SendTag(kv.Key, Convert.ToString(kv.Value));
            }
        }

        public static void GetTags(IGetTagsHandler handler) => handler.TagsAvailable(new JSONObject(Json.Serialize(tags)));

        public static void DeleteTag(string key)
        {
            tags.Remove(key);
            Log("DeleteTag " + key);
        }

        public static void DeleteTags(string json)
        {
            foreach (var key in (List<object>)Json.Deserialize(json))
            {
                DeleteTag((string)key);
            }
        }

        /// <summary>
        /// The second id is made up from the player id, or is null after SetSubscription(false).
        /// </summary>
        public static void IdsAvailable(IIdsAvailableHandler handler) => handler.IdsAvailable(PlayerId, subscribed ? "local-" + PlayerId : null);

        public static void EnableVibrate(bool enable) => Log("EnableVibrate " + enable);

        public static void EnableSound(bool enable) => Log("EnableSound " + enable);

        public static void EnableInAppAlertNotification(bool enable) => Log("EnableInAppAlertNotification " + enable);

        public static void EnableNotificationsWhenActive(bool enable) => Log("EnableNotificationsWhenActive " + enable);

        public static void SetSubscription(bool enable)
        {
            subscribed = enable;
            Log("SetSubscription " + enable);
        }

        /// <summary>No service here: the notification is logged and reported sent to the players it names.</summary>
        public static void PostNotification(string json, IPostNotificationResponseHandler handler)
        {
            Console.WriteLine("[OneSignal] PostNotification " + json);
            var data = (Dictionary<string, object>)Json.Deserialize(json);
            // Recipients counts include_player_ids entries only; a notification without them, such
            // as one aimed at segments, is reported as failed.
            var recipients = data.TryGetValue("include_player_ids", out var ids) ? ((List<object>)ids).Count : 0;
            var reply = new Dictionary<string, object> { ["id"] = Guid.NewGuid().ToString(), ["recipients"] = recipients };
            if (recipients > 0)
            {
                handler.OnSuccess(new JSONObject(Json.Serialize(reply)));
            }
            else
            {
                handler.OnFailure(new JSONObject(Json.Serialize(new Dictionary<string, object> { ["errors"] = new[] { "All included players are not subscribed" } })));
            }
        }
    }
}
