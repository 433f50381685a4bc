// Stand-in for Android's Android.Widget, Android.Text and Android.Text.Method (no Android workload here; views draw nothing).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
    public class TextView : View
    {
        string text = string.Empty;
        IInputFilter[] filters = new IInputFilter[0];

        public TextView(Context context)
            : base(context)
        {
        }

        public TextView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        /// <summary>As in Android, the input filters apply to text that is set.</summary>
        public string Text
        {
            get => text;
            set
            {
                text = value ?? string.Empty;
                foreach (var filter in filters) text = filter.Filter(text);
            }
        }

        public Color CurrentTextColor { get; private set; } = Color.Argb(255, 0, 0, 0);
        public Typeface Typeface { get; set; }
        public float TextSize { get; set; } = 14;
        public TextAlignment TextAlignment { get; set; }
        public IMovementMethod MovementMethod { get; set; }
        public TextPaint Paint { get; } = new TextPaint();

        public event EventHandler<EditorActionEventArgs> EditorAction;

        public void SetTextColor(Color color) => CurrentTextColor = color;

        public void SetFilters(IInputFilter[] filters) => this.filters = filters;

        /// <summary>The keyboard's action key (e.g. Done) pressed in this view.</summary>
        public void OnEditorAction(ImeAction actionCode) => EditorAction?.Invoke(this, new EditorActionEventArgs(actionCode));

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(ImeAction actionId)
            {
                ActionId = actionId;
            }

            public ImeAction ActionId { get; }
            public bool Handled { get; set; }
        }
    }

    public class Button : TextView
    {
        public Button(Context context)
            : base(context)
        {
        }

        public Button(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        /// <summary>A tap on a text field focuses it.</summary>
        public override bool PerformClick()
        {
            if (Enabled) RequestFocus();
            return base.PerformClick();
        }
    }

    public class ImageView : View
    {
        internal int imageResource;
        Bitmap bitmap;
        Color? tint;

        public ImageView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public void SetImageResource(int resId)
        {
            imageResource = resId;
            bitmap = null;
        }

        public void SetImageBitmap(Bitmap bm)
        {
            bitmap = bm;
            imageResource = 0;
        }

        /// <summary>
        /// The mode is ignored and only the colour is kept as the tint; Android blends by the given
        /// mode.
        /// </summary>
        public void SetColorFilter(Color color, PorterDuff.Mode mode) => tint = color;

        /// <summary>
        /// Any filter passed here, not only null, clears the tint; Android applies the filter it is
        /// given.
        /// </summary>
        public void SetColorFilter(ColorFilter cf) => tint = null;
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context)
            : base(context)
        {
        }

        public LinearLayout(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context)
            : base(context)
        {
        }

        public FrameLayout(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }
    }

    public abstract class AdapterView : ViewGroup
    {
        protected AdapterView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        public bool PerformItemClick(View view, int position, long id)
        {
            ItemClick?.Invoke(this, new ItemClickEventArgs(this, view, position, id));
            return ItemClick != null;
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }
    }

    /// <summary>Holds a row view for every item of its adapter, re-bound (reusing the rows) when the data changes.</summary>
    public class ListView : AdapterView
    {
        BaseAdapter adapter;

        public ListView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public Drawable Divider { get; set; }
        public int DividerHeight { get; set; }

        public BaseAdapter Adapter
        {
            get => adapter;
            set
            {
                if (adapter != null) adapter.Changed -= Populate;
                adapter = value;
                if (adapter != null) adapter.Changed += Populate;
                Populate();
            }
        }

        void Populate()
        {
            var count = adapter?.Count ?? 0;
            for (var i = 0; i < count; i++)
            {
                var old = GetChildAt(i);
                // The convertView offered is whatever row already sits at this index. Android
                // offers a scrapped row of the same view type, which may have shown another
                // position.
                var row = adapter.GetView(i, old, this);
                if (row == old) continue;
                if (old != null) RemoveView(old);
                AddView(row, i);
            }
            while (ChildCount > count) RemoveView(GetChildAt(ChildCount - 1));
        }
    }

    public abstract class BaseAdapter : Java.Lang.Object
    {
        internal event Action Changed;

        public abstract int Count { get; }

        /// <summary>
        /// Nothing in the shown list calls this. A tapped row raises ItemClick with its position as
        /// the id, where Android passes the adapter's GetItemId for that position.
        /// </summary>
        public abstract long GetItemId(int position);

        public abstract View GetView(int position, View convertView, ViewGroup parent);

        /// <summary>
        /// The list never consults this, so tapping a row whose item is disabled still raises
        /// ItemClick; Android does not click disabled items.
        /// </summary>
        public virtual bool IsEnabled(int position) => true;

        public void NotifyDataSetChanged() => Changed?.Invoke();
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
    }
}

namespace Android.Text
{
    public interface IInputFilter
    {
        string Filter(string source);
    }

    public class InputFilterAllCaps : Java.Lang.Object, IInputFilter
    {
        public string Filter(string source) => source.ToUpperInvariant();
    }
}

namespace Android.Text.Method
{
    public interface IMovementMethod
    {
    }

    public class ScrollingMovementMethod : Java.Lang.Object, IMovementMethod
    {
    }
}
