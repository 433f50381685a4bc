// Stand-in for the Box2D port's Box2D.Dynamics.b2Body, b2BodyDef and b2BodyType, over an Aether.Physics2D Body.
using Box2D.Collision.Shapes;
using Box2D.Common;
using nkast.Aether.Physics2D.Collision.Shapes;
using nkast.Aether.Physics2D.Dynamics;

namespace Box2D.Dynamics
{
    /// <summary>Same values as Aether's BodyType.</summary>
    public enum b2BodyType
    {
        b2_staticBody,
        b2_kinematicBody,
        b2_dynamicBody
    }

    /// <summary>
    /// This stub's body definition has only these settings. Box2D's also carries velocities,
    /// damping, bullet, awake and user data, so a body made from it here keeps Aether's defaults
    /// for those.
    /// </summary>
    public class b2BodyDef
    {
        public b2Vec2 position;
        public float angle;
        public bool allowSleep = true;
        public b2BodyType type;
        public bool fixedRotation;
    }

    public class b2Body
    {
        internal readonly Body body;
        private b2Transform transform;

        internal b2Body(b2World world, b2BodyDef def)
        {
            World = world;
            body = world.world.CreateBody(def.position.ToAether(), def.angle, (BodyType)def.type);
            body.SleepingAllowed = def.allowSleep;
            body.FixedRotation = def.fixedRotation;
            body.Tag = this;
        }

        public b2World World { get; private set; }
        public object UserData { get; set; }
        public b2Body Next { get; internal set; }
        internal b2Body Prev;

        /// <summary>Most recently created fixture first, as in Box2D.</summary>
        public b2Fixture FixtureList { get; private set; }
        public int FixtureCount { get; private set; }

        public b2Vec2 Position
        {
            get { return b2Vec2.From(body.Position); }
        }

        public float Angle
        {
            get { return body.Rotation; }
        }

        public b2Vec2 WorldCenter
        {
            get { return b2Vec2.From(body.WorldCenter); }
        }

        public b2Vec2 LinearVelocity
        {
            get { return b2Vec2.From(body.LinearVelocity); }
            set { body.LinearVelocity = value.ToAether(); }
        }

        public float Mass
        {
            get { return body.Mass; }
        }

        public b2BodyType BodyType
        {
            get { return (b2BodyType)body.BodyType; }
        }

        /// <summary>The body's current transform, refreshed on each read.</summary>
        public ref b2Transform Transform
        {
            get
            {
                body.GetTransform(out transform.xf);
                return ref transform;
            }
        }

        public bool IsAwake()
        {
            return body.Awake;
        }

        public void SetAwake(bool flag)
        {
            body.Awake = flag;
        }

        public b2MassData GetMassData()
        {
            return new b2MassData { mass = body.Mass, center = b2Vec2.From(body.LocalCenter), I = body.Inertia };
        }

        public void SetMassData(b2MassData data)
        {
            body.Mass = data.mass;
            body.LocalCenter = data.center.ToAether();
            body.Inertia = data.I;
        }

        public void ApplyLinearImpulse(b2Vec2 impulse, b2Vec2 point)
        {
            body.ApplyLinearImpulse(impulse.ToAether(), point.ToAether());
        }

        public b2Fixture CreateFixture(b2FixtureDef def)
        {
            Shape shape = def.shape.shape.Clone();
            shape.Density = def.density;
            b2Fixture fixture = new b2Fixture(this, body.CreateFixture(shape), def);
            fixture.Next = FixtureList;
            FixtureList = fixture;
            FixtureCount++;
            return fixture;
        }
    }
}
