// Stand-in for Android's Android.Views and Android.Views.InputMethods (no Android workload here; views draw nothing).
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Widget;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public enum WindowFeatures
    {
        NoTitle = 1
    }

    [Flags]
    public enum SystemUiFlags
    {
        HideNavigation = 2,
        Fullscreen = 4,
        ImmersiveSticky = 4096
    }

    [Flags]
    public enum StatusBarVisibility
    {
        Visible = 0
    }

    public enum TextAlignment
    {
        Center = 4
    }

    public class View : Java.Lang.Object
    {
        static View focused;

        object background;

        public View(Context context)
        {
            Context = context;
        }

        public View(Context context, IAttributeSet attrs)
            : this(context)
        {
        }

        public Context Context { get; }
        public int Id { get; set; } = -1;
        public ViewStates Visibility { get; set; }
        public float Alpha { get; set; } = 1;
        public bool Enabled { get; set; } = true;
        public Java.Lang.Object Tag { get; set; }
        public StatusBarVisibility SystemUiVisibility { get; set; }
        public ViewGroup Parent { get; internal set; }

        /// <summary>The activity window the view is shown in, or null when it is not attached.</summary>
        public IBinder WindowToken
        {
            get
            {
                View root = this;
                while (root.Parent != null) root = root.Parent;
                return ActivityThread.WindowOf(root);
            }
        }

        public event EventHandler Click;
        public event EventHandler<FocusChangeEventArgs> FocusChange;

        /// <summary>
        /// A tap: a disabled view ignores it; a view without a click handler passes it to its parent
        /// (a list row becomes the list's item click), as touches go in Android.
        /// </summary>
        public virtual bool PerformClick()
        {
            if (!Enabled) return false;
            if (Click != null) return CallOnClick();
            if (Parent is ListView list) return list.PerformItemClick(this, list.IndexOfChild(this), list.IndexOfChild(this));
            return Parent != null && Parent.PerformClick();
        }

        public bool CallOnClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        /// <summary>Moves the focus here; the view that had it and this view hear of it.</summary>
        public bool RequestFocus()
        {
            if (focused == this) return true;
            var old = focused;
            focused = this;
            old?.FocusChange?.Invoke(old, new FocusChangeEventArgs(false));
            FocusChange?.Invoke(this, new FocusChangeEventArgs(true));
            return true;
        }

        public T FindViewById<T>(int id) where T : View => (T)Find(id);

        internal virtual View Find(int id) => Id == id ? this : null;

        public void SetBackgroundResource(int resid) => background = resid;

        public void SetBackgroundColor(Color color) => background = color;

        public ViewPropertyAnimator Animate() => new ViewPropertyAnimator(this);

        public void RequestLayout()
        {
        }

        public virtual void Draw(Canvas canvas)
        {
        }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus)
            {
                HasFocus = hasFocus;
            }

            public bool HasFocus { get; }
        }
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context)
            : base(context)
        {
        }

        public ViewGroup(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public int ChildCount => children.Count;

        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;

        internal int IndexOfChild(View child) => children.IndexOf(child);

        public void AddView(View child) => AddView(child, children.Count);

        internal void AddView(View child, int index)
        {
            if (child.Parent != null) throw new InvalidOperationException("The specified child already has a parent.");
            children.Insert(index, child);
            child.Parent = this;
        }

        public void RemoveView(View view)
        {
            if (children.Remove(view)) view.Parent = null;
        }

        internal override View Find(int id)
        {
            var found = base.Find(id);
            for (var i = 0; found == null && i < children.Count; i++) found = children[i].Find(id);
            return found;
        }
    }

    /// <summary>An activity's window; it is also the token of the views shown in it.</summary>
    public class Window : Java.Lang.Object, IBinder
    {
        internal Window(Context context)
        {
            Content = new FrameLayout(context) { Id = Android.Resource.Id.Content };
        }

        public View DecorView => Content;

        /// <summary>The content frame (id android.R.id.content): the content view and the fragments added over it.</summary>
        internal FrameLayout Content { get; }
    }

    /// <summary>Animations draw nothing here, so a property takes its end value at once.</summary>
    public class ViewPropertyAnimator : Java.Lang.Object
    {
        readonly View view;

        internal ViewPropertyAnimator(View view)
        {
            this.view = view;
        }

        public ViewPropertyAnimator Alpha(float value)
        {
            view.Alpha = value;
            return this;
        }

        public ViewPropertyAnimator SetDuration(long duration) => this;

        public void Start()
        {
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction
    {
        Done = 6
    }

    public class InputMethodManager : Java.Lang.Object
    {
        /// <summary>There is no soft keyboard; as in Android, a token of no shown window does nothing.</summary>
        public bool HideSoftInputFromWindow(IBinder windowToken, int flags) => windowToken != null;
    }
}

namespace Android
{
    public static class Resource
    {
        public static class Id
        {
            public const int Content = 0x01020002;
            public const int Button1 = 0x01020019;
            public const int Button2 = 0x0102001a;
            public const int Button3 = 0x0102001b;
        }
    }
}
