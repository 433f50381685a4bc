// Stand-in for the engine's TK421 commander, libraries, screen fit and GL surface view (driven frame by frame by the launcher; draws nothing).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using Android.Content;
using Millipede.Core;
using TinyIoC;

namespace TK421
{
    /// <summary>Fits a design size into the view: Width/Height/LogicalSize are the design space, ContentScale its pixels per unit.</summary>
    public class ScreenFit
    {
        public enum ScreenFitStrategy { FitVertically }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public SizeF LogicalSize { get { return new SizeF(Width, Height); } }

        public float ContentScale { get; private set; }

        /// <summary>"@3x", "@2x" or "" after the content scale.</summary>
        public string DefaultAssetSuffix { get { return ContentScale >= 2.5f ? "@3x" : ContentScale >= 1.5f ? "@2x" : string.Empty; } }

        /// <summary>FitVertically: the design height fills the view height; the width follows the view's aspect.</summary>
        public static ScreenFit FitToScreen(int designWidth, int designHeight, int viewWidth, int viewHeight, ScreenFitStrategy strategy)
        {
            float scale = (float)viewHeight / designHeight;
            return new ScreenFit { ContentScale = scale, Height = designHeight, Width = (int)Math.Round(viewWidth / scale) };
        }

        internal PointF ViewToDesign(float x, float y, int viewWidth, int viewHeight)
        {
            float offsetX = (viewWidth - Width * ContentScale) / 2, offsetY = (viewHeight - Height * ContentScale) / 2;
            return new PointF((x - offsetX) / ContentScale, (y - offsetY) / ContentScale);
        }
    }

    /// <summary>Records which art libraries are loaded; the files are absent, so templates are blank placeholders.</summary>
    public class LibraryManager
    {
        public enum LibraryFormat { Binary, JSON }

        readonly Dictionary<string, string> prefixes = new Dictionary<string, string>();

        public bool IsLibraryLoaded(string name) { return prefixes.ContainsKey(name); }

        public string PrefixForLibrary(string name)
        {
            prefixes.TryGetValue(name, out var prefix);
            return prefix;
        }

        public void LoadLibrary(string name, string folder, string prefix, LibraryFormat format, bool mipmaps)
        {
            prefixes[name] = prefix;
            Logger.Debug("LibraryManager", "load {0}/{1} (art absent: placeholders)", folder, name);
        }

        public void UnloadLibrary(string name)
        {
            prefixes.Remove(name);
            Logger.Debug("LibraryManager", "unload {0}", name);
        }

        public DisplayObject LoadFromTemplate(string name) { return new ImageDisplayObject(name); }
    }

    public class TK421Commander
    {
        public DisplayObject Root { get; } = new DisplayObject { Name = "Root" };

        public ScreenFit Screen { get { return IoC.Resolve<ScreenFit>(); } }

        public LibraryManager LibraryManager { get; } = new LibraryManager();

        public EffectManager EffectManager { get; } = new EffectManager();

        public DisplayObject LoadFromTemplate(string name) { return LibraryManager.LoadFromTemplate(name); }

        /// <summary>Advances every animation on stage by one animation frame.</summary>
        public void UpdateAnimation()
        {
            foreach (var o in Root.DrawOrder()) (o as AnimatedDisplayObject)?.Advance();
        }

        /// <summary>The node tree, one node a line, indented by depth.</summary>
        public string DescribeScene()
        {
            var text = new StringBuilder();
            Root.Describe(text, 0);
            return text.ToString();
        }
    }

    public enum TouchPhase { Began, Moved, Ended }

    /// <summary>The GL view: the launcher starts it, renders it frame by frame and feeds it touches in view pixels.</summary>
    public class TK421GLSurfaceView : Android.Views.View
    {
        TK421Commander commander;
        bool paused;

        public TK421GLSurfaceView(Context context)
            : base(context)
        {
        }

        public static int ViewWidth { get; private set; }

        public static int ViewHeight { get; private set; }

        public Action OnCreated { get; set; }

        public Action OnCommanderCreated { get; set; }

        /// <summary>Returns whether the frame should be shown.</summary>
        public Func<bool> OnRender { get; set; }

        public void OnPause() { paused = true; }

        public void OnResume() { paused = false; }

        public void Start(int width, int height)
        {
            ViewWidth = width;
            ViewHeight = height;
            commander = new TK421Commander();
            TinyIoCContainer.Current.Register<TK421Commander>(commander);
            OnCreated?.Invoke();
            OnCommanderCreated?.Invoke();
        }

        /// <summary>One frame (1/60 s): the render callback, which runs the app's update; skipped while the view is paused.</summary>
        public void RenderFrame()
        {
            if (!paused) OnRender?.Invoke();
        }

        public void Touch(TouchPhase phase, float x, float y)
        {
            var point = commander.Screen.ViewToDesign(x, y, ViewWidth, ViewHeight);
            TouchArea.Dispatch(phase, point, commander.Root);
        }
    }
}
