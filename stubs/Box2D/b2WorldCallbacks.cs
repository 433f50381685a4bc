// Stand-in for the Box2D port's world callbacks in Box2D.Dynamics (b2ContactListener, b2ContactImpulse, b2QueryCallback).
using Box2D.Collision;
using Box2D.Dynamics.Contacts;
using nkast.Aether.Physics2D.Dynamics.Contacts;

namespace Box2D.Dynamics
{
    /// <summary>Called by b2World during Step; the default implementations do nothing.</summary>
    public class b2ContactListener
    {
        public virtual void BeginContact(b2Contact contact)
        {
        }

        public virtual void EndContact(b2Contact contact)
        {
        }

        public virtual void PreSolve(b2Contact contact, b2Manifold oldManifold)
        {
        }

        public virtual void PostSolve(b2Contact contact, ref b2ContactImpulse impulse)
        {
        }
    }

    /// <summary>The impulses the solver applied at each contact point.</summary>
    public struct b2ContactImpulse
    {
        public float[] normalImpulses;
        public float[] tangentImpulses;
        public int count;

        internal b2ContactImpulse(ContactVelocityConstraint constraint)
        {
            count = constraint.pointCount;
            normalImpulses = new float[count];
            tangentImpulses = new float[count];
            for (int i = 0; i < count; i++)
            {
                normalImpulses[i] = constraint.points[i].normalImpulse;
                tangentImpulses[i] = constraint.points[i].tangentImpulse;
            }
        }
    }

    public abstract class b2QueryCallback
    {
        /// <summary>Return false to end the query.</summary>
        public abstract bool ReportFixture(b2Fixture fixture);
    }
}
