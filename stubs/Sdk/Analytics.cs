// Stand-in for Google Play Services' Android.Gms.Analytics (GoogleAnalytics, Tracker, HitBuilders): each hit is logged with its fields.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace Android.Gms.Analytics
{
    public class GoogleAnalytics
    {
        static GoogleAnalytics instance;

        /// <summary>
        /// The context is ignored and one instance is shared by every caller.
        /// </summary>
        public static GoogleAnalytics GetInstance(Context context) => instance ??= new GoogleAnalytics();

        /// <summary>Nothing is queued here: hits are logged as they are sent.</summary>
        public void SetLocalDispatchPeriod(int seconds) => Console.WriteLine("[Analytics] dispatch period " + seconds + " s");

        public Tracker NewTracker(string trackingId) => new Tracker(trackingId);
    }

    public class Tracker
    {
        readonly Dictionary<string, string> fields = new Dictionary<string, string>();

        internal Tracker(string trackingId)
        {
            fields["tid"] = trackingId;
        }

        /// <summary>
        /// Advertising id collection is only recorded as an adid field that is printed with every
        /// hit.
        /// </summary>
        public void EnableAdvertisingIdCollection(bool enabled) => fields["adid"] = enabled ? "on" : "off";

        public void SetScreenName(string screenName) => fields["cd"] = screenName;

        /// <summary>The hit's own fields follow the tracker's; "t" is the hit type.</summary>
        public void Send(IDictionary<string, string> hit)
        {
            var all = fields.Concat(hit.Where(kv => kv.Key != "t")).Select(kv => kv.Key + "=" + kv.Value);
            Console.WriteLine("[Analytics] " + hit["t"] + " " + string.Join(" ", all));
        }
    }
}

namespace Android.Gms.Analytics.HitBuilders
{
    public class AppViewBuilder
    {
        public IDictionary<string, string> Build() => new Dictionary<string, string> { ["t"] = "screenview" };
    }

    public class EventBuilder
    {
        readonly Dictionary<string, string> hit = new Dictionary<string, string> { ["t"] = "event" };

        public EventBuilder(string category, string action)
        {
            hit["ec"] = category;
            hit["ea"] = action;
        }

        public EventBuilder SetLabel(string label)
        {
            hit["el"] = label;
            return this;
        }

        public IDictionary<string, string> Build() => new Dictionary<string, string>(hit);
    }
}
