// Stand-in for Android's main thread (android.app.ActivityThread): the launcher drives activities, the UI queue and the view tree through it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public static class ActivityThread
    {
        static readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();
        static readonly List<Activity> activities = new List<Activity>();
        static Thread uiThread;

        /// <summary>The activity in front, or null when none is running.</summary>
        public static Activity Current => activities.Count > 0 ? activities[activities.Count - 1] : null;

        /// <summary>Makes the calling thread the UI thread: posts to its SynchronizationContext (await continuations) wait for RunPending.</summary>
        public static void Install()
        {
            uiThread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new UiContext());
        }

        /// <summary>Runs everything queued for the UI thread, including what those actions queue.</summary>
        public static void RunPending()
        {
            while (queue.TryDequeue(out var action)) action();
        }

        internal static void Post(Action action) => queue.Enqueue(action);

        internal static void RunOnUiThread(Action action)
        {
            if (Thread.CurrentThread == uiThread) action();
            else Post(action);
        }

        /// <summary>Creates the activity and brings it to the front (OnCreate, OnStart, OnResume); the one behind is paused, then stopped.</summary>
        public static Activity Start(Type activityType)
        {
            var previous = Current;
            var activity = (Activity)Activator.CreateInstance(activityType);
            if (previous != null) Pause(previous);
            activities.Add(activity);
            activity.OnCreate(null);
            activity.OnStart();
            Resume(activity);
            if (previous != null)
            {
                previous.Stopped = true;
                previous.OnStop();
            }
            return activity;
        }

        /// <summary>Ends the activity; when it was in front, the one behind comes back (OnStart, OnResume).</summary>
        internal static void Finish(Activity activity)
        {
            if (!activities.Contains(activity)) return;
            var wasCurrent = activity == Current;
            Pause(activity);
            activities.Remove(activity);
            if (wasCurrent && Current != null)
            {
                Restart(Current);
                Resume(Current);
            }
            if (!activity.Stopped)
            {
                activity.Stopped = true;
                activity.OnStop();
            }
            activity.OnDestroy();
        }

        /// <summary>The app goes to the background: the front activity is paused, then stopped.</summary>
        public static void PauseCurrent()
        {
            if (Current == null) return;
            Pause(Current);
            if (Current.Stopped) return;
            Current.Stopped = true;
            Current.OnStop();
        }

        /// <summary>The app comes back: the front activity is started again, with its fragments, and resumed.</summary>
        public static void ResumeCurrent()
        {
            if (Current == null) return;
            if (Current.Stopped) Restart(Current);
            Resume(Current);
        }

        static void Restart(Activity activity)
        {
            activity.Stopped = false;
            activity.OnStart();
            activity.FragmentManager.Start();
        }

        static void Pause(Activity activity)
        {
            if (!activity.Resumed) return;
            activity.Resumed = false;
            activity.OnPause();
        }

        static void Resume(Activity activity)
        {
            if (activity.Resumed) return;
            activity.Resumed = true;
            activity.OnResume();
        }

        /// <summary>Back cancels the alert on top, if one is shown; else the activity handles it.</summary>
        public static void BackPressed()
        {
            if (Current == null) return;
            if (Current.Dialogs.Count > 0) Current.Dialogs[Current.Dialogs.Count - 1].Cancel();
            else Current.OnBackPressed();
        }

        /// <summary>The shown (visible) view with that id name in the front activity: dialogs first, then the topmost fragment, then the content view.</summary>
        public static View FindShownView(string idName)
        {
            var id = ResourceTable.ValueOf("Id", idName);
            if (id == null || Current == null) return null;
            foreach (var root in Roots(Current))
            {
                var found = FindShown(root, id.Value);
                if (found != null) return found;
            }
            return null;
        }

        static View FindShown(View view, int id)
        {
            if (view.Visibility != ViewStates.Visible) return null;
            if (view.Id == id) return view;
            var group = view as ViewGroup;
            for (var i = 0; group != null && i < group.ChildCount; i++)
            {
                var found = FindShown(group.GetChildAt(i), id);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>Topmost first: dialogs, then the children of the content frame from the last added.</summary>
        static IEnumerable<View> Roots(Activity activity)
        {
            for (var i = activity.Dialogs.Count - 1; i >= 0; i--) yield return activity.Dialogs[i].View;
            var content = activity.Window.Content;
            for (var i = content.ChildCount - 1; i >= 0; i--) yield return content.GetChildAt(i);
        }

        /// <summary>The front activity's view tree (and dialogs), one view a line: type, #id name, visibility, "text"; hidden views' children are left out.</summary>
        public static string DescribeShownViews()
        {
            var text = new StringBuilder();
            if (Current == null) return "(no activity)";
            text.Append(Current.GetType().Name).Append('\n');
            Describe(text, Current.Window.Content, 1);
            foreach (var dialog in Current.Dialogs)
            {
                text.Append("Dialog\n");
                Describe(text, dialog.View, 1);
            }
            return text.ToString();
        }

        static void Describe(StringBuilder text, View view, int depth)
        {
            text.Append(' ', depth * 2).Append(view.GetType().Name);
            var name = ResourceTable.NameOf("Id", view.Id);
            if (name != null) text.Append(" #").Append(name);
            text.Append(' ').Append(view.Visibility.ToString().ToLowerInvariant());
            if (!view.Enabled) text.Append(" disabled");
            if (view is TextView textView && textView.Text.Length > 0) text.Append(" \"").Append(textView.Text.Replace("\n", "\\n")).Append('"');
            if (view is ImageView image && image.imageResource != 0) text.Append(" @").Append(ResourceTable.NameOf("Drawable", image.imageResource));
            text.Append('\n');
            if (view.Visibility != ViewStates.Visible || !(view is ViewGroup group)) return;
            for (var i = 0; i < group.ChildCount; i++) Describe(text, group.GetChildAt(i), depth + 1);
        }

        /// <summary>The window whose tree has this root (a content frame or a dialog's view).</summary>
        internal static IBinder WindowOf(View root) =>
            activities.FirstOrDefault(a => a.Window.Content == root || a.Dialogs.Any(d => d.View == root))?.Window;

        sealed class UiContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => queue.Enqueue(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread == uiThread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    queue.Enqueue(() =>
                    {
                        try { d(state); }
                        finally { done.Set(); }
                    });
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    /// <summary>
    /// The app's generated resource ids (class FreeTheFruit.Droid.Resource, found by reflection) and Android's own ids:
    /// names to values and back, per kind ("Id", "Layout", ...).
    /// </summary>
    internal static class ResourceTable
    {
        static readonly Dictionary<string, int> androidIds = new Dictionary<string, int>
        {
            ["content"] = Android.Resource.Id.Content,
            ["button1"] = Android.Resource.Id.Button1,
            ["button2"] = Android.Resource.Id.Button2,
            ["button3"] = Android.Resource.Id.Button3
        };

        static Type appResource;

        internal static Type AppResource => appResource ??= AppDomain.CurrentDomain.GetAssemblies()
            .Select(a => a.GetType("FreeTheFruit.Droid.Resource")).FirstOrDefault(t => t != null)
            ?? throw new InvalidOperationException("The app's resource class FreeTheFruit.Droid.Resource is not loaded");

        static IEnumerable<FieldInfo> Fields(string kind) =>
            AppResource.GetNestedType(kind)?.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.IsLiteral && f.FieldType == typeof(int))
            ?? Enumerable.Empty<FieldInfo>();

        internal static int? ValueOf(string kind, string name)
        {
            var field = Fields(kind).FirstOrDefault(f => f.Name == name);
            if (field != null) return (int)field.GetRawConstantValue();
            return kind == "Id" && androidIds.TryGetValue(name, out var id) ? id : (int?)null;
        }

        internal static string NameOf(string kind, int value)
        {
            var field = Fields(kind).FirstOrDefault(f => (int)f.GetRawConstantValue() == value);
            if (field != null) return field.Name;
            return kind == "Id" ? androidIds.FirstOrDefault(p => p.Value == value).Key : null;
        }
    }
}
