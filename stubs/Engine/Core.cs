// Stand-in for the engine's Millipede.Core services (IoC, logging, maths, events, frame dispatch, coroutines, audio and accelerometer contracts).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using OpenTK;
using TinyIoC;
using TK421;

namespace Millipede.Core
{
    public static class IoC
    {
        public static T Resolve<T>() where T : class
        {
            return TinyIoCContainer.Current.Resolve<T>();
        }

        public static void RegisterSingleton<T>(T instance) where T : class
        {
            TinyIoCContainer.Current.Register<T>(instance);
        }
    }

    public interface ILogger
    {
        void V(string where, string format = null, params object[] args);
        void D(string where, string format = null, params object[] args);
    }

    /// <summary>Writes "[Log] ..." lines to stdout.</summary>
    public class Logger : ILogger
    {
        public enum Levels { None, Verbose, All }

        readonly string tag;
        readonly Levels level;

        public Logger(string tag, Levels level)
        {
            this.tag = tag;
            this.level = level;
        }

        public void V(string where, string format = null, params object[] args)
        {
            if (level != Levels.None) Write("V", tag + " " + where, format, args);
        }

        public void D(string where, string format = null, params object[] args)
        {
            if (level != Levels.None) Write("D", tag + " " + where, format, args);
        }

        public static void Debug(string tag, string format = null, params object[] args) { Write("D", tag, format, args); }

        public static void Verbose(string tag, string format = null, params object[] args) { Write("V", tag, format, args); }

        public static void Warn(string tag, string format = null, params object[] args) { Write("W", tag, format, args); }

        public static void Error(string tag, string format = null, params object[] args) { Write("E", tag, format, args); }

        public static void Error(string tag, Exception ex) { Write("E", tag, ex.ToString(), null); }

        static void Write(string kind, string tag, string format, object[] args)
        {
            var text = format == null ? string.Empty : (args == null || args.Length == 0 ? format : string.Format(format, args));
            Console.WriteLine("[Log] " + kind + " " + tag.Trim() + ": " + text);
        }
    }

    public static class MilliMath
    {
        public const float Deg2Rad = (float)(Math.PI / 180.0);

        static readonly Random random = new Random();

        /// <summary>0 to max-1.</summary>
        public static int RandomInt(int max) { return random.Next(max); }

        /// <summary>min to max-1.</summary>
        public static int RandomInt(int min, int max) { return random.Next(min, max); }

        public static float RandomFloat(float max) { return RandomFloat(0, max); }

        public static float RandomFloat(float min, float max) { return min + (float)random.NextDouble() * (max - min); }

        public static bool OneChanceIn(int n) { return random.Next(n) == 0; }

        public static float Lerp(float a, float b, float t) { return a + (b - a) * t; }

        public static float Length(PointF p) { return (float)Math.Sqrt(p.X * p.X + p.Y * p.Y); }

        public static PointF Add(PointF a, PointF b) { return new PointF(a.X + b.X, a.Y + b.Y); }

        public static PointF Add(PointF a, float x, float y) { return new PointF(a.X + x, a.Y + y); }

        public static PointF Center(RectangleF r) { return new PointF(r.X + r.Width / 2, r.Y + r.Height / 2); }
    }

    public static class TimeManager
    {
        /// <summary>Engine time per frame: the launcher runs 60 frames per second.</summary>
        public const float DELTA_TIME = 1f / 60;
    }

    public enum Alignment { None, Left, Centre, Center = Centre, Right, Top, Bottom }

    /// <summary>Named events; raised ones are queued and delivered by DispatchDeferred.</summary>
    public class EventDispatch
    {
        static readonly EventDispatch shared = new EventDispatch();

        readonly Dictionary<string, List<Action<object>>> listeners = new Dictionary<string, List<Action<object>>>();
        readonly List<KeyValuePair<string, object>> deferred = new List<KeyValuePair<string, object>>();

        public static EventDispatch SharedInstance() { return shared; }

        public void Listen<T>(string name, Action<T> handler)
        {
            if (!listeners.TryGetValue(name, out var list)) listeners[name] = list = new List<Action<object>>();
            list.Add(o => handler((T)o));
        }

        internal void Defer(string name, object data)
        {
            lock (deferred) deferred.Add(new KeyValuePair<string, object>(name, data));
        }

        public void DispatchDeferred()
        {
            KeyValuePair<string, object>[] events;
            lock (deferred)
            {
                events = deferred.ToArray();
                deferred.Clear();
            }
            foreach (var e in events)
            {
                if (listeners.TryGetValue(e.Key, out var list))
                {
                    foreach (var handler in list.ToArray()) handler(e.Value);
                }
            }
        }
    }

    /// <summary>Runs actions a number of Update calls (frames) later.</summary>
    public class FrameDispatch
    {
        class Pending { public int Frames; public Action Action; }

        readonly List<Pending> pending = new List<Pending>();

        public void InFrames(int frames, Action action, object tag = null)
        {
            pending.Add(new Pending { Frames = frames, Action = action });
        }

        public void Update()
        {
            foreach (var p in pending.ToArray())
            {
                if (--p.Frames > 0) continue;
                pending.Remove(p);
                p.Action();
            }
        }

        internal void Clear() { pending.Clear(); }
    }

    /// <summary>What a coroutine waits on; Step is called once per frame and returns true when the wait is over.</summary>
    public interface IYield
    {
        bool Step();
    }

    /// <summary>
    /// A coroutine run by an AppNode, stepped once per frame; as an IYield it is over when it has
    /// finished. The static members make the waits a coroutine can yield.
    /// </summary>
    public class Coroutine : IYield
    {
        class Wait : IYield
        {
            readonly Func<bool> done;
            public Wait(Func<bool> done) { this.done = done; }
            public bool Step() { return done(); }
        }

        readonly IEnumerator<IYield> body;
        IYield waiting;

        public bool completed;

        internal Coroutine(IEnumerator<IYield> body) { this.body = body; }

        public bool Step() { return completed; }

        /// <summary>Resumes the body when what it waits on is over.</summary>
        internal void Advance(bool first)
        {
            if (completed || (!first && waiting != null && !waiting.Step())) return;
            if (body.MoveNext()) waiting = body.Current;
            else completed = true;
        }

        public static IYield YieldOneFrame { get { return YieldForFrames(1); } }

        public static IYield YieldForFrames(int frames)
        {
            int count = 0;
            return new Wait(() => ++count >= frames);
        }

        public static IYield YieldForSeconds(float seconds, int framesPerSecond = 60) { return YieldForFrames((int)Math.Round(seconds * framesPerSecond)); }

        public static IYield YieldCondition(Func<bool> condition) { return new Wait(condition); }

        public static IYield YieldTween(Tween tween) { return new Wait(() => tween.Done); }

        /// <summary>Plays the label once and waits for it to end.</summary>
        public static IYield YieldForAnimation(AnimatedDisplayObject animation, string label)
        {
            bool ended = false;
            animation.GotoAndPlay(label, 0, a => ended = true);
            return new Wait(() => ended);
        }
    }

    public static class Extensions
    {
        public static bool None<T>(this IEnumerable<T> items) { return !items.Any(); }

        public static bool None<T>(this IEnumerable<T> items, Func<T, bool> predicate) { return !items.Any(predicate); }

        /// <summary>Reorders the list in place at random.</summary>
        public static void Shuffle<T>(this IList<T> items)
        {
            for (int i = items.Count - 1; i > 0; i--)
            {
                int j = MilliMath.RandomInt(i + 1);
                var swap = items[i];
                items[i] = items[j];
                items[j] = swap;
            }
        }

        public static float Length(this PointF p) { return MilliMath.Length(p); }
    }

    public class AccelerometerData
    {
        public Vector3 user;
    }

    public class Accelerometer
    {
        /// <summary>Raises ACCELEROMETER_CHANGED (delivered at the next DispatchDeferred).</summary>
        public static void Inject(float x, float y, float z)
        {
            EventDispatch.SharedInstance().Defer("ACCELEROMETER_CHANGED", new AccelerometerData { user = new Vector3(x, y, z) });
        }
    }

    public enum AudioPlayMode { Interrupt, Loop, Looping = Loop, Looped = Loop }

    public interface IAudioVoice
    {
        double GetDuration();
    }

    public interface IAudioEngine
    {
        bool Enabled { get; set; }
        bool IsLoaded(string name);
        object Load(string name, string group, bool stream, AudioPlayMode mode, int voiceCount);
        IAudioVoice Play(string name, float volume = 1, float pan = 0, bool interrupt = true);
        void ClearSound(string name);
        void ClearGroup(string group);
    }

    public interface ITK421ResourceLoader
    {
        IEnumerable<string> AudioResourceNames { get; }
        void LogResource(string name, string kind);
    }
}
