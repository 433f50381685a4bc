/*
 * Builds one fruit piece for the blender scene. It picks a random fruit type, loads that fruit's
 * animated art and gives it a dynamic circular Box2D body tied to the view. The face and body
 * sub-animations switch between happy, worried and chopped looks. Slice changes the fixture's
 * filter data and applies a random impulse, BlenderBounce applies a smaller one, and Update keeps
 * a smoothed copy of the body's velocity. The body is created in the constructor and released by
 * DestroyPhysics, which Dispose calls.
 */
namespace FreeTheFruit.Core
{
    using System.Drawing;
    using Box2D;
    using Box2D.Common;
    using Box2D.Dynamics;
    using Millipede.Core;
    using TK421;

    public class BlenderFruit : AppNode
    {
        /// <summary>
        /// The constructor picks from these eight types. For example, Banana loads the template
        /// "FruitBanana" and uses the body labels "bananaHome" and "bananaChopped".
        /// </summary>
        private static TileType[] fruits =
        {
            TileType.Apple, TileType.Banana, TileType.Blueberry, TileType.Carrot, TileType.Orange, TileType.Pineapple, TileType.Strawberry, TileType.Watermelon
        };

        private B2DSimulation simulation;

        private TileType type;

        private AnimatedDisplayObject displayObject;

        private AnimatedDisplayObject body;

        private AnimatedDisplayObject face;

        private b2Fixture fixture;

        private b2Vec2 lerpedVelocity;

        private const float MinStrength = 1.5f;

        private const float MaxStrength = 18.0f;

        public BlenderFruit(B2DSimulation b2Dsimulation, PointF center, float angle)
            : base()
        {
            this.simulation = b2Dsimulation;
            this.View.Position = center;
            this.View.Rotation = angle;

            this.type = fruits[MilliMath.RandomInt(fruits.Length)];

            this.displayObject = this.graphicsEngine.LibraryManager.LoadFromTemplate("Fruit" + this.type.ToString()) as AnimatedDisplayObject;
            this.displayObject.Scale = 0.82f;
            this.View.AddChild(this.displayObject);
            this.face = this.displayObject["face"] as AnimatedDisplayObject;
            this.body = this.displayObject["body"] as AnimatedDisplayObject;
            // This must come after face and body are looked up, because ShowHappy drives both.
            this.ShowHappy();

            var initialVelocity = PointF.Empty;
            this.InitPhysics(initialVelocity);
        }

        public B2DObject physicsObject { get; private set; }

        public void ShowHappy()
        {
            this.body.GotoAndStop(this.type.ToString().ToLower() + "Home");
            this.LoopLabelWithRandomStartFrame("faceIdleHappy");
        }

        public void ShowWorried()
        {
            this.body.GotoAndStop(this.type.ToString().ToLower() + "Home");
            this.LoopLabelWithRandomStartFrame("faceIdleWorried");
        }

        public void ShowChopped()
        {
            // Restores full scale from the 0.82 set at creation, hides the face and plays the
            // chopped body animation.
            this.displayObject.Scale = 1f;
            this.face.Visible = false;
            this.body.GotoAndPlay(this.type.ToString().ToLower() + "Chopped");
        }

        private void LoopLabelWithRandomStartFrame(string label)
        {
            // Plays from the face's StartFrame plus a random offset up to StartFrame plus the
            // label's frame count, then the callback replays the label from its start. Fruits
            // created together therefore begin the idle animation at different points.
            int totalFrames = this.face.TotalFramesForLabel(label);
            this.face.GotoAndPlay(this.face.StartFrame + MilliMath.RandomInt(totalFrames), this.face.StartFrame + totalFrames, 0, (obj) =>
            {
                this.face.GotoAndPlay(label);
            });
        }

        public void InitPhysics(PointF initialVelocity)
        {
            this.lerpedVelocity = new b2Vec2(0, 0);

            var groupIndex = 1;
            var settings = B2FixtureSettings.DefaultSettings.Clone();
            // A restitution of 0.2 makes the fruit keep only a small part of its speed when it
            // bounces.
            settings.restitution = 0.2f;
            // The radius is 40% of the art's bounds height, so the circle's diameter is 80% of the
            // drawn height.
            this.physicsObject = this.simulation.CreateCircle(b2BodyType.b2_dynamicBody, this.View.Position, this.displayObject.GetBounds(this.View).Height * 0.4f, this.View.Rotation, settings, groupIndex, this);
            this.physicsObject.SetActor(this.View, true, true);
            this.fixture = this.physicsObject.Body.FixtureList;
            // Live fruit uses filter data (4, 7, 0), and Slice switches it to (8, 15, 0). This
            // changes which fixtures the fruit collides with.
            this.fixture.SetFilterData(new b2Filter(4, 7, 0));
        }

        public void Slice()
        {
            this.fixture.SetFilterData(new b2Filter(8, 15, 0));
            this.ShowChopped();
            // Velocity is cleared first, so after a slice the fruit moves only by the random
            // impulse: x from -0.15 to 0.15, y from -0.7 to -1.2.
            this.physicsObject.Body.LinearVelocity = b2Vec2.Zero;
            this.physicsObject.Body.ApplyLinearImpulse(new b2Vec2(MilliMath.RandomFloat(-0.15f, 0.15f), MilliMath.RandomFloat(-0.7f, -1.2f)), this.physicsObject.Body.WorldCenter);
        }

        public void BlenderBounce()
        {
            // Skips the impulse once DestroyPhysics has cleared the physics object.
            if (this.physicsObject != null)
            {
                this.physicsObject.Body.ApplyLinearImpulse(new b2Vec2(MilliMath.RandomFloat(-0.15f, 0.15f), MilliMath.RandomFloat(-0.05f, -0.15f)), this.physicsObject.Body.WorldCenter);
            }
        }

        public void DestroyPhysics()
        {
            if (this.physicsObject != null)
            {
                this.physicsObject.Destroy();
                // Clearing the reference makes later calls to DestroyPhysics, BlenderBounce and
                // Update skip the body.
                this.physicsObject = null;
            }
        }

        public override void Update()
        {
            base.Update();

            if (this.physicsObject != null && this.physicsObject.Body != null)
            {
                // Moves 20% of the way toward the current velocity on each update. At a steady
                // velocity of 10, starting from 0, the value goes 2, 3.6, 4.88 and so on.
                this.lerpedVelocity = B2DUtils.Lerp(this.lerpedVelocity, this.physicsObject.Body.LinearVelocity, 0.2f);
            }
        }

        private void OnCollision(BlenderFruit block, float strength)
        {
        }

        public override void Dispose()
        {
            base.Dispose();
            // The physics body is destroyed after base disposal, so a disposed fruit leaves no
            // body in the simulation.
            this.DestroyPhysics();
        }
    }
}
