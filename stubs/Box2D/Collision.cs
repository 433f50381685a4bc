// Stand-in for the Box2D port's Box2D.Collision (b2AABB, b2Manifold, b2WorldManifold), over Aether.Physics2D.
using Box2D.Common;
using nkast.Aether.Physics2D.Collision;

namespace Box2D.Collision
{
    public struct b2AABB
    {
        internal AABB aabb;

        public void SetLowerBound(float x, float y)
        {
            aabb.LowerBound = new b2Vec2(x, y).ToAether();
        }

        public void SetUpperBound(float x, float y)
        {
            aabb.UpperBound = new b2Vec2(x, y).ToAether();
        }
    }

    /// <summary>A contact's manifold as it was before the solver ran (PreSolve).</summary>
    public struct b2Manifold
    {
        public int pointCount;
    }

    /// <summary>Contact points in world coordinates; slots past the contact's point count stay at zero.</summary>
    public struct b2WorldManifold
    {
        public b2Vec2[] points;
    }
}
