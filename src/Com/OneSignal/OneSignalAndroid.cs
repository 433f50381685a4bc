/*
 * Adapts the OneSignal Android SDK to the shared OneSignalPlatform interface used by the
 * cross-platform OneSignal class. Most methods pass their arguments straight to the Java SDK,
 * serializing dictionaries and lists to JSON strings with MiniJSON first. Results come back
 * asynchronously through small Java-callable handler objects, which turn the SDK's JSONObject into
 * a Dictionary<string, object> and forward it to the static delegates stored on OneSignal. The
 * constructor sets the log levels and initialises the SDK.
 */
#region using

using System;
using System.Collections.Generic;

using Android.App;
using Com.OneSignal.Android;
using OneSignalPush.MiniJSON;

using Object = Java.Lang.Object;

#endregion

namespace Com.OneSignal
{
    public class OneSignalAndroid : OneSignalPlatform
    {
        /// <summary>
        /// Handlers extend Java.Lang.Object so the Java SDK can hold and call them; each one only
        /// converts data and calls the matching OneSignal delegate.
        /// </summary>
        private class IdsAvailableHandler :
            Object, Com.OneSignal.Android.OneSignal.IIdsAvailableHandler
        {
            public void IdsAvailable(string p0, string p1)
            {
                OneSignal.idsAvailableDelegate(p0, p1);
            }
        }

        private class NotificationOpenedHandler :
            Object, Com.OneSignal.Android.OneSignal.INotificationOpenedHandler
        {
            public void NotificationOpened (string message, Org.Json.JSONObject additionalData, bool isActive)
            {
                // A null payload is forwarded as a null dictionary; JSON that is not an object
                // also yields null through the as cast.
                Dictionary<string, object> deserializedJSON = null;
                if (additionalData != null)
                {
                    deserializedJSON = (Json.Deserialize (additionalData.ToString ()) as Dictionary<string, object>);
                }
                OneSignal.notificationOpenedDelegate (message, deserializedJSON, isActive);
            }
        }

        private class GetTagsHandler :
            Object, Com.OneSignal.Android.OneSignal.IGetTagsHandler
        {
            public void TagsAvailable(Org.Json.JSONObject jsonObject)
            {
                // Same handling as NotificationOpened: the JSON text round-trips into a
                // dictionary, or null when absent.
                Dictionary<string, object> deserializedJSON = null;
                if (jsonObject != null)
                {
                    deserializedJSON = (Json.Deserialize (jsonObject.ToString ()) as Dictionary<string, object>);
                }
                OneSignal.tagsAvailableDelegate(deserializedJSON);
            }
        }

        private class PostNotificationResponseHandler :
            Object, Com.OneSignal.Android.OneSignal.IPostNotificationResponseHandler
        {
            /// <summary>
            /// Success and failure share one conversion but go to separate delegates, so callers
            /// tell the outcome by which one fires.
            /// </summary>
            public void OnSuccess(Org.Json.JSONObject jsonObject)
            {
                Dictionary<string, object> deserializedJSON = null;
                if (jsonObject != null)
                {
                    deserializedJSON = (Json.Deserialize (jsonObject.ToString ()) as Dictionary<string, object>);
                }
                OneSignal.onPostNotificationSuccessDelegate(deserializedJSON);
            }

            public void OnFailure(Org.Json.JSONObject jsonObject)
            {
                Dictionary<string, object> deserializedJSON = null;
                if (jsonObject != null)
                {
                    deserializedJSON = (Json.Deserialize (jsonObject.ToString ()) as Dictionary<string, object>);
                }
                OneSignal.onPostNotificationFailureDelegate(deserializedJSON);
            }
        }

        public OneSignalAndroid(OneSignal.LOG_LEVEL logLevel, OneSignal.LOG_LEVEL visualLevel)
        {
            SetLogLevel(logLevel, visualLevel);

            // The opened handler is attached only if a callback was set before construction; a
            // delegate assigned later never reaches the SDK.
            if (OneSignal.notificationOpenedDelegate != null)
            {
                Com.OneSignal.Android.OneSignal
                    .StartInit (global::Android.App.Application.Context)
                    .SetNotificationOpenedHandler(new NotificationOpenedHandler())
                    .Init ();
            }
            else
            {
                Com.OneSignal.Android.OneSignal
                    .StartInit (global::Android.App.Application.Context)
                    .Init ();
            }
        }

        public void SendTag(string tagName, string tagValue)
        {
            Com.OneSignal.Android.OneSignal.SendTag (tagName, tagValue);
        }

        public void SendTags(IDictionary<string, string> tags)
        {
            // The Java SDK takes the tag map as a JSON string, e.g. {"level":"3"}, not as a
            // dictionary.
            Com.OneSignal.Android.OneSignal.SendTags (Json.Serialize (tags));
        }
            
        public void GetTags()
        {
            // Tags arrive later through GetTagsHandler and OneSignal.tagsAvailableDelegate, not as
            // a return value.
            Com.OneSignal.Android.OneSignal.GetTags(new GetTagsHandler());
        }

        public void DeleteTag(string key)
        {
            Com.OneSignal.Android.OneSignal.DeleteTag (key);
        }

        public void DeleteTags(IList<string> keys)
        {
            // Keys go over as a JSON array string, e.g. ["a","b"].
            Com.OneSignal.Android.OneSignal.DeleteTags (Json.Serialize (keys));
        }

        public void IdsAvailable()
        {
            // The two id strings the SDK reports are passed unchanged to
            // OneSignal.idsAvailableDelegate.
            Com.OneSignal.Android.OneSignal.IdsAvailable(new IdsAvailableHandler());
        }

        public void RegisterForPushNotifications()
        {
        }

        public void EnableVibrate(bool enable)
        {
            Com.OneSignal.Android.OneSignal.EnableVibrate (enable);
        }

        public void EnableSound(bool enable)
        {
            Com.OneSignal.Android.OneSignal.EnableSound (enable);
        }

        public void EnableInAppAlertNotification(bool enable)
        {
            Com.OneSignal.Android.OneSignal.EnableInAppAlertNotification (enable);
        }

        public void EnableNotificationsWhenActive(bool enable)
        {
            Com.OneSignal.Android.OneSignal.EnableNotificationsWhenActive (enable);
        }

        public void SetSubscription(bool enable)
        {
            Com.OneSignal.Android.OneSignal.SetSubscription(enable);
        }

        public void PostNotification(Dictionary<string, object> data)
        {
            // The notification is sent as a JSON string, and the reply reaches either the success
            // or the failure delegate.
            Com.OneSignal.Android.OneSignal.PostNotification(Json.Serialize(data), new PostNotificationResponseHandler());
        }

        public void SetLogLevel(OneSignal.LOG_LEVEL logLevel, OneSignal.LOG_LEVEL visualLevel)
        {
            // The enum is cast to its integer value, so LOG_LEVEL must keep the numbering the Java
            // SDK expects.
            Com.OneSignal.Android.OneSignal.SetLogLevel((int) logLevel, (int) visualLevel);
        }
    }
}
