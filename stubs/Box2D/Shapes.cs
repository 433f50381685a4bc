// Stand-in for the Box2D port's Box2D.Collision.Shapes (b2Shape, b2PolygonShape, b2CircleShape, b2MassData), over Aether.Physics2D.
using System.Linq;
using Box2D.Common;
using nkast.Aether.Physics2D.Collision.Shapes;
using nkast.Aether.Physics2D.Common;

namespace Box2D.Collision.Shapes
{
    public class b2Shape
    {
        internal Shape shape;

        /// <summary>Same order as Box2D's and Aether's shape types.</summary>
        public enum Type
        {
            e_circle,
            e_edge,
            e_polygon,
            e_chain
        }

        public bool TestPoint(ref b2Transform xf, b2Vec2 p)
        {
            Vector2 point = p.ToAether();
            return shape.TestPoint(ref xf.xf, ref point);
        }
    }

    public class b2PolygonShape : b2Shape
    {
        /// <summary>A box centred on the body origin, hx by hy from the centre.</summary>
        public void SetAsBox(float hx, float hy)
        {
            shape = new PolygonShape(PolygonTools.CreateRectangle(hx, hy), 0.0f);
        }

        public void Set(b2Vec2[] vertices, int count)
        {
            shape = new PolygonShape(new Vertices(vertices.Take(count).Select(v => v.ToAether())), 0.0f);
        }
    }

    public class b2CircleShape : b2Shape
    {
        public b2CircleShape()
        {
            shape = new CircleShape(0.0f, 0.0f);
        }

        public float Radius
        {
            get { return shape.Radius; }
            set { shape.Radius = value; }
        }
    }

    /// <summary>Mass, centre of mass (body-local) and rotational inertia about the body origin.</summary>
    public struct b2MassData
    {
        public float mass;
        public b2Vec2 center;
        public float I;
    }
}
