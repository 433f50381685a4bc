/*
 * Ties a Box2D body to an optional on-screen DisplayObject, a contact group and any user data.
 * Update is meant to run once per step. It copies the body's position, converted to pixels plus
 * ActorOffset, and its angle onto the actor when these are enabled. It also saves the linear
 * velocity as PrevVelocity, which B2DContactData reads for collision strength. Destroy only raises
 * a flag that contact matching checks, while CleanUp removes the body from its world and, if
 * asked, detaches the actor.
 */
using System.Drawing;

using Box2D.Common;
using Box2D.Dynamics;

using TK421;

namespace Box2D
{
    public class B2DObject
    {
        public b2Body Body { get; private set; }
        public object UserData { get; private set; }
        public DisplayObject Actor {get; private set; }        
        public bool UpdateActorPosition;
        public bool UpdateActorRotation;
        public bool RemoveActorOnDeletion;
        public b2Vec2 PrevVelocity { get; private set; }
        public bool Destroyed { get; private set; }
        public PointF ActorOffset = PointF.Empty;
        public int ContactGroup;

        /// <summary>
        /// body must not be null, because its velocity is read at once. It is saved so PrevVelocity
        /// has a value before the first Update.
        /// </summary>
        public B2DObject(b2Body body, int contactGroup = -1, object userData = null)
        {
            Body = body;
            ContactGroup = contactGroup;
            UserData = userData;
            PrevVelocity = body.LinearVelocity;
        }

        public void Destroy()
        {
            Destroyed = true;
        }
        /// <summary>
        /// Box2D does not allow bodies to be destroyed while the world is stepping, so call this
        /// outside a step. Body is cleared so a second call skips it, but Update would then fail
        /// because it reads Body. The actor is detached only when RemoveActorOnDeletion is set and
        /// it has a parent; otherwise Actor is kept.
        /// </summary>
        public void CleanUp()
        {
            if(Body != null)
            {
                Body.World.DestroyBody(Body);
                Body = null;
            }
            if(Actor != null && RemoveActorOnDeletion && Actor.Parent != null)
            {
                Actor.Parent.RemoveChild(Actor);
                Actor = null;
            }
        }        

        public void SetActor(DisplayObject actor, bool updatePosition = true, bool updateRotation = true, bool removeOnDeletion = false)
        {
            Actor = actor;
            UpdateActorPosition = updatePosition;
            UpdateActorRotation = updateRotation;
            RemoveActorOnDeletion = removeOnDeletion;
        }
        public void Update()
        {
            if(Actor != null)
            {
                if(UpdateActorPosition)
                {
                    PointF pos = B2DUtils.PhysicsToPoint(Body.Position);
                    Actor.Position = new PointF(pos.X + ActorOffset.X, pos.Y + ActorOffset.Y);
                }
                if(UpdateActorRotation)
                {
                    // Copies the body angle, which Box2D keeps in radians, without converting it.
                    Actor.Rotation = Body.Angle;
                }
            }
            PrevVelocity = Body.LinearVelocity;
        }
        /// <summary>
        /// The array length comes from FixtureCount and is filled in the body's fixture-list order.
        /// </summary>
        public b2Fixture[] GetFixtures()
        {
            b2Fixture[] fixtures = new b2Fixture[Body.FixtureCount];
            int i = 0;
            for (b2Fixture f = Body.FixtureList; f != null; f = f.Next)
            {
                fixtures[i++] = f;
            }
            return fixtures;
        }       
    }
}
