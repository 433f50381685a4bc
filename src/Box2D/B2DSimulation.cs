/*
 * Wraps a Box2D world and a contact listener, and keeps a list of B2DObject wrappers for each body
 * created through CreateObject. Each Update steps the world, has the listener process contacts,
 * then sweeps the object list, tearing down destroyed objects and updating the rest. The box,
 * circle and polygon factories turn a center, size or vertices and a B2FixtureSettings into body
 * and fixture definitions. They then pass these to CreateObject, which links body, fixtures and
 * wrapper through their UserData. Destroy only sets a flag, and the objects, listener and world
 * are torn down at the end of the next Update.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Drawing;
using Box2D.Common; using Box2D.Dynamics;
using Box2D.Collision.Shapes;


namespace Box2D
{
    public class B2DSimulation
    {
        /// <summary>
        /// Equals 1/60 as a float; Update uses it when no step length is given.
        /// </summary>
        public const float DefaultTimeStep = 0.016666668f;

        // Internal
        private bool Destroyed;
        /// <summary>
        /// When set, Update calls drawDebugData after the sweep and any cleanup.
        /// </summary>
        private bool DebugDrawActive;

        // Init
        public B2DSimulation(b2Vec2 gravity, int velocityIterations = 10, int positionIterations = 10, bool debugDrawActive = false)
        {
            this.VelocityIterations = velocityIterations;
            this.PositionIterations = positionIterations;

            this.World = new b2World(gravity);
            this.ContactListener = new B2DContactListener();
            this.Objects = new List<B2DObject>();

            this.DebugDrawActive = debugDrawActive;

            // Without this registration the world reports no contacts to the listener during Step.
            this.World.SetContactListener(this.ContactListener);
        }

        public int VelocityIterations { get; private set; }
        public int PositionIterations { get; private set; }
        
        public b2World World { get; private set; }
        public B2DContactListener ContactListener { get; private set; }
        
        public List<B2DObject> Objects { get; private set; }

        public void Destroy()
        {
            // Only a flag: CleanUp is called solely from the end of Update, so teardown runs after
            // the step and the object sweep rather than inside them.
            this.Destroyed = true;
            
            foreach (B2DObject obj in this.Objects) { obj.Destroy(); }
        }

        private void CleanUp()
        {
            if (this.Objects != null)
            {
                foreach (B2DObject obj in this.Objects.ToArray())
                {
                    // Listeners naming the object are removed before it is cleaned up, so none
                    // stays registered for an object that is gone.
                    this.ContactListener.RemoveAllContactEventListenerWithObject(obj);
                    obj.CleanUp();
                }

                // Nulling Objects, ContactListener and World makes the checks here and the World
                // test in Update stop CleanUp from running a second time.
                this.Objects = null;
            }

            if (this.ContactListener != null)
            {
                this.ContactListener.RemoveAllContactEventListeners();
                // The world drops its reference to the listener before the listener is cleaned up,
                // so the world never holds a cleaned-up listener.
                if (this.World != null) { this.World.SetContactListener(null); }
                this.ContactListener.CleanUp();
                this.ContactListener = null;
            }

            if (this.World != null) { this.World.SetDebugDraw(null); }
            this.World = null;
        }
        
        public void Update(float timeStep = DefaultTimeStep)
        {
            // Once CleanUp has run there is no world left to step.
            if (this.World == null) { return; }

            // The listener is called by the world during Step, so contacts are processed here only
            // after the whole step has finished.
            this.World.Step(timeStep, this.VelocityIterations, this.PositionIterations);

            this.ContactListener.ProcessContacts();

            // Iterates a snapshot because destroyed objects are removed from Objects inside the
            // loop; enumerating the list itself would throw on the first removal.
            foreach (B2DObject obj in this.Objects.ToArray())
            {
                if (obj.Destroyed)
                {
                    this.ContactListener.RemoveAllContactEventListenerWithObject(obj);
                    obj.CleanUp();
                    this.Objects.Remove(obj);
                }
                else
                {
                    obj.Update();
                }
            }

            // The World check limits CleanUp to a single run; afterwards World, Objects and
            // ContactListener are null.
            if (this.Destroyed && this.World != null) { this.CleanUp(); }

            if (this.DebugDrawActive) { this.drawDebugData(); }
        }
        private void drawDebugData() { }


        // Create Objects
        public B2DObject CreateBox(b2BodyType bodyType, PointF center, SizeF size, float angle, B2FixtureSettings fixtureSettings = null, int contactGroup = -1, object userData = null)
        {
            if (fixtureSettings == null) { fixtureSettings = B2FixtureSettings.DefaultSettings; }

            b2BodyDef bodyDef = new b2BodyDef();
            bodyDef.position = B2DUtils.PointToPhysics(center);
            bodyDef.angle = angle;
            // allowSleep is a body property in Box2D, so it goes on the body definition while the
            // other settings go on the fixture.
            bodyDef.allowSleep = fixtureSettings.allowSleep;
            bodyDef.type = bodyType;
            bodyDef.fixedRotation = false;

            b2FixtureDef fixtureDef = new b2FixtureDef();
            fixtureDef.density = fixtureSettings.density;
            fixtureDef.friction = fixtureSettings.friction;
            fixtureDef.restitution = fixtureSettings.restitution;
            fixtureDef.isSensor = fixtureSettings.isSensor;

            b2PolygonShape shape = new b2PolygonShape();
            // SetAsBox takes half-extents, so each side is halved and divided by 64: a 128 x 64
            // size gives half-extents of 1.0 x 0.5.
            shape.SetAsBox(size.Width * 0.5f / B2DUtils.B2D_PTM_RATIO, size.Height * 0.5f / B2DUtils.B2D_PTM_RATIO);
            fixtureDef.shape = shape;

            return this.CreateObject(bodyDef, fixtureDef, contactGroup, userData);
        }
        public B2DObject CreateCircle(b2BodyType bodyType, PointF center, float radius, float angle, B2FixtureSettings fixtureSettings = null, int contactGroup = -1, object userData = null)
        {
            if (fixtureSettings == null) { fixtureSettings = B2FixtureSettings.DefaultSettings; }

            b2BodyDef bodyDef = new b2BodyDef();
            bodyDef.position = B2DUtils.PointToPhysics(center);
            bodyDef.angle = angle;
            bodyDef.allowSleep = fixtureSettings.allowSleep;
            bodyDef.type = bodyType;
            bodyDef.fixedRotation = false;
            
            b2FixtureDef fixtureDef = new b2FixtureDef();
            fixtureDef.density = fixtureSettings.density;
            fixtureDef.friction = fixtureSettings.friction;
            fixtureDef.restitution = fixtureSettings.restitution;
            fixtureDef.isSensor = fixtureSettings.isSensor;

            b2CircleShape shape = new b2CircleShape();
            // The radius is divided by 64 like the box sizes: a radius of 32 becomes 0.5.
            shape.Radius = radius / B2DUtils.B2D_PTM_RATIO;
            fixtureDef.shape = shape;

            return this.CreateObject(bodyDef, fixtureDef, contactGroup, userData);
        }
        public B2DObject CreatePolygon(b2BodyType bodyType, PointF center, PointF[] verts, float angle, B2FixtureSettings fixtureSettings = null, int contactGroup = -1, object userData = null)
        {
            if (fixtureSettings == null) { fixtureSettings = B2FixtureSettings.DefaultSettings; }

            b2BodyDef bodyDef = new b2BodyDef();
            bodyDef.position = B2DUtils.PointToPhysics(center);
            bodyDef.angle = angle;
            bodyDef.allowSleep = fixtureSettings.allowSleep;
            bodyDef.type = bodyType;
            bodyDef.fixedRotation = false;

            b2FixtureDef fixtureDef = new b2FixtureDef();
            fixtureDef.density = fixtureSettings.density;
            fixtureDef.friction = fixtureSettings.friction;
            fixtureDef.restitution = fixtureSettings.restitution;
            fixtureDef.isSensor = fixtureSettings.isSensor;

            b2PolygonShape shape = new b2PolygonShape();
            List<b2Vec2> physicsVerts = new List<b2Vec2>();
            // Vertices pass only through PointToPhysics and are not offset by center; Box2D treats
            // shape vertices as body-local, so they outline the shape around the body position.
            foreach (PointF vert in verts) { physicsVerts.Add(B2DUtils.PointToPhysics(vert)); }
            // Box2D expects these points to form a convex polygon with at least three vertices.
            shape.Set(physicsVerts.ToArray(), physicsVerts.Count);
            fixtureDef.shape = shape;

            return this.CreateObject(bodyDef, fixtureDef, contactGroup, userData);
        }


        // Create B2DObject
        public B2DObject CreateObject(b2BodyDef bodyDef, int contactGroup = -1, object userData = null)
        {
            // Creates a body with no fixtures; the caller adds them, and unlike the other
            // overloads no fixture receives the wrapper as UserData here.
            b2Body body = this.World.CreateBody(bodyDef);
            B2DObject b2dobj = new B2DObject(body, contactGroup, userData);
            // Body UserData points back to the wrapper, so code holding only a b2Body can reach
            // the B2DObject.
            body.UserData = b2dobj;
            this.Objects.Add(b2dobj);
            return b2dobj;
        }
        public B2DObject CreateObject(b2BodyDef bodyDef, b2FixtureDef fixtureDef, int contactGroup = -1, object userData = null)
        {
            b2Body body = this.World.CreateBody(bodyDef);
            B2DObject b2dobj = new B2DObject(body, contactGroup, userData);
            body.UserData = b2dobj;
            b2Fixture fixture = body.CreateFixture(fixtureDef);
            // Box2D copies userData from the definition, so a value set there is kept; only
            // fixtures without one get the wrapper.
            if (fixture.UserData == null) { fixture.UserData = b2dobj; }
            this.Objects.Add(b2dobj);
            return b2dobj;
        }
        public B2DObject CreateObject(b2BodyDef bodyDef, b2FixtureDef[] fixtureDefs, int contactGroup = -1, object userData = null)
        {
            b2Body body = this.World.CreateBody(bodyDef);
            B2DObject b2dobj = new B2DObject(body, contactGroup, userData);
            body.UserData = b2dobj;

            for(int i = 0; i < fixtureDefs.Length; i++)
            {
                b2Fixture fixture = body.CreateFixture(fixtureDefs[i]);
                if (fixture.UserData == null) { fixture.UserData = b2dobj; }
            }

            this.Objects.Add(b2dobj);
            return b2dobj;
        }


        // Destroy Objects
        public void DestroyObject(B2DObject obj) { obj.Destroy(); }
    }
}
