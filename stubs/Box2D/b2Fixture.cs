// Stand-in for the Box2D port's Box2D.Dynamics.b2Fixture, b2FixtureDef and b2Filter, over an Aether.Physics2D Fixture.
using Box2D.Collision.Shapes;
using nkast.Aether.Physics2D.Dynamics;

namespace Box2D.Dynamics
{
    /// <summary>
    /// This stub's fixture definition has no filter or user data, unlike Box2D's. A fixture made
    /// from it here keeps Aether's default filtering until SetFilterData is called.
    /// </summary>
    public class b2FixtureDef
    {
        public b2Shape shape;
        public float density;
        public float friction = 0.2f;
        public float restitution;
        public bool isSensor;
    }

    /// <summary>Two fixtures with the same non-zero group always (positive) or never (negative) collide; otherwise each one's category must be in the other's mask.</summary>
    public struct b2Filter
    {
        internal ushort categoryBits;
        internal ushort maskBits;
        internal short groupIndex;

        public b2Filter(ushort categoryBits, ushort maskBits, short groupIndex)
        {
            this.categoryBits = categoryBits;
            this.maskBits = maskBits;
            this.groupIndex = groupIndex;
        }
    }

    public class b2Fixture
    {
        private readonly Fixture fixture;

        internal b2Fixture(b2Body body, Fixture fixture, b2FixtureDef def)
        {
            Body = body;
            this.fixture = fixture;
            fixture.Friction = def.friction;
            fixture.Restitution = def.restitution;
            fixture.IsSensor = def.isSensor;
            fixture.Tag = this;
            Shape = new b2Shape { shape = fixture.Shape };
        }

        public b2Body Body { get; private set; }
        public b2Shape Shape { get; private set; }
        public object UserData { get; set; }
        public b2Fixture Next { get; internal set; }

        public b2Shape.Type ShapeType
        {
            get { return (b2Shape.Type)fixture.Shape.ShapeType; }
        }

        public void SetFilterData(b2Filter filter)
        {
            fixture.CollisionCategories = (Category)filter.categoryBits;
            fixture.CollidesWith = (Category)filter.maskBits;
            fixture.CollisionGroup = filter.groupIndex;
        }
    }
}
