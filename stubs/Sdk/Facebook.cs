// Stand-in for the Facebook SDK binding's Xamarin.Facebook (SDK set-up, callbacks, token, profile, Graph "me" request) and Xamarin.Facebook.AppEvents.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using Android.Content;
using Android.OS;
using Org.Json;

namespace Xamarin.Facebook
{
    public static class FacebookSdk
    {
        static bool initialized;

        public static void SdkInitialize(Context context)
        {
            // The context is unused; only the first call prints a line.
            if (!initialized)
            {
                initialized = true;
                Console.WriteLine("[Facebook] SDK initialized");
            }
        }
    }

    public interface IFacebookCallback
    {
        void OnCancel();
        void OnError(FacebookException error);
        void OnSuccess(Java.Lang.Object result);
    }

    public class FacebookException : Java.Lang.Exception
    {
        public FacebookException(string message) : base(message)
        {
        }
    }

    public interface ICallbackManager
    {
        bool OnActivityResult(int requestCode, int resultCode, Intent data);
    }

    public static class CallbackManagerFactory
    {
        public static ICallbackManager Create() => new CallbackManager();
    }

    /// <summary>Hands an activity result to the handler registered for its request code.</summary>
    internal class CallbackManager : ICallbackManager
    {
        internal readonly Dictionary<int, Func<int, bool>> Handlers = new Dictionary<int, Func<int, bool>>();

        public bool OnActivityResult(int requestCode, int resultCode, Intent data) => Handlers.TryGetValue(requestCode, out var handler) && handler(resultCode);
    }

    /// <summary>The signed-in user's token; the token string and user id are derived from the user's name.</summary>
    public class AccessToken : Java.Lang.Object
    {
        internal readonly string Token;
        internal readonly Profile User;
        internal readonly IList<string> Permissions;

        internal AccessToken(string name, IList<string> permissions)
        {
            // Both values come from SHA-256 of the name, so a name gets the same token and user id
            // on every run; the id's modulo and offset keep it to 16 digits, from 1000000000000000
            // to 9999999999999999.
            Token = "EAA" + Convert.ToHexString(Hash("token:" + name), 0, 24);
            User = new Profile((BitConverter.ToUInt64(Hash("id:" + name), 0) % 9000000000000000UL + 1000000000000000UL).ToString(), name);
            Permissions = permissions;
        }

        public static AccessToken CurrentAccessToken { get; internal set; }

        static byte[] Hash(string text) => SHA256.HashData(Encoding.UTF8.GetBytes(text));
    }

    public class Profile : Java.Lang.Object
    {
        static Profile current;

        internal Profile(string id, string name)
        {
            Id = id;
            Name = name.Trim();
            var parts = Name.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            FirstName = parts[0];
            LastName = parts.Length > 1 ? parts[parts.Length - 1] : string.Empty;
        }

        public string Id { get; }
        public string Name { get; }
        public string FirstName { get; }
        public string LastName { get; }

        /// <summary>Setting it tells every tracking ProfileTracker.</summary>
        internal static Profile CurrentProfile
        {
            get => current;
            set
            {
                var old = current;
                current = value;
                foreach (var tracker in ProfileTracker.Tracking.ToList())
                {
                    tracker.Changed(old, value);
                }
            }
        }
    }

    /// <summary>Tracks from construction until StopTracking.</summary>
    public abstract class ProfileTracker : Java.Lang.Object
    {
        internal static readonly List<ProfileTracker> Tracking = new List<ProfileTracker>();

        protected ProfileTracker()
        {
            Tracking.Add(this);
        }

        protected abstract void OnCurrentProfileChanged(Profile p0, Profile p1);

        internal void Changed(Profile oldProfile, Profile currentProfile) => OnCurrentProfileChanged(oldProfile, currentProfile);

        public void StopTracking() => Tracking.Remove(this);
    }

    public class GraphResponse : Java.Lang.Object
    {
        internal GraphResponse()
        {
        }
    }

    public class GraphRequest : Java.Lang.Object
    {
        public interface IGraphJSONObjectCallback
        {
            void OnCompleted(JSONObject json, GraphResponse response);
        }

        AccessToken token;
        IGraphJSONObjectCallback callback;

        public Bundle Parameters { get; set; }

        public static GraphRequest NewMeRequest(AccessToken accessToken, IGraphJSONObjectCallback callback) => new GraphRequest { token = accessToken, callback = callback };

        /// <summary>
        /// Answers "me" from the token's user with the fields asked for; email only with its permission. The reply is
        /// posted to the calling thread, as the SDK delivers it on the UI thread after the call has returned.
        /// </summary>
        public void ExecuteAsync()
        {
            var me = token.User;
            var reply = new Dictionary<string, string>();
            // Only id, name, first_name, last_name and email are answered; any other field asked
            // for is left out of the reply.
            foreach (var field in (Parameters?.GetString("fields") ?? "id,name").Split(','))
            {
                switch (field.Trim())
                {
                    case "id": reply["id"] = me.Id; break;
                    case "name": reply["name"] = me.Name; break;
                    case "first_name": reply["first_name"] = me.FirstName; break;
                    case "last_name": reply["last_name"] = me.LastName; break;
                    case "email" when token.Permissions.Contains("email"):
                        reply["email"] = string.Join(".", me.Name.ToLowerInvariant().Split(' ', StringSplitOptions.RemoveEmptyEntries)) + "@example.com";
                        break;
                }
            }
            var json = new JSONObject(JsonSerializer.Serialize(reply));
            Console.WriteLine("[Facebook] Graph me " + json);
            var context = SynchronizationContext.Current;
            if (context != null)
            {
                context.Post(_ => callback.OnCompleted(json, new GraphResponse()), null);
            }
            else
            {
                // With no synchronization context the callback runs before ExecuteAsync returns.
                callback.OnCompleted(json, new GraphResponse());
            }
        }
    }
}

namespace Xamarin.Facebook.AppEvents
{
    public class AppEventsLogger
    {
        /// <summary>
        /// App activation is only printed; no event is sent.
        /// </summary>
        public static void ActivateApp(Context context) => Console.WriteLine("[Facebook] ActivateApp " + context.GetType().Name);

        public static void DeactivateApp(Context context) => Console.WriteLine("[Facebook] DeactivateApp " + context.GetType().Name);

        public static AppEventsLogger NewLogger(Context context) => new AppEventsLogger();

        public void LogEvent(string eventName) => Console.WriteLine("[Facebook] AppEvent " + eventName);
    }
}

namespace Xamarin.Facebook.Share
{
    /// <summary>src imports this namespace and calls nothing in it.</summary>
    internal static class ShareNamespace
    {
    }
}
