// Stand-in for the Box2D port's Box2D.Common (b2Vec2, b2Transform, b2Settings, b2Draw), over Aether.Physics2D.
using System;
using nkast.Aether.Physics2D.Common;

namespace Box2D.Common
{
    public struct b2Vec2
    {
        public float x;
        public float y;

        public static readonly b2Vec2 Zero = new b2Vec2(0, 0);

        public b2Vec2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public float Length
        {
            get { return (float)Math.Sqrt(x * x + y * y); }
        }

        /// <summary>Makes this a unit vector and returns its former length (0 for a near-zero vector, left as is).</summary>
        public float Normalize()
        {
            float length = Length;
            if (length < float.Epsilon)
            {
                return 0.0f;
            }
            x /= length;
            y /= length;
            return length;
        }

        internal Vector2 ToAether()
        {
            return new Vector2(x, y);
        }

        internal static b2Vec2 From(Vector2 v)
        {
            return new b2Vec2(v.X, v.Y);
        }
    }

    /// <summary>A body's position and rotation, as Aether's transform.</summary>
    public struct b2Transform
    {
        internal Transform xf;
    }

    public static class b2Settings
    {
        public const int b2_maxManifoldPoints = 2;
    }

    /// <summary>Debug drawing; nothing is drawn here.</summary>
    public abstract class b2Draw
    {
    }
}
