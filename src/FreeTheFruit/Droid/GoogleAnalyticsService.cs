/*
 * Sends page views and events to a Google Analytics tracker that the constructor creates once, and
 * also logs each page view as a Facebook app event. Hits are queued on the device and sent every
 * 120 seconds. Errors are not sent to either service; they only go to the log.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Gms.Analytics;
using Android.Gms.Analytics.HitBuilders;

using Xamarin.Facebook;
using Xamarin.Facebook.AppEvents;

using FreeTheFruit.Core;

using Millipede.Core;

namespace FreeTheFruit.Droid
{
    public class GoogleAnalyticsService : IAnalyticsService
    {
        readonly Tracker tracker;
        readonly AppEventsLogger eventsLogger;

        public GoogleAnalyticsService(string trackingId)
        {
            var googleAnalytics = GoogleAnalytics.GetInstance(Application.Context);

            // Dispatch every two minutes
            googleAnalytics.SetLocalDispatchPeriod(120);

            tracker = googleAnalytics.NewTracker(trackingId);
            tracker.EnableAdvertisingIdCollection(true);

            eventsLogger = AppEventsLogger.NewLogger(Application.Context);
        }

        public void TrackPage(string page)
        {
            if (tracker is null)
                return;

            tracker.SetScreenName(page);
            tracker.Send(new AppViewBuilder().Build());

            // Page views are also logged to Facebook under the page name, but events are not.
            eventsLogger.LogEvent(page);
        }

        public void TrackEvent(string category, string evt)
        {
            if (tracker is null)
                return;

            tracker.Send(new EventBuilder(category, evt).Build());
        }

        public void TrackEvent(string category, Dictionary<string, string> parameters)
        {
            if (tracker is null || parameters.None())
                return;

            // Each entry becomes its own hit, with the key as the action and the value as the
            // label, so a dictionary holding "level" → "3" sends one event labelled "3".
            foreach (var kvp in parameters)
            {
                tracker.Send(new EventBuilder(category, kvp.Key).SetLabel(kvp.Value).Build());
            }
        }

        public void TrackError(Exception ex)
        {
            if (ex is null)
                return;

            Logger.Error("#", "{0}\n{1}", new object[] { ex.Message, ex.StackTrace });
        }
    }
}
