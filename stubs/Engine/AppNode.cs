// Stand-in for the engine's Millipede.Core app nodes: node tree, per-frame update, coroutines, tweens, touch areas and buttons.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using TK421;

namespace Millipede.Core
{
    public class AppNode
    {
        readonly List<AppNode> children = new List<AppNode>();
        readonly List<Coroutine> coroutines = new List<Coroutine>();
        readonly List<TouchArea> touchAreas = new List<TouchArea>();
        readonly List<IDisposable> disposables = new List<IDisposable>();
        TK421Commander commander;
        IAudioEngine audio;
        ITK421ResourceLoader loader;

        protected readonly List<Action> disposeActions = new List<Action>();

        public AppNode()
        {
            View = new DisplayObject { Name = GetType().Name };
            Dispatch = new FrameDispatch();
            TweenManager = new TweenManager();
        }

        public DisplayObject View { get; private set; }

        public IReadOnlyList<AppNode> Children { get { return children; } }

        public FrameDispatch Dispatch { get; private set; }

        public TweenManager TweenManager { get; private set; }

        public EventDispatch EventHandler { get { return EventDispatch.SharedInstance(); } }

        protected TK421Commander graphicsEngine { get { return commander ?? (commander = IoC.Resolve<TK421Commander>()); } }

        protected IAudioEngine audioEngine { get { return audio ?? (audio = IoC.Resolve<IAudioEngine>()); } }

        protected ITK421ResourceLoader resourceLoader { get { return loader ?? (loader = IoC.Resolve<ITK421ResourceLoader>()); } }

        public void Add(AppNode node)
        {
            children.Remove(node);
            children.Add(node);
        }

        public void Remove(AppNode node, bool dispose = false)
        {
            children.Remove(node);
            if (dispose) node.Dispose();
        }

        /// <summary>Once per frame: frame dispatch, coroutines, tweens, then child nodes.</summary>
        public virtual void Update()
        {
            Dispatch.Update();
            foreach (var run in coroutines.ToArray())
            {
                run.Advance(false);
                if (run.completed) coroutines.Remove(run);
            }
            TweenManager.Update();
            foreach (var child in children.ToArray())
            {
                if (children.Contains(child)) child.Update();
            }
        }

        /// <summary>Detaches the view and releases what the node holds, its child nodes included.</summary>
        public virtual void Dispose()
        {
            View.RemoveFromParent();
            foreach (var child in children.ToArray()) child.Dispose();
            children.Clear();
            foreach (var action in disposeActions) action();
            disposeActions.Clear();
            foreach (var d in disposables) d.Dispose();
            disposables.Clear();
            foreach (var area in touchAreas) area.Unregister();
            touchAreas.Clear();
            coroutines.Clear();
            Dispatch.Clear();
            TweenManager.CancelAll();
        }

        public void AddDisposable(IDisposable disposable)
        {
            disposables.Add(disposable);
        }

        /// <summary>Runs the coroutine up to its first yield now, then steps it once per Update.</summary>
        public Coroutine AddCoroutine(IEnumerator<IYield> coroutine)
        {
            var run = new Coroutine(coroutine);
            run.Advance(true);
            if (!run.completed) coroutines.Add(run);
            return run;
        }

        /// <summary>
        /// Tweens the numeric members named in properties (an anonymous object) from their values when
        /// the tween starts (after delay frames) to the given values. overwrite cancels this node's other
        /// tweens of the same target.
        /// </summary>
        public Tween Tween(object target, object properties, Easing easing, RepeatMode repeat = RepeatMode.None, int delay = 0,
                           Action onStart = null, Action onUpdate = null, Action onComplete = null, bool overwrite = false)
        {
            if (overwrite) TweenManager.CancelTarget(target);
            var tween = new Tween(target, properties, easing, repeat, delay, onStart, onUpdate, onComplete);
            TweenManager.Add(tween);
            return tween;
        }

        public TouchArea AddTouchArea(DisplayObject displayObject, RectangleF? area = null)
        {
            var touchArea = new TouchArea(displayObject, area, 0);
            touchAreas.Add(touchArea);
            return touchArea;
        }

        public Button AddButton(DisplayObject displayObject, Action action)
        {
            return AddButton(displayObject, 0, action);
        }

        /// <summary>padding widens the hit area on every side.</summary>
        public Button AddButton(DisplayObject displayObject, float padding, Action action)
        {
            var touchArea = new TouchArea(displayObject, null, padding);
            touchAreas.Add(touchArea);
            return new Button(touchArea, action);
        }
    }

    public enum RepeatMode { None, Once, PingPong, RockAndReturn }

    public class Easing
    {
        internal readonly int Frames;
        internal readonly Func<float, float> Curve;

        internal Easing(int frames, Func<float, float> curve)
        {
            Frames = frames;
            Curve = curve;
        }
    }

    /// <summary>Easing curves over a number of frames.</summary>
    public static class EasingFuncs
    {
        const float Back = 1.70158f;

        public static Easing Linear(int frames = 30) { return new Easing(frames, t => t); }

        public static Easing SinEaseIn(int frames = 30) { return new Easing(frames, t => 1 - (float)Math.Cos(t * Math.PI / 2)); }

        public static Easing SinEaseOut(int frames = 30) { return new Easing(frames, t => (float)Math.Sin(t * Math.PI / 2)); }

        public static Easing SinEaseInOut(int frames = 30) { return new Easing(frames, t => (1 - (float)Math.Cos(t * Math.PI)) / 2); }

        public static Easing BackEaseIn(int frames = 30) { return new Easing(frames, t => t * t * ((Back + 1) * t - Back)); }

        public static Easing BackEaseOut(int frames = 30) { return new Easing(frames, t => { t -= 1; return t * t * ((Back + 1) * t + Back) + 1; }); }

        public static Easing CircEaseIn(int frames = 30) { return new Easing(frames, t => 1 - (float)Math.Sqrt(1 - t * t)); }

        public static Easing BounceEaseOut(int frames = 30) { return new Easing(frames, Bounce); }

        static float Bounce(float t)
        {
            if (t < 1 / 2.75f) return 7.5625f * t * t;
            if (t < 2 / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
            if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
            t -= 2.625f / 2.75f;
            return 7.5625f * t * t + 0.984375f;
        }
    }

    public class Tween
    {
        class Channel { public Func<double> Get; public Action<double> Set; public double From, To; }

        readonly object target;
        readonly Easing easing;
        readonly RepeatMode repeat;
        readonly Action onStart, onUpdate, onComplete;
        readonly List<Channel> channels = new List<Channel>();
        int delay, frame;
        bool started;

        internal Tween(object target, object properties, Easing easing, RepeatMode repeat, int delay, Action onStart, Action onUpdate, Action onComplete)
        {
            this.target = target;
            this.easing = easing;
            this.repeat = repeat;
            this.delay = delay;
            this.onStart = onStart;
            this.onUpdate = onUpdate;
            this.onComplete = onComplete;
            foreach (var p in properties.GetType().GetProperties())
            {
                channels.Add(Bind(target, p.Name, Convert.ToDouble(p.GetValue(properties))));
            }
        }

        internal object Target { get { return target; } }

        /// <summary>True once the tween has ended or been cancelled.</summary>
        internal bool Done { get; set; }

        static Channel Bind(object target, string name, double to)
        {
            var type = target.GetType();
            var prop = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            if (prop != null)
            {
                return new Channel { To = to, Get = () => Convert.ToDouble(prop.GetValue(target)), Set = v => prop.SetValue(target, Convert.ChangeType(v, prop.PropertyType)) };
            }
            var field = type.GetField(name, BindingFlags.Public | BindingFlags.Instance);
            if (field == null) throw new ArgumentException("Nothing to tween named " + name + " on " + type.Name);
            return new Channel { To = to, Get = () => Convert.ToDouble(field.GetValue(target)), Set = v => field.SetValue(target, Convert.ChangeType(v, field.FieldType)) };
        }

        internal void Update()
        {
            if (Done) return;
            if (delay > 0)
            {
                delay--;
                return;
            }
            if (!started)
            {
                started = true;
                foreach (var c in channels) c.From = c.Get();
                onStart?.Invoke();
            }
            frame++;
            int frames = Math.Max(1, easing.Frames);
            bool pingPong = repeat == RepeatMode.PingPong || repeat == RepeatMode.RockAndReturn;
            float t;
            if (pingPong)
            {
                int leg = (frame - 1) / frames;
                int inLeg = (frame - 1) % frames + 1;
                t = easing.Curve(leg % 2 == 0 ? inLeg / (float)frames : 1 - inLeg / (float)frames);
            }
            else
            {
                t = frame >= frames ? 1 : easing.Curve(frame / (float)frames);
            }
            foreach (var c in channels) c.Set(c.From + (c.To - c.From) * t);
            onUpdate?.Invoke();
            if (!pingPong && frame >= frames)
            {
                Done = true;
                onComplete?.Invoke();
            }
        }
    }

    /// <summary>The tweens one node runs.</summary>
    public class TweenManager
    {
        readonly List<Tween> tweens = new List<Tween>();

        internal void Add(Tween tween) { tweens.Add(tween); }

        internal void Update()
        {
            foreach (var tween in tweens.ToArray())
            {
                tween.Update();
                if (tween.Done) tweens.Remove(tween);
            }
        }

        internal void CancelTarget(object target)
        {
            foreach (var tween in tweens.Where(t => t.Target == target).ToArray()) CancelTween(tween);
        }

        public void CancelTween(Tween tween)
        {
            tween.Done = true;
            tweens.Remove(tween);
        }

        public void CancelAll()
        {
            foreach (var tween in tweens.ToArray()) CancelTween(tween);
        }
    }

    /// <summary>
    /// A touchable region over a display object: its area in the object's own space, or the object's
    /// bounds widened by padding. A touch goes to the topmost enabled area under it, which then gets
    /// the moves and the release (or a cancel when it was disabled or left the stage meanwhile).
    /// </summary>
    public class TouchArea
    {
        static readonly List<TouchArea> live = new List<TouchArea>();
        static TouchArea captured;

        readonly RectangleF? area;
        readonly float padding;
        PointF? downPosition;

        internal TouchArea(DisplayObject displayObject, RectangleF? area, float padding)
        {
            DisplayObject = displayObject;
            this.area = area;
            this.padding = padding;
            Enabled = true;
            live.Add(this);
        }

        public event Action<TouchArea> OnTouchDown;
        public event Action<TouchArea> OnTouchMove;
        public event Action<TouchArea> OnTouchUp;
        public event Action<TouchArea> OnTouchCancel;

        public DisplayObject DisplayObject { get; private set; }

        public bool Enabled { get; set; }

        /// <summary>The touch in the display object's own space.</summary>
        public PointF? TouchPosition { get; private set; }

        /// <summary>How far the touch has moved since it went down, in the display object's space.</summary>
        public PointF? DragDistance { get; private set; }

        /// <summary>Whether the last touch position was inside the area.</summary>
        internal bool Inside { get; private set; }

        /// <summary>Drops the touch under way: this area gets nothing more of it.</summary>
        public void CancelTouch()
        {
            if (captured == this) captured = null;
        }

        internal void Unregister()
        {
            live.Remove(this);
            if (captured == this) captured = null;
        }

        bool Touchable(DisplayObject root)
        {
            return Enabled && DisplayObject.VisibleUnder(root);
        }

        bool Hit(PointF global)
        {
            if (area.HasValue) return area.Value.Contains(DisplayObject.GlobalToLocal(global));
            var bounds = DisplayObject.GlobalBounds;
            bounds.Inflate(padding, padding);
            return bounds.Contains(global);
        }

        void Track(PointF global)
        {
            var local = DisplayObject.GlobalToLocal(global);
            TouchPosition = local;
            DragDistance = downPosition.HasValue ? new PointF(local.X - downPosition.Value.X, local.Y - downPosition.Value.Y) : PointF.Empty;
            Inside = Hit(global);
        }

        /// <summary>Handles a touch at a point of the design space (the root's space).</summary>
        internal static void Dispatch(TouchPhase phase, PointF global, DisplayObject root)
        {
            if (phase == TouchPhase.Began)
            {
                var order = root.DrawOrder();
                captured = live.Where(a => a.Touchable(root) && a.Hit(global))
                               .OrderByDescending(a => order.IndexOf(a.DisplayObject))
                               .ThenByDescending(a => live.IndexOf(a))
                               .FirstOrDefault();
                if (captured == null) return;
                captured.downPosition = null;
                captured.Track(global);
                captured.downPosition = captured.TouchPosition;
                captured.DragDistance = PointF.Empty;
                captured.OnTouchDown?.Invoke(captured);
                return;
            }
            var touched = captured;
            if (touched == null) return;
            if (!touched.Touchable(root))
            {
                captured = null;
                touched.OnTouchCancel?.Invoke(touched);
                return;
            }
            touched.Track(global);
            if (phase == TouchPhase.Moved)
            {
                touched.OnTouchMove?.Invoke(touched);
                return;
            }
            captured = null;
            touched.OnTouchUp?.Invoke(touched);
        }
    }

    /// <summary>
    /// Fires its action when a touch that went down on it is released over it; the press plays the
    /// configured sound and the action goes through the configured dispatcher.
    /// </summary>
    public class Button
    {
        static Action<Action> dispatcher;
        static string pressSfx;
        static string releaseSfx;

        readonly TouchArea touchArea;

        internal Button(TouchArea touchArea, Action action)
        {
            this.touchArea = touchArea;
            touchArea.OnTouchDown += a => Play(pressSfx);
            touchArea.OnTouchUp += a =>
            {
                if (!a.Inside) return;
                Play(releaseSfx);
                if (dispatcher != null) dispatcher(action);
                else action();
            };
        }

        public static void ConfigureButtons(Action<Action> pressDispatcher, string defaultPressSfx, string defaultReleaseSfx)
        {
            dispatcher = pressDispatcher;
            pressSfx = defaultPressSfx;
            releaseSfx = defaultReleaseSfx;
        }

        public DisplayObject DisplayObject { get { return touchArea.DisplayObject; } }

        public bool Enabled
        {
            get { return touchArea.Enabled; }
            set { touchArea.Enabled = value; }
        }

        static void Play(string sfx)
        {
            if (!string.IsNullOrEmpty(sfx)) IoC.Resolve<IAudioEngine>().Play(sfx);
        }
    }
}
