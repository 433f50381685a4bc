// Stand-in for the Box2D port's Box2D.Dynamics.Contacts (b2Contact), over Aether.Physics2D's Contact.
using Box2D.Collision;
using Box2D.Common;
using nkast.Aether.Physics2D.Common;
using nkast.Aether.Physics2D.Dynamics.Contacts;

namespace Box2D.Dynamics.Contacts
{
    public class b2Contact
    {
        private readonly Contact contact;

        internal b2Contact(Contact contact)
        {
            this.contact = contact;
        }

        public b2Fixture FixtureA
        {
            get { return (b2Fixture)contact.FixtureA.Tag; }
        }

        public b2Fixture FixtureB
        {
            get { return (b2Fixture)contact.FixtureB.Tag; }
        }

        public b2Fixture GetFixtureA()
        {
            return FixtureA;
        }

        public b2Fixture GetFixtureB()
        {
            return FixtureB;
        }

        public b2Manifold Manifold
        {
            get { return new b2Manifold { pointCount = contact.Manifold.PointCount }; }
        }

        public void GetWorldManifold(ref b2WorldManifold worldManifold)
        {
            Vector2 normal;
            FixedArray2<Vector2> points;
            // Aether's normal is computed and dropped, since this manifold has no normal field,
            // unlike Box2D's.
            contact.GetWorldManifold(out normal, out points);
            worldManifold.points = new b2Vec2[b2Settings.b2_maxManifoldPoints];
            for (int i = 0; i < b2Settings.b2_maxManifoldPoints; i++)
            {
                worldManifold.points[i] = b2Vec2.From(points[i]);
            }
        }
    }
}
