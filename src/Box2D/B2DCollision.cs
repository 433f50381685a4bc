/*
 * Collects Box2D contact callbacks, matches them against registered listeners, and holds back the
 * handlers until ProcessContacts is called. During a world step Box2D calls BeginContact,
 * EndContact, PreSolve and PostSolve, and each looks up the B2DObjects stored as body user data.
 * For each live listener of that contact type, it queues a B2DContactData with the listener's
 * handler when the pair matches the listener's own target object or the target's contact group.
 * The caller runs ProcessContacts after the step, so handlers run while the world is not locked.
 * B2DContactData is oriented so ContactOwner is the listener's owner and gives helpers for contact
 * point, angle and combined momentum.
 */
using System;

using Box2D.Collision;
using Box2D.Collision.Shapes;
using Box2D.Common;
using Box2D.Dynamics;
using Box2D.Dynamics.Contacts;

namespace Box2D
{
    /// <summary>
    /// One matched contact event, seen from the listener owner's side. The constructor used decides
    /// which extra field is filled. Begin and End events carry neither, PreSolve sets OldManifold,
    /// and PostSolve sets Impulse; the unused ones keep their default values.
    /// </summary>
    public class B2DContactData
    {
        public B2DContactType ContactType;
        public B2DObject ContactOwner;
        public b2Fixture ContactOwnerFixture;
        public B2DObject ContactTarget;
        public b2Fixture ContactTargetFixture;
        public b2Contact Contact;
        public b2Manifold OldManifold;
        public b2ContactImpulse Impulse;

        public B2DContactData(B2DContactType contactType, B2DObject contactOwner, b2Fixture contactOwnerFixture, B2DObject contactTarget, b2Fixture contactTargetFixture, b2Contact contact)
        {
            ContactType = contactType;
            ContactOwner = contactOwner;
            ContactOwnerFixture = contactOwnerFixture;
            ContactTarget = contactTarget;
            ContactTargetFixture = contactTargetFixture;
            Contact = contact;
        }
        public B2DContactData(B2DContactType contactType, B2DObject contactOwner, b2Fixture contactOwnerFixture, B2DObject contactTarget, b2Fixture contactTargetFixture, b2Contact contact, b2Manifold oldManifold)
        {
            ContactType = contactType;
            ContactOwner = contactOwner;
            ContactOwnerFixture = contactOwnerFixture;
            ContactTarget = contactTarget;
            ContactTargetFixture = contactTargetFixture;
            Contact = contact;
            OldManifold = oldManifold;
        }
        public B2DContactData(B2DContactType contactType, B2DObject contactOwner, b2Fixture contactOwnerFixture, B2DObject contactTarget, b2Fixture contactTargetFixture, b2Contact contact, b2ContactImpulse impulse)
        {
            ContactType = contactType;
            ContactOwner = contactOwner;
            ContactOwnerFixture = contactOwnerFixture;
            ContactTarget = contactTarget;
            ContactTargetFixture = contactTargetFixture;
            Contact = contact;
            Impulse = impulse;
        }

        /// <summary>
        /// For two non-circle fixtures, averages the manifold's points, as many as its point
        /// count. With two points at (1,0) and (3,0) the result is (2,0); with one point it is that
        /// point. If either fixture is a circle, the first world point is returned.
        /// </summary>
        public b2Vec2 GetContactPointAverage()
        {
            b2WorldManifold worldManifold = new b2WorldManifold();
            Contact.GetWorldManifold(ref worldManifold);
            if(ContactOwnerFixture.ShapeType != b2Shape.Type.e_circle && ContactTargetFixture.ShapeType != b2Shape.Type.e_circle)
            {
                float totalX = 0.0f;
                float totalY = 0.0f;
                int pointCount = Contact.Manifold.pointCount;
                for(int i = 0; i < pointCount; i++)
                {
                    totalX += worldManifold.points[i].x;
                    totalY += worldManifold.points[i].y;
                }
                return new b2Vec2(totalX / pointCount, totalY / pointCount);
            }
            return worldManifold.points[0];
        }

        /// <summary>
        /// Returns the angle in radians, in the range -π..π, of the direction from the averaged
        /// contact point to the owner body's origin. With the owner at (0,1) and the point at (0,0)
        /// this is atan2(1, 0) = π/2.
        /// </summary>
        public float GetContactAngle()
        {
            b2Vec2 averagePoint = GetContactPointAverage();
            b2Vec2 ownerPos = ContactOwner.Body.Position;
            return (float)Math.Atan2(ownerPos.y - averagePoint.y, ownerPos.x - averagePoint.x);
        }

        /// <summary>
        /// Subtracts the target's momentum from the owner's, using PrevVelocity, the velocity each
        /// object saved at its last Update, rather than the body's current velocity. With an owner
        /// of mass 2 moving at (3,0) and a target of mass 1 moving at (-1,0), this gives (3*2 -
        /// (-1)*1, 0) = (7,0).
        /// </summary>
        public b2Vec2 GetResolvedInertia()
        {
            float ownerMass = ContactOwner.Body.Mass;
            float targetMass = ContactTarget.Body.Mass;
            b2Vec2 ownerVelocity = ContactOwner.PrevVelocity;
            b2Vec2 targetVelocity = ContactTarget.PrevVelocity;
            // More fun collisions
            return new b2Vec2(ownerVelocity.x * ownerMass - targetVelocity.x * targetMass, ownerVelocity.y * ownerMass - targetVelocity.y * targetMass);
        }
        /// <summary>
        /// Length of the resolved momentum vector; 7 for the example above.
        /// </summary>
        public float GetMagnitutde()
        {
            return GetResolvedInertia().Length;
        }
    }

    /// <summary>
    /// Its four overrides run only once an instance is set as the world's contact listener.
    /// </summary>
    public class B2DContactListener : b2ContactListener
    {
        /// <summary>
        /// The constructor creates one list per B2DContactType value, so looking up any type by
        /// index always finds a list.
        /// </summary>
        private System.Collections.Generic.Dictionary<B2DContactType, System.Collections.Generic.List<B2DContactEventListener>> eventListeners;
        private B2DContactType[] contactTypes;
        /// <summary>
        /// Keyed by the new B2DContactData built for each match. That type shows no equality
        /// override, so each match is its own entry and Add never meets a duplicate key.
        /// </summary>
        private System.Collections.Generic.Dictionary<B2DContactData, B2DContactHandler> contactEvents;

        public B2DContactListener()
        {
            eventListeners = new System.Collections.Generic.Dictionary<B2DContactType, System.Collections.Generic.List<B2DContactEventListener>>();
            contactTypes = Enum.GetValues(typeof(B2DContactType)) as B2DContactType[];
            foreach(B2DContactType type in contactTypes)
            {
                eventListeners.Add(type, new System.Collections.Generic.List<B2DContactEventListener>());
            }
            contactEvents = new System.Collections.Generic.Dictionary<B2DContactData, B2DContactHandler>();
        }
        /// <summary>
        /// Removes all listeners and throws away any queued events that ProcessContacts has not yet
        /// run.
        /// </summary>
        public void CleanUp()
        {
            RemoveAllContactEventListeners();
            contactEvents.Clear();
        }       

        public override void BeginContact(b2Contact contact)
        {
            findContact(contact, B2DContactType.Begin);
        }
        public override void EndContact(b2Contact contact)
        {
            findContact(contact, B2DContactType.End);
        }
        public override void PreSolve(b2Contact contact, b2Manifold oldManifold)
        {
            findContact(contact, B2DContactType.PreSolve, oldManifold);
        }
        public override void PostSolve(b2Contact contact, ref b2ContactImpulse impulse)
        {
            findContact(contact, B2DContactType.PostSolve, impulse);
        }

        /// <summary>
        /// Listens for contact between two specific objects, in either fixture order. The returned
        /// listener is what RemoveContactEventListener takes.
        /// </summary>
        public B2DContactEventListener AddContactEventListener(B2DObject contactOwner, B2DObject contactTarget, B2DContactType contactType, B2DContactHandler contactHandler)
        {
            B2DContactEventListener newEventListener = new B2DContactEventListener(contactOwner, contactTarget, contactType, contactHandler);
            eventListeners[contactType].Add(newEventListener);
            return newEventListener;
        }

        /// <summary>
        /// Listens for contact between the owner and any object whose ContactGroup equals
        /// contactGroup.
        /// </summary>
        public B2DContactEventListener AddContactEventListener(B2DObject contactOwner, int contactGroup, B2DContactType contactType, B2DContactHandler contactHandler)
        {
            B2DContactEventListener newEventListener = new B2DContactEventListener(contactOwner, contactGroup, contactType, contactHandler);
            eventListeners[contactType].Add(newEventListener);
            return newEventListener;
        }

        /// <summary>
        /// Sets the listener's Destroyed flag before taking it out of its type's list; findContact
        /// skips flagged listeners.
        /// </summary>
        public void RemoveContactEventListener(B2DContactEventListener listener)
        {
            listener.Destroy();
            var list = eventListeners[listener.ContactType];
            list.Remove(listener);
        }
        /// <summary>
        /// A listener is removed if obj is its owner or its target. Group listeners have no target,
        /// so they match only through their owner. The loop walks a copy because removal changes
        /// the list.
        /// </summary>
        public void RemoveAllContactEventListenerWithObject(B2DObject obj)
        {
            foreach (var type in contactTypes)
            {
                B2DContactEventListener[] listeners = eventListeners[type].ToArray();
                foreach(B2DContactEventListener listener in listeners)
                {
                    if(listener.ContactOwner == obj || listener.ContactTarget == obj)
                    {
                        RemoveContactEventListener(listener);
                    }
                }
            }
        }
        /// <summary>
        /// Walks a copy of each list because RemoveContactEventListener removes from the list being
        /// read.
        /// </summary>
        public void RemoveAllContactEventListeners()
        {
            foreach (var type in contactTypes)
            {
                B2DContactEventListener[] listeners = eventListeners[type].ToArray();
                foreach (B2DContactEventListener listener in listeners)
                {
                    RemoveContactEventListener(listener);
                }
            }
        }

        /// <summary>
        /// Runs each queued handler once and then empties the queue. The dictionary is enumerated
        /// directly, so a handler that sets off a new contact callback, for example by stepping the
        /// world, would change it during enumeration and throw. The order of handlers follows the
        /// dictionary's enumeration.
        /// </summary>
        public void ProcessContacts()
        {
            foreach(var contact in contactEvents.Keys)
            {
                B2DContactHandler handler = contactEvents[contact];
                handler(contact);
            }
            contactEvents.Clear();
        }
        /// <summary>
        /// Begin and End version; the queued data carries neither manifold nor impulse. Bodies
        /// whose user data is not a B2DObject give null here, and match no listener.
        /// </summary>
        private void findContact(b2Contact contact, B2DContactType contactType)
        {
            B2DObject contactObjectA = contact.FixtureA.Body.UserData as B2DObject;
            B2DObject contactObjectB = contact.FixtureB.Body.UserData as B2DObject;

            // A snapshot, so listeners added or removed while this loop runs do not disturb it.
            B2DContactEventListener[] listeners = eventListeners[contactType].ToArray();
            foreach (B2DContactEventListener listener in listeners)
            {
                if (!listener.Destroyed)
                {
                    if (listener.Type == B2DContactEventListener.EventType.ContactWithIndividual)
                    {
                        // Both ends of an individual listener must be present and not flagged as
                        // destroyed before any match is tried.
                        if (listener.ContactOwner != null && listener.ContactTarget != null && !listener.ContactOwner.Destroyed && !listener.ContactTarget.Destroyed)
                        {
                            if (listener.ContactOwner == contactObjectA && listener.ContactTarget == contactObjectB)
                            {
                                // Box2D's labels A and B do not follow the listener, so each
                                // branch puts the owner's object and fixture first in the data.
                                contactEvents.Add(new B2DContactData(listener.ContactType, contactObjectA, contact.GetFixtureA(), contactObjectB, contact.GetFixtureB(), contact), listener.ContactHandler);
                            }
                            else if (listener.ContactOwner == contactObjectB && listener.ContactTarget == contactObjectA)
                            {
                                contactEvents.Add(new B2DContactData(listener.ContactType, contactObjectB, contact.GetFixtureB(), contactObjectA, contact.GetFixtureA(), contact), listener.ContactHandler);
                            }
                        }
                    }
                    else
                    {
                        if (listener.ContactOwner != null && !listener.ContactOwner.Destroyed)
                        {
                            // A B2DObject created without a group has ContactGroup -1, so a group
                            // listener for -1 matches any such object. With a listener for group 3
                            // and fixture B's object in group 3, the event is queued with A as
                            // owner.
                            if (listener.ContactOwner == contactObjectA && contactObjectB != null && listener.ContactGroup == contactObjectB.ContactGroup)
                            {
                                contactEvents.Add(new B2DContactData(listener.ContactType, contactObjectA, contact.GetFixtureA(), contactObjectB, contact.GetFixtureB(), contact), listener.ContactHandler);
                            }
                            else if (listener.ContactOwner == contactObjectB && contactObjectA != null && listener.ContactGroup == contactObjectA.ContactGroup)
                            {
                                contactEvents.Add(new B2DContactData(listener.ContactType, contactObjectB, contact.GetFixtureB(), contactObjectA, contact.GetFixtureA(), contact), listener.ContactHandler);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// PreSolve version: same matching as above, with the manifold from before solving attached
        /// to each queued event.
        /// </summary>
        private void findContact(b2Contact contact, B2DContactType contactType, b2Manifold oldManifold)
        {
            B2DObject contactObjectA = contact.FixtureA.Body.UserData as B2DObject;
            B2DObject contactObjectB = contact.FixtureB.Body.UserData as B2DObject;

            B2DContactEventListener[] listeners = eventListeners[contactType].ToArray();
            foreach (B2DContactEventListener listener in listeners)
            {
                if (!listener.Destroyed)
                {
                    if (listener.Type == B2DContactEventListener.EventType.ContactWithIndividual)
                    {
                        if (listener.ContactOwner != null && listener.ContactTarget != null && !listener.ContactOwner.Destroyed && !listener.ContactTarget.Destroyed)
                        {
                            if (listener.ContactOwner == contactObjectA && listener.ContactTarget == contactObjectB)
                            {
                                contactEvents.Add(new B2DContactData(listener.ContactType, contactObjectA, contact.GetFixtureA(), contactObjectB, contact.GetFixtureB(), contact, oldManifold), listener.ContactHandler);
                            }
                            else if (listener.ContactOwner == contactObjectB && listener.ContactTarget == contactObjectA)
                            {
                                contactEvents.Add(new B2DContactData(listener.ContactType, contactObjectB, contact.GetFixtureB(), contactObjectA, contact.GetFixtureA(), contact, oldManifold), listener.ContactHandler);
                            }
                        }
                    }
                    else
                    {
                        if (listener.ContactOwner != null && !listener.ContactOwner.Destroyed)
                        {
                            if (listener.ContactOwner == contactObjectA && contactObjectB != null && listener.ContactGroup == contactObjectB.ContactGroup)
                            {
                                contactEvents.Add(new B2DContactData(listener.ContactType, contactObjectA, contact.GetFixtureA(), contactObjectB, contact.GetFixtureB(), contact, oldManifold), listener.ContactHandler);
                            }
                            else if (listener.ContactOwner == contactObjectB && contactObjectA != null && listener.ContactGroup == contactObjectA.ContactGroup)
                            {
                                contactEvents.Add(new B2DContactData(listener.ContactType, contactObjectB, contact.GetFixtureB(), contactObjectA, contact.GetFixtureA(), contact, oldManifold), listener.ContactHandler);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// PostSolve version: same matching, with the solver's impulse attached to each queued
        /// event.
        /// </summary>
        private void findContact(b2Contact contact, B2DContactType contactType, b2ContactImpulse impulse)
        {
            B2DObject contactObjectA = contact.FixtureA.Body.UserData as B2DObject;
            B2DObject contactObjectB = contact.FixtureB.Body.UserData as B2DObject;

            B2DContactEventListener[] listeners = eventListeners[contactType].ToArray();
            foreach (B2DContactEventListener listener in listeners)
            {
                if (!listener.Destroyed)
                {
                    if (listener.Type == B2DContactEventListener.EventType.ContactWithIndividual)
                    {
                        if (listener.ContactOwner != null && listener.ContactTarget != null && !listener.ContactOwner.Destroyed && !listener.ContactTarget.Destroyed)
                        {
                            if (listener.ContactOwner == contactObjectA && listener.ContactTarget == contactObjectB)
                            {
                                contactEvents.Add(new B2DContactData(listener.ContactType, contactObjectA, contact.GetFixtureA(), contactObjectB, contact.GetFixtureB(), contact, impulse), listener.ContactHandler);
                            }
                            else if (listener.ContactOwner == contactObjectB && listener.ContactTarget == contactObjectA)
                            {
                                contactEvents.Add(new B2DContactData(listener.ContactType, contactObjectB, contact.GetFixtureB(), contactObjectA, contact.GetFixtureA(), contact, impulse), listener.ContactHandler);
                            }
                        }
                    }
                    else
                    {
                        if (listener.ContactOwner != null && !listener.ContactOwner.Destroyed)
                        {
                            if (listener.ContactOwner == contactObjectA && contactObjectB != null && listener.ContactGroup == contactObjectB.ContactGroup)
                            {
                                contactEvents.Add(new B2DContactData(listener.ContactType, contactObjectA, contact.GetFixtureA(), contactObjectB, contact.GetFixtureB(), contact, impulse), listener.ContactHandler);
                            }
                            else if (listener.ContactOwner == contactObjectB && contactObjectA != null && listener.ContactGroup == contactObjectA.ContactGroup)
                            {
                                contactEvents.Add(new B2DContactData(listener.ContactType, contactObjectB, contact.GetFixtureB(), contactObjectA, contact.GetFixtureA(), contact, impulse), listener.ContactHandler);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Which constructor is used fixes Type. Individual listeners use ContactTarget and leave
    /// ContactGroup at 0, while group listeners use ContactGroup and leave ContactTarget null.
    /// Matching reads only the field that fits Type.
    /// </summary>
    public class B2DContactEventListener
    {
        public B2DObject ContactOwner;
        public B2DObject ContactTarget;
        public int ContactGroup;
        public B2DContactType ContactType;
        public B2DContactHandler ContactHandler;

        public EventType Type { get; private set; }
        public bool Destroyed { get; private set; }

        public B2DContactEventListener(B2DObject contactOwner, B2DObject contactTarget, B2DContactType contactType, B2DContactHandler contactHandler)
        {
            Type = EventType.ContactWithIndividual;
            ContactOwner = contactOwner;
            ContactTarget = contactTarget;
            ContactType = contactType;
            ContactHandler = contactHandler;
        }
        public B2DContactEventListener(B2DObject contactOwner, int contactGroup, B2DContactType contactType, B2DContactHandler contactHandler)
        {
            Type = EventType.ContactWithGroup;
            ContactOwner = contactOwner;
            ContactGroup = contactGroup;
            ContactType = contactType;
            ContactHandler = contactHandler;
        }

        /// <summary>
        /// Only sets the flag; taking the listener out of the list is done by
        /// B2DContactListener.RemoveContactEventListener. findContact skips a flagged listener that
        /// is still in a list.
        /// </summary>
        public void Destroy()
        {
            Destroyed = true;
        }

        public enum EventType : int
        {
            ContactWithIndividual,
            ContactWithGroup            
        }
    }
}
