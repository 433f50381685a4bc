/*
 * Runs a Box2D simulation that throws a queued number of fruit from a chosen spawn point and
 * removes each fruit when it touches a sensor platform below. ThrowFruit sets the spawn point and
 * count. Update steps the physics at a fixed 1/60 s and releases one fruit every 24 updates. A
 * contact listener registered in InitSimulation detaches the fruit that touch the platform.
 */
using System.Drawing;
using Box2D;
using Millipede.Core;
using Box2D.Common;
using Box2D.Dynamics;

namespace FreeTheFruit.Core
{
	public class ThrowingFruitNode : AppNode
	{
		private b2Vec2 gravity = new b2Vec2(0, 12f);
		private PointF spawnPosition;

		public B2DSimulation simulation;

		private int fruitToThrow, tick;

		public ThrowingFruitNode() :base()
		{
			InitSimulation();
		}

		public override void Update()
		{
			base.Update();

			simulation.Update(0.016666668f);

			tick += 1;

			// tick is incremented before the check, so after ThrowFruit resets it the first fruit
			// appears on the 24th update; ThrowFruit("B", 3) releases fruit at ticks 24, 48 and
			// 72.
			if (tick % 24 == 0 && fruitToThrow > 0) {
				var fruit = new BlenderFruit(simulation, spawnPosition, MilliMath.RandomFloat(-30, 30));
				View.AddChild(fruit.View);
				fruit.View.Children[0].Scale = 1.0f;
				// Gravity points along positive y, and the impulse below has a y part between -0.7
				// and -1.4, so each fruit starts moving against gravity.
				Add(fruit);

				// randomly give a horizontal kick to go with the initial force.
				fruit.physicsObject.Body.ApplyLinearImpulse(new b2Vec2(MilliMath.RandomFloat(-0.3f, 0.3f), MilliMath.RandomFloat(-0.7f, -1.4f)), fruit.physicsObject.Body.WorldCenter);
				fruitToThrow -= 1;
			}
		}

		public override void Dispose()
		{
			base.Dispose();

			simulation.Destroy();
		}

		public void InitSimulation()
		{
			simulation = new B2DSimulation(gravity, 10, 10, false);
			// These assignments change shared static defaults, so they apply to fixtures created
			// after this point anywhere those defaults are used, not just in this simulation.
			B2FixtureSettings.DefaultSettings.friction = 0.65f;
			B2FixtureSettings.DefaultSettings.restitution = 0.1f;

			var position = new PointF(graphicsEngine.Screen.Width * 0.5f, 350f);
			var size = new SizeF(graphicsEngine.Screen.Width * 6f, 50f);

			// The platform is a sensor, so it reports contacts without blocking the fruit.
			var platform = simulation.CreateBox(b2BodyType.b2_staticBody, position, size, 0, new B2FixtureSettings{ isSensor = true }, 0, null);
			simulation.ContactListener.AddContactEventListener(platform, 1, B2DContactType.Begin, (contactData) =>
				{
					removeFruit(contactData.ContactTarget.UserData as BlenderFruit);
				});
		}

		private void removeFruit(BlenderFruit fruit)
		{
			fruit.View.RemoveFromParent();
			Remove(fruit, true);
		}

		public void ThrowFruit(string spawnPoint, int numberTothrow)
		{
			switch (spawnPoint)
			{
				case "C":
					spawnPosition = new PointF(124f, 158f);
					break;
				case "B":
					spawnPosition = new PointF(340f, 180f);
					break;
				// Any spawn point other than "C" or "B", including null, uses this position.
				default:
					spawnPosition = new PointF(210f, 200f);
					break;
			}

			fruitToThrow = numberTothrow;
			tick = 0;
		}
	}
}
