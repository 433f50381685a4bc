// Stand-in for the engine's TK421 display objects: a real scene graph (children, transform, alpha, visibility, z order, bounds) that draws nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Numerics;
using System.Text;
using Millipede.Core;

namespace TK421
{
    public enum BlendMode { PremultAlphaBlend, Add, MutiplyInverted }

    public class DisplayObject : IEnumerable<DisplayObject>
    {
        readonly List<DisplayObject> children = new List<DisplayObject>();

        public DisplayObject()
        {
            ScaleX = ScaleY = 1;
            Alpha = 1;
            Visible = true;
        }

        public string Name { get; set; }

        public DisplayObject Parent { get; private set; }

        public IReadOnlyList<DisplayObject> Children { get { return children; } }

        public float X { get; set; }

        public float Y { get; set; }

        public PointF Position
        {
            get { return new PointF(X, Y); }
            set { X = value.X; Y = value.Y; }
        }

        public float ScaleX { get; set; }

        public float ScaleY { get; set; }

        public float Scale
        {
            get { return ScaleX; }
            set { ScaleX = ScaleY = value; }
        }

        /// <summary>Radians.</summary>
        public float Rotation { get; set; }

        public float Alpha { get; set; }

        public bool Visible { get; set; }

        public BlendMode BlendMode { get; set; }

        public DisplayObject MaskObject { get; set; }

        /// <summary>What the object itself covers in its own space (none for a plain container).</summary>
        internal virtual RectangleF? Content { get { return null; } }

        /// <summary>
        /// The named child. Art libraries are absent, so a placeholder from a template makes a blank
        /// placeholder child for any name it is asked for, laid out in rows of five so that no two
        /// overlap (each stays reachable by touch).
        /// </summary>
        public DisplayObject this[string name]
        {
            get
            {
                var child = children.FirstOrDefault(c => c.Name == name);
                if (child == null && this is ImageDisplayObject placeholder)
                {
                    int k = placeholder.MadeChildren++;
                    child = new ImageDisplayObject(name) { X = k % 5 * ImageDisplayObject.Size, Y = k / 5 * ImageDisplayObject.Size };
                    AddChild(child);
                }
                return child;
            }
        }

        /// <summary>The first descendant with that name, depth first (a template placeholder makes it as a child when missing).</summary>
        public DisplayObject GetByInstanceName(string name)
        {
            return Find(name) ?? (this is ImageDisplayObject ? this[name] : null);
        }

        DisplayObject Find(string name)
        {
            foreach (var child in children)
            {
                var found = child.Name == name ? child : child.Find(name);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>Adds on top; a child already here moves to the top.</summary>
        public void AddChild(DisplayObject child)
        {
            InsertChildAt(child, children.Count - (child.Parent == this ? 1 : 0));
        }

        public void InsertChildAt(DisplayObject child, int index)
        {
            child.RemoveFromParent();
            children.Insert(Math.Min(index, children.Count), child);
            child.Parent = this;
        }

        public void InsertBelow(DisplayObject child, DisplayObject sibling)
        {
            child.RemoveFromParent();
            InsertChildAt(child, Math.Max(0, children.IndexOf(sibling)));
        }

        public void InsertAbove(DisplayObject child, DisplayObject sibling)
        {
            child.RemoveFromParent();
            InsertChildAt(child, children.IndexOf(sibling) + 1);
        }

        public void RemoveChild(DisplayObject child)
        {
            if (children.Remove(child)) child.Parent = null;
        }

        public void RemoveAllChildren()
        {
            foreach (var child in children) child.Parent = null;
            children.Clear();
        }

        public void RemoveFromParent()
        {
            Parent?.RemoveChild(this);
        }

        public IEnumerator<DisplayObject> GetEnumerator() { return children.ToList().GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        Matrix3x2 LocalMatrix
        {
            get { return Matrix3x2.CreateScale(ScaleX, ScaleY) * Matrix3x2.CreateRotation(Rotation) * Matrix3x2.CreateTranslation(X, Y); }
        }

        /// <summary>From this object's space to the top of its tree (the design space when on stage).</summary>
        internal Matrix3x2 GlobalMatrix
        {
            get { return Parent == null ? LocalMatrix : LocalMatrix * Parent.GlobalMatrix; }
        }

        internal PointF GlobalToLocal(PointF global)
        {
            Matrix3x2.Invert(GlobalMatrix, out var inverse);
            var v = Vector2.Transform(new Vector2(global.X, global.Y), inverse);
            return new PointF(v.X, v.Y);
        }

        /// <summary>
        /// Bounds of this object and its descendants in targetSpace; null: around the object's own
        /// origin, with its own scale and rotation but not its position.
        /// </summary>
        public RectangleF GetBounds(DisplayObject targetSpace = null)
        {
            if (targetSpace == null) return BoundsIn(Matrix3x2.CreateScale(ScaleX, ScaleY) * Matrix3x2.CreateRotation(Rotation));
            Matrix3x2.Invert(targetSpace.GlobalMatrix, out var toTarget);
            return BoundsIn(GlobalMatrix * toTarget);
        }

        /// <summary>Bounds in the space at the top of the object's tree (the design space when on stage).</summary>
        internal RectangleF GlobalBounds { get { return BoundsIn(GlobalMatrix); } }

        RectangleF BoundsIn(Matrix3x2 toSpace)
        {
            RectangleF? bounds = null;
            Accumulate(toSpace, ref bounds);
            if (bounds.HasValue) return bounds.Value;
            var origin = Vector2.Transform(Vector2.Zero, toSpace);
            return new RectangleF(origin.X, origin.Y, 0, 0);
        }

        void Accumulate(Matrix3x2 toSpace, ref RectangleF? bounds)
        {
            var content = Content;
            if (content.HasValue)
            {
                var r = content.Value;
                var corners = new[] { new Vector2(r.Left, r.Top), new Vector2(r.Right, r.Top), new Vector2(r.Left, r.Bottom), new Vector2(r.Right, r.Bottom) }
                    .Select(c => Vector2.Transform(c, toSpace)).ToArray();
                float left = corners.Min(c => c.X), top = corners.Min(c => c.Y);
                var rect = RectangleF.FromLTRB(left, top, corners.Max(c => c.X), corners.Max(c => c.Y));
                bounds = bounds.HasValue ? RectangleF.Union(bounds.Value, rect) : rect;
            }
            foreach (var child in children) child.Accumulate(child.LocalMatrix * toSpace, ref bounds);
        }

        /// <summary>True when this object hangs under root and it and all its ancestors are visible.</summary>
        internal bool VisibleUnder(DisplayObject root)
        {
            for (var o = this; o != null; o = o.Parent)
            {
                if (!o.Visible) return false;
                if (o == root) return true;
            }
            return false;
        }

        /// <summary>This tree in drawing order (parents before children, later siblings above).</summary>
        internal List<DisplayObject> DrawOrder()
        {
            var list = new List<DisplayObject> { this };
            foreach (var child in children) list.AddRange(child.DrawOrder());
            return list;
        }

        internal virtual string Details { get { return string.Empty; } }

        internal void Describe(StringBuilder text, int depth)
        {
            var b = GetBounds(null);
            text.Append(new string(' ', depth * 2)).Append(GetType().Name);
            if (!string.IsNullOrEmpty(Name)) text.Append(" \"").Append(Name).Append('"');
            text.AppendFormat(CultureInfo.InvariantCulture, " pos=({0:0.#},{1:0.#}) size=({2:0.#}x{3:0.#})", X, Y, b.Width, b.Height);
            if (ScaleX != 1 || ScaleY != 1) text.AppendFormat(CultureInfo.InvariantCulture, " scale=({0:0.##},{1:0.##})", ScaleX, ScaleY);
            if (Rotation != 0) text.AppendFormat(CultureInfo.InvariantCulture, " rot={0:0.##}", Rotation);
            text.AppendFormat(CultureInfo.InvariantCulture, " visible={0} alpha={1:0.##}", Visible, Alpha).Append(Details).AppendLine();
            foreach (var child in children) child.Describe(text, depth + 1);
        }
    }

    /// <summary>A frame label of a template's timeline.</summary>
    public class FrameLabel
    {
        public int LastFrame { get; internal set; }
    }

    /// <summary>The timeline a template was made from; without art data every label is one frame long.</summary>
    public class TemplateClip
    {
        public LabelTable Labels { get; } = new LabelTable();

        public class LabelTable
        {
            public FrameLabel this[string label] { get { return new FrameLabel { LastFrame = 1 }; } }
        }
    }

    /// <summary>
    /// A timeline animation advanced by TK421Commander.UpdateAnimation. Loops: -1 repeats forever,
    /// n plays n more times after the first; at the end OnComplete is called.
    /// </summary>
    public class AnimatedDisplayObject : DisplayObject
    {
        static Action<string, float, float> frameSfx;

        class FrameSfx { public string Name; public int Frame; public float Volume; public bool EveryPass; }

        readonly List<FrameSfx> sounds = new List<FrameSfx>();
        float position = 1;
        int startFrame = 1, endFrame = 1;
        bool playing;

        public AnimatedDisplayObject()
        {
            PlaybackSpeed = 1;
        }

        public static void ConfigureSFX(Action<string, float, float> playSfx)
        {
            frameSfx = playSfx;
        }

        public TemplateClip TemplateClip { get; } = new TemplateClip();

        public Action<AnimatedDisplayObject> OnComplete { get; set; }

        public float PlaybackSpeed { get; set; }

        /// <summary>False pauses the animation where it is; true resumes it.</summary>
        public bool Playing
        {
            get { return playing; }
            set { playing = value; }
        }

        /// <summary>Passes still to play after the current one (-1: forever).</summary>
        public int RepeatCount { get; set; }

        /// <summary>Plays the sound (through ConfigureSFX) whenever the animation reaches the frame; everyPass false: only the first time.</summary>
        public void AddSFX(string sfx, int frame, float volume, bool everyPass)
        {
            sounds.Add(new FrameSfx { Name = sfx, Frame = frame, Volume = volume, EveryPass = everyPass });
        }

        public string CurrentLabel { get; private set; }

        /// <summary>First frame of the current label.</summary>
        public int StartFrame { get { return startFrame; } }

        public int TotalFrames { get { return 1; } }

        public int TotalFramesForLabel(string label) { return TemplateClip.Labels[label].LastFrame; }

        public void GotoAndPlay(string label, int loops = -1, Action<AnimatedDisplayObject> onComplete = null)
        {
            CurrentLabel = label;
            Play(1, TemplateClip.Labels[label].LastFrame, loops, onComplete);
        }

        public void GotoAndPlay(int frame, int loops = -1, Action<AnimatedDisplayObject> onComplete = null)
        {
            CurrentLabel = null;
            Play(frame, TotalFrames, loops, onComplete);
        }

        public void GotoAndPlay(int startFrame, int endFrame, int loops, Action<AnimatedDisplayObject> onComplete)
        {
            CurrentLabel = null;
            Play(startFrame, endFrame, loops, onComplete);
        }

        public void GotoAndStop(string label)
        {
            CurrentLabel = label;
            startFrame = endFrame = 1;
            position = 1;
            playing = false;
        }

        public void GotoAndStop(int frame)
        {
            CurrentLabel = null;
            position = startFrame = endFrame = frame;
            playing = false;
        }

        public void Stop()
        {
            playing = false;
        }

        void Play(int start, int end, int loops, Action<AnimatedDisplayObject> onComplete)
        {
            startFrame = Math.Max(1, start);
            endFrame = Math.Max(startFrame, end);
            position = startFrame;
            RepeatCount = loops;
            OnComplete = onComplete;
            playing = true;
        }

        /// <summary>One animation frame.</summary>
        internal void Advance()
        {
            if (!playing) return;
            int before = (int)position;
            position += PlaybackSpeed;
            int length = endFrame - startFrame + 1;
            while (playing && position >= endFrame + 1)
            {
                if (RepeatCount == 0)
                {
                    position = endFrame;
                    playing = false;
                    var done = OnComplete;
                    OnComplete = null;
                    done?.Invoke(this);
                    return;
                }
                if (RepeatCount > 0) RepeatCount--;
                position -= length;
            }
            if ((int)position != before) PlayFrameSfx((int)position);
        }

        void PlayFrameSfx(int frame)
        {
            foreach (var sound in sounds.Where(x => x.Frame == frame).ToList())
            {
                frameSfx?.Invoke(sound.Name, sound.Volume, 0);
                if (!sound.EveryPass) sounds.Remove(sound);
            }
        }

        internal override string Details
        {
            get { return string.Format(" frame={0}{1}{2}", (int)position, CurrentLabel == null ? "" : " label=" + CurrentLabel, playing ? " playing" : ""); }
        }
    }

    /// <summary>
    /// What a library template gives: the art is absent, so a blank 64x64 placeholder centred on its
    /// origin. Its kind (image or animation) is unknown too, so it is both.
    /// </summary>
    public class ImageDisplayObject : AnimatedDisplayObject
    {
        internal const float Size = 64;

        internal int MadeChildren;

        internal ImageDisplayObject(string name)
        {
            Name = name;
        }

        /// <summary>Texture coordinates of the corners: bottom left, bottom right, top left, top right.</summary>
        public OpenTK.Vector2[] UVs { get; } = { new OpenTK.Vector2(0, 1), new OpenTK.Vector2(1, 1), new OpenTK.Vector2(0, 0), new OpenTK.Vector2(1, 0) };

        public Shader CustomShader { get; set; }

        internal override RectangleF? Content { get { return new RectangleF(-Size / 2, -Size / 2, Size, Size); } }
    }

    /// <summary>A solid coloured rectangle.</summary>
    public class Block1138DisplayObject : DisplayObject
    {
        readonly RectangleF rect;
        readonly Color color;

        public Block1138DisplayObject(OpenTK.Vector2 position, OpenTK.Vector2 size, Color color)
            : this(new RectangleF(position.X, position.Y, size.X, size.Y), color)
        {
        }

        public Block1138DisplayObject(RectangleF rect, Color color)
        {
            this.rect = rect;
            this.color = color;
        }

        internal override RectangleF? Content { get { return rect; } }

        internal override string Details { get { return string.Format(" color=#{0:X8}", color.ToArgb()); } }
    }

    /// <summary>A texture of the given size in pixels (nothing is drawn into it).</summary>
    public class Texture
    {
        internal Texture(int width, int height)
        {
        }
    }

    /// <summary>An off-screen texture of a display object (nothing is rendered here).</summary>
    public class RenderTextureDisplayObject : DisplayObject, IDisposable
    {
        readonly Rectangle rect;
        DisplayObject source;

        public RenderTextureDisplayObject(Rectangle rect, float contentScale)
        {
            this.rect = rect;
            Texture = new Texture((int)(rect.Width * contentScale), (int)(rect.Height * contentScale));
        }

        public Texture Texture { get; private set; }

        public void RenderObjectToTexture(DisplayObject displayObject, bool clear = true)
        {
            source = displayObject;
        }

        public void Clear()
        {
            source = null;
        }

        public void Dispose()
        {
            source = null;
            Texture = null;
        }

        internal override RectangleF? Content { get { return rect; } }

        internal override string Details { get { return source == null ? "" : " source=" + (source.Name ?? source.GetType().Name); } }
    }

    public class Shader
    {
        readonly Dictionary<string, object> uniforms = new Dictionary<string, object>();

        internal Shader(string vertex, string fragment)
        {
        }

        public void SetUniform(string name, object value)
        {
            uniforms[name] = value;
        }
    }

    public class EffectManager
    {
        public Shader LoadEffect(string vertexShader, string fragmentShader, bool cache = false)
        {
            return new Shader(vertexShader, fragmentShader);
        }
    }
}
