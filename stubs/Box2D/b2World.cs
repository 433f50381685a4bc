// Stand-in for the Box2D port's Box2D.Dynamics.b2World, handing the simulation to an Aether.Physics2D World.
using Box2D.Collision;
using Box2D.Common;
using Box2D.Dynamics.Contacts;
using nkast.Aether.Physics2D;
using nkast.Aether.Physics2D.Collision;
using nkast.Aether.Physics2D.Dynamics;
using nkast.Aether.Physics2D.Dynamics.Contacts;

namespace Box2D.Dynamics
{
    public class b2World
    {
        internal readonly World world;
        private b2ContactListener contactListener;

        public b2World(b2Vec2 gravity)
        {
            world = new World(gravity.ToAether());
            // Aether's contact events are passed on to whichever listener is set at the time.
            world.ContactManager.BeginContact = contact =>
            {
                if (contactListener != null) { contactListener.BeginContact(new b2Contact(contact)); }
                return true;
            };
            world.ContactManager.EndContact = contact =>
            {
                if (contactListener != null) { contactListener.EndContact(new b2Contact(contact)); }
            };
            world.ContactManager.PreSolve = (Contact contact, ref Manifold oldManifold) =>
            {
                // In this stub the old manifold given to PreSolve carries only its point count.
                // Box2D passes the whole old manifold, with its points and normal.
                if (contactListener != null) { contactListener.PreSolve(new b2Contact(contact), new b2Manifold { pointCount = oldManifold.PointCount }); }
            };
            world.ContactManager.PostSolve = (contact, constraint) =>
            {
                if (contactListener != null)
                {
                    b2ContactImpulse impulse = new b2ContactImpulse(constraint);
                    contactListener.PostSolve(new b2Contact(contact), ref impulse);
                }
            };
        }

        /// <summary>Most recently created body first, as in Box2D.</summary>
        public b2Body BodyList { get; private set; }

        public void SetContactListener(b2ContactListener listener)
        {
            contactListener = listener;
        }

        /// <summary>
        /// This stub ignores the draw object, unlike Box2D, which keeps it and uses it when drawing
        /// debug data.
        /// </summary>
        public void SetDebugDraw(b2Draw debugDraw)
        {
        }

        public b2Body CreateBody(b2BodyDef def)
        {
            b2Body body = new b2Body(this, def);
            body.Next = BodyList;
            if (BodyList != null) { BodyList.Prev = body; }
            BodyList = body;
            return body;
        }

        public void DestroyBody(b2Body body)
        {
            if (body.Prev != null) { body.Prev.Next = body.Next; }
            if (body.Next != null) { body.Next.Prev = body.Prev; }
            if (BodyList == body) { BodyList = body.Next; }
            world.Remove(body.body);
        }

        public void Step(float timeStep, int velocityIterations, int positionIterations)
        {
            SolverIterations iterations = new SolverIterations
            {
                VelocityIterations = velocityIterations,
                PositionIterations = positionIterations,
                TOIVelocityIterations = Settings.TOIVelocityIterations,
                TOIPositionIterations = Settings.TOIPositionIterations,
                AutoClearForces = true
            };
            world.Step(timeStep, ref iterations);
        }

        /// <summary>Reports every fixture whose bounding box overlaps aabb until the callback returns false.</summary>
        public void QueryAABB(b2QueryCallback callback, b2AABB aabb)
        {
            world.QueryAABB(fixture => callback.ReportFixture((b2Fixture)fixture.Tag), ref aabb.aabb);
        }
    }
}
