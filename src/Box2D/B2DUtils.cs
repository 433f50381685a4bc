/*
 * Converts between screen pixels and Box2D metres at a fixed 64 pixels per metre, converts angles,
 * interpolates values, and runs operations on a whole world: changing body mass, picking a body at
 * a point, checking sleep, waking bodies and pushing bodies outward from a point. Picking and
 * pushing both ask the world's broad phase for fixtures inside a box through B2DQueryCallback.
 * They then narrow the result, by an exact point test for picking or by distance from the centre
 * for pushing. Every method is static and keeps no state, and the world-level methods take
 * positions in screen pixels and convert them before querying.
 */
using System;
using System.Drawing;

using Box2D.Collision;
using Box2D.Collision.Shapes;
using Box2D.Common;
using Box2D.Dynamics;

namespace Box2D
{
    public static class B2DUtils
    {
        #region Functions

        /// <summary>
        /// One metre of physics space spans 64 screen pixels, so 128 px becomes 2 m and 0.5 m
        /// becomes 32 px.
        /// </summary>
        public const float B2D_PTM_RATIO = 64.0f;

        public const float B2D_DEG_TO_RAD = 0.017453292f;
        public const float B2D_RAD_TO_DEG = 57.29578f;

        public static float PixelsToPhysics(float n)
        {
            return n / B2D_PTM_RATIO;
        }
        public static float PhysicsToPixels(float n)
        {
            return n * B2D_PTM_RATIO;
        }
        public static b2Vec2 PointToPhysics(PointF p)
        {
            return new b2Vec2(p.X / B2D_PTM_RATIO, p.Y / B2D_PTM_RATIO);
        }
        public static PointF PhysicsToPoint(b2Vec2 v)
        {
            return new PointF(v.x * B2D_PTM_RATIO, v.y * B2D_PTM_RATIO);
        }

        /// <summary>
        /// Halves a full pixel size before converting it, which gives the half-extent from the
        /// centre that Box2D box shapes use; a sprite 128 px wide gives 64 / 64 = 1 m.
        /// </summary>
        public static float DimensionToMetres(float n)
        {
            return (n * 0.5f) / B2D_PTM_RATIO;
        }

        public static float DegreesToRadians(float d)
        {
            return d * B2D_DEG_TO_RAD;
        }
        public static float RadiansToDegrees(float r)
        {
            return r * B2D_RAD_TO_DEG;
        }

        /// <summary>
        /// A ratio of 0 returns from and 1 returns to; ratios outside 0..1 extrapolate past the
        /// ends rather than clamping.
        /// </summary>
        public static float Lerp(float from, float to, float ratio)
        {
            return (from * (1.0f - ratio) + (to * ratio));
        }
        public static PointF Lerp(PointF from, PointF to, float ratio)
        {
            return new PointF(from.X * (1.0f - ratio) + (to.X * ratio), from.Y * (1.0f - ratio) + (to.Y * ratio));
        }
        public static b2Vec2 Lerp(b2Vec2 from, b2Vec2 to, float ratio)
        {
            return new b2Vec2(from.x * (1.0f - ratio) + (to.x * ratio), from.y * (1.0f - ratio) + (to.y * ratio));
        }

        /// <summary>
        /// Works in degrees. It shifts from by whole turns until it lies within 180 of to, so the
        /// blend takes the shorter way round. For example, from 350 and to 10: 350 &gt; 190, so
        /// from becomes -10, and a ratio of 0.5 gives 0 instead of 180. The result may fall outside
        /// 0..360.
        /// </summary>
        public static float LerpAngle(float from, float to, float ratio)
        {
            for (; from > to + 180.0f; from -= 360.0f) ;
            for (; from < to - 180.0f; from += 360.0f) ;
            return (from * (1.0f - ratio) + to * ratio);
        }

        /// <summary>
        /// Reads the existing mass data so the centre and rotational inertia stay as they are and
        /// only the mass is replaced.
        /// </summary>
        public static void SetMassOnBody(float mass, b2Body body)
        {
            b2MassData massData = body.GetMassData();
            massData.mass = mass;
            body.SetMassData(massData);
        }
        /// <summary>
        /// Multiplies only the mass, so a scalar of 2 doubles it while the rotational inertia stays
        /// the same.
        /// </summary>
        public static void ScaleMassOnBody(float scalar, b2Body body)
        {
            b2MassData massData = body.GetMassData();
            massData.mass *= scalar;
            body.SetMassData(massData);
        }

        /// <summary>
        /// Returns the body of the first collected fixture whose shape contains the screen point,
        /// or null if none does. The tiny box of ±0.001 m only finds candidates, because the broad
        /// phase reports fixtures whose bounding boxes overlap it. TestPoint then does the exact
        /// check. includeStatic is passed to B2DQueryCallback, which decides which fixtures are
        /// collected. Where bodies overlap, the callback's order settles which one wins.
        /// </summary>
        public static b2Body GetBodyAtPosition(b2World world, PointF position, bool includeStatic = false)
        {
            b2Vec2 physPoint = PointToPhysics(position);
            b2AABB aabb = new b2AABB();
            aabb.SetLowerBound(physPoint.x - 0.001f, physPoint.y - 0.001f);
            aabb.SetUpperBound(physPoint.x + 0.001f, physPoint.y + 0.001f);

            b2Body body = null;

            B2DQueryCallback cb = new B2DQueryCallback(includeStatic);
            world.QueryAABB(cb, aabb);
            b2Fixture[] fixtures = cb.Fixtures;
            foreach (b2Fixture fixture in fixtures)
            {
                b2Shape shape = fixture.Shape;
                bool inside = shape.TestPoint(ref fixture.Body.Transform, physPoint);
                if (inside)
                {
                    body = fixture.Body;
                    break;
                }
            }

            return body;
        }

        /// <summary>
        /// Returns true for a world with no bodies, because the loop never runs.
        /// </summary>
        public static bool AreAllBodiesAsleep(b2World world)
        {
            for (b2Body body = world.BodyList; body != null; body = body.Next)
            {
                if (body.IsAwake())
                {
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// Unlike AreAllBodiesAsleep, this returns false when no body of the given type exists. It
        /// is true only if at least one body of that type exists and none of them is awake.
        /// </summary>
        public static bool AreAllBodiesAsleepOfType(b2World world, b2BodyType type)
        {
            bool found = false;

            for (b2Body body = world.BodyList; body != null; body = body.Next)
            {
                if (body.BodyType == type)
                {
                    if (body.IsAwake())
                    {
                        return false;
                    }
                    found = true;
                }
            }

            return found;
        }

        /// <summary>
        /// Wakes every body in the list regardless of its type.
        /// </summary>
        public static void WakeUpAllBodies(b2World world)
        {
            for (b2Body body = world.BodyList; body != null; body = body.Next)
            {
                body.SetAwake(true);
            }
        }

        /// <summary>
        /// Same as the overload below, with no body excluded from the push.
        /// </summary>
        public static b2Fixture[] ApplyRadiantForceAt(b2World world, PointF pos, float radius, float strength) { return B2DUtils.ApplyRadiantForceAt(world, pos, radius, strength, null); }
        /// <summary>
        /// pos and radius are in screen pixels. Each fixture found in the square around pos whose
        /// body's centre of mass lies within radius gets an outward impulse. The impulse falls
        /// linearly from strength at the centre to zero at the edge. A body with several fixtures
        /// in the result is pushed once for each of them.
        /// </summary>
        public static b2Fixture[] ApplyRadiantForceAt(b2World world, PointF pos, float radius, float strength, b2Body exceptBody)
        {
            b2AABB aabb = new b2AABB();
            aabb.SetLowerBound((pos.X + -radius) / B2D_PTM_RATIO, (pos.Y + -radius) / B2D_PTM_RATIO);
            aabb.SetUpperBound((pos.X + radius) / B2D_PTM_RATIO, (pos.Y + radius) / B2D_PTM_RATIO);

            B2DQueryCallback cb = new B2DQueryCallback(false);
            world.QueryAABB(cb, aabb);
            b2Vec2 physPoint = new b2Vec2(pos.X / B2D_PTM_RATIO, pos.Y / B2D_PTM_RATIO);
            // The radius is converted only here, because the bounding box above needed it in
            // pixels.
            radius /= B2D_PTM_RATIO;

            b2Fixture[] fixtures = cb.Fixtures;
            foreach (b2Fixture fixture in fixtures)
            {
                b2Body body = fixture.Body;
                if (body != exceptBody)
                {
                    b2Vec2 bodyPos = body.WorldCenter;
                    b2Vec2 dir = new b2Vec2(bodyPos.x - physPoint.x, bodyPos.y - physPoint.y);
                    float dist = dir.Normalize();
                    if (dist <= radius)
                    {
                        // For example, a radius of 128 px gives 2 m; a body 1 m away gets (2 - 1)
                        // / 2 * strength = half the strength, along the unit direction from pos to
                        // the body.
                        float impulse = ((radius - dist) / radius) * strength;
                        b2Vec2 blastPower = new b2Vec2(dir.x * impulse, dir.y * impulse);
                        body.ApplyLinearImpulse(blastPower, bodyPos);
                    }
                }
            }

            // Returns every fixture the query collected, including those outside the circle and
            // those on exceptBody.
            return cb.Fixtures;
        }

        #endregion//Functions
    }
}
