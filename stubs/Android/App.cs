// Stand-in for Android's Android.App: activities, fragments and dialogs (no Android workload here).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    /// <summary>
    /// Imitates the activity, fragment and alert dialog classes over an in-process view tree.
    /// ActivityThread drives the lifecycle calls. Finish, committed transactions and back stack
    /// pops are posted to its UI queue and run only on the next RunPending. A shown dialog stays in
    /// its owner's Dialogs list until a button or Cancel removes it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Icon { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public string Theme { get; set; }
        public bool HardwareAccelerated { get; set; }
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }

    public class Application : Android.Content.Context
    {
        public static Android.Content.Context Context { get; } = new Application();
    }

    /// <summary>An activity; ActivityThread runs its lifecycle.</summary>
    public class Activity : Android.Content.Context
    {
        internal readonly List<AlertDialog> Dialogs = new List<AlertDialog>();
        internal bool Resumed;
        internal bool Stopped;

        public Activity()
        {
            Window = new Window(this);
            FragmentManager = new FragmentManager(this);
        }

        public Activity(IntPtr javaReference, JniHandleOwnership transfer)
            : this()
        {
        }

        public Window Window { get; }
        public FragmentManager FragmentManager { get; }
        /// <summary>
        /// A new LayoutInflater is made on each read, where Android returns the window's single
        /// inflater.
        /// </summary>
        public LayoutInflater LayoutInflater => new LayoutInflater(this);

        /// <summary>The root view given to SetContentView.</summary>
        public View ContentView { get; private set; }

        protected internal virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected internal virtual void OnStart()
        {
        }

        protected internal virtual void OnResume()
        {
        }

        protected internal virtual void OnPause()
        {
        }

        protected internal virtual void OnStop()
        {
        }

        protected internal virtual void OnDestroy()
        {
        }

        /// <summary>Pops the fragment back stack, or finishes the activity when it is empty.</summary>
        public virtual void OnBackPressed()
        {
            if (!FragmentManager.PopNow()) Finish();
        }

        public bool RequestWindowFeature(WindowFeatures featureId)
        {
            // Any feature is accepted with true, where Android reports whether the window supports
            // it. The late call throws InvalidOperationException here, not Android's
            // AndroidRuntimeException.
            if (ContentView != null) throw new InvalidOperationException("requestFeature() must be called before adding content");
            return true;
        }

        public void SetContentView(int layoutResID) => SetContentView(LayoutInflater.Inflate(layoutResID, null));

        public void SetContentView(View view)
        {
            if (ContentView != null) Window.Content.RemoveView(ContentView);
            ContentView = view;
            Window.Content.AddView(view, 0);
        }

        public T FindViewById<T>(int id) where T : View => Window.DecorView.FindViewById<T>(id);

        public void Finish() => ActivityThread.Post(() => ActivityThread.Finish(this));

        public void RunOnUiThread(Action action) => ActivityThread.RunOnUiThread(action);
    }

    public class Fragment : Java.Lang.Object
    {
        public Bundle Arguments { get; set; }
        /// <summary>Null once the fragment has been removed from its activity.</summary>
        public Activity Activity { get; internal set; }
        /// <summary>
        /// On a fragment that is not attached this throws NullReferenceException, where Android
        /// throws IllegalStateException.
        /// </summary>
        public Resources Resources => Activity.Resources;
        internal View View { get; set; }

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;

        public virtual void OnStart()
        {
        }

        public virtual void OnDestroy()
        {
        }

        public virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
        }

        public void StartActivity(Intent intent) => Activity.StartActivity(intent);
    }

    /// <summary>Runs committed transactions and back stack pops on the UI queue (the next RunPending), as Android does.</summary>
    public class FragmentManager : Java.Lang.Object
    {
        readonly Activity activity;
        readonly List<FragmentTransaction> backStack = new List<FragmentTransaction>();
        readonly List<Fragment> added = new List<Fragment>();
        int nextId;

        internal FragmentManager(Activity activity)
        {
            this.activity = activity;
        }

        public int BackStackEntryCount => backStack.Count;

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        public void PopBackStack() => ActivityThread.Post(() => PopNow());

        internal int Commit(FragmentTransaction transaction)
        {
            ActivityThread.Post(() => Execute(transaction));
            return transaction.OnBackStack ? nextId++ : -1;
        }

        void Execute(FragmentTransaction transaction)
        {
            if (transaction.OnBackStack) backStack.Add(transaction);
            foreach (var (containerId, fragment) in transaction.Added)
            {
                var container = activity.FindViewById<ViewGroup>(containerId)
                    ?? throw new InvalidOperationException($"No view found for id 0x{containerId:x} for fragment {fragment.GetType().Name}");
                fragment.Activity = activity;
                added.Add(fragment);
                fragment.OnCreate(null);
                fragment.View = fragment.OnCreateView(activity.LayoutInflater, container, null);
                if (fragment.View != null) container.AddView(fragment.View);
                // Only OnCreate, OnCreateView and OnStart run here; Android also calls onAttach
                // and onResume.
                fragment.OnStart();
            }
        }

        /// <summary>Undoes the last back stack transaction: its fragments leave their containers and are destroyed.</summary>
        internal bool PopNow()
        {
            if (backStack.Count == 0) return false;
            var transaction = backStack[backStack.Count - 1];
            backStack.RemoveAt(backStack.Count - 1);
            for (var i = transaction.Added.Count - 1; i >= 0; i--)
            {
                var fragment = transaction.Added[i].Fragment;
                if (fragment.View?.Parent != null) fragment.View.Parent.RemoveView(fragment.View);
                // OnDestroy is the only callback a popped fragment gets; Android also pauses,
                // stops and detaches it.
                fragment.OnDestroy();
                added.Remove(fragment);
                fragment.Activity = null;
            }
            return true;
        }

        /// <summary>The activity is started again: so are the fragments it holds.</summary>
        internal void Start()
        {
            foreach (var fragment in added.ToArray()) fragment.OnStart();
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        readonly FragmentManager manager;
        internal readonly List<(int ContainerId, Fragment Fragment)> Added = new List<(int, Fragment)>();
        internal bool OnBackStack;
        internal int[] Animations;
        bool committed;

        internal FragmentTransaction(FragmentManager manager)
        {
            this.manager = manager;
        }

        public FragmentTransaction Add(int containerViewId, Fragment fragment)
        {
            Added.Add((containerViewId, fragment));
            return this;
        }

        public FragmentTransaction AddToBackStack(string name)
        {
            OnBackStack = true;
            return this;
        }

        /// <summary>Kept with the transaction; nothing is drawn, so nothing is animated.</summary>
        public FragmentTransaction SetCustomAnimations(int enter, int exit, int popEnter, int popExit)
        {
            Animations = new[] { enter, exit, popEnter, popExit };
            return this;
        }

        public int Commit()
        {
            // A second commit throws InvalidOperationException, where Android throws
            // IllegalStateException.
            if (committed) throw new InvalidOperationException("commit already called");
            committed = true;
            return manager.Commit(this);
        }
    }

    /// <summary>A shown dialog is printed and its view (title, message, buttons button1/2/3) stays findable until a button closes it or back cancels it.</summary>
    public class AlertDialog : Java.Lang.Object
    {
        readonly Activity owner;

        public event EventHandler CancelEvent;

        internal void Cancel()
        {
            owner.Dialogs.Remove(this);
            CancelEvent?.Invoke(this, EventArgs.Empty);
        }

        AlertDialog(Activity owner)
        {
            this.owner = owner;
            View = new LinearLayout(owner);
        }

        internal LinearLayout View { get; }

        public class Builder : Java.Lang.Object
        {
            readonly Context context;
            readonly string[] texts = new string[3];
            readonly EventHandler<DialogClickEventArgs>[] handlers = new EventHandler<DialogClickEventArgs>[3];
            string title, message;

            public Builder(Context context)
            {
                this.context = context;
            }

            public Builder SetTitle(string title)
            {
                this.title = title;
                return this;
            }

            public Builder SetMessage(string message)
            {
                this.message = message;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(0, text, handler);

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(1, text, handler);

            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(2, text, handler);

            Builder SetButton(int index, string text, EventHandler<DialogClickEventArgs> handler)
            {
                texts[index] = text;
                handlers[index] = handler;
                return this;
            }

            public AlertDialog Show()
            {
                // A context that is not an activity is shown on the front activity here, where
                // Android's show fails for a context without a window token.
                var owner = context as Activity ?? ActivityThread.Current;
                var dialog = new AlertDialog(owner);
                if (title != null) dialog.View.AddView(new TextView(owner) { Text = title });
                if (message != null) dialog.View.AddView(new TextView(owner) { Text = message });
                for (var i = 0; i < 3; i++)
                {
                    if (texts[i] == null) continue;
                    var handler = handlers[i];
                    var which = -1 - i;
                    var button = new Button(owner) { Id = Android.Resource.Id.Button1 + i, Text = texts[i] };
                    button.Click += (sender, e) =>
                    {
                        handler?.Invoke(dialog, new DialogClickEventArgs(which));
                        owner.Dialogs.Remove(dialog);
                    };
                    dialog.View.AddView(button);
                }
                owner.Dialogs.Add(dialog);
                Console.WriteLine($"[Android] Alert: {title} / {message}");
                return dialog;
            }
        }
    }
}
