/*
 * Shows the world map before a level. The sky bands are drawn as a masked strip behind the running
 * character and the rain, the map is centred with markers for completed stages and the current
 * one, and the water is stretched to fill the screen. The character then slides off to the right
 * over an easing of 180. When that tween completes, the scene starts the current stage's round, or
 * the walkthrough screen if the round-one tutorial has not been completed.
 */
using System;
using System.Drawing;
using FreeTheFruit.Core;
using Millipede.Core;
using TK421;
using OpenTK;

namespace FreeTheFruit
{
	public class MapScene : FreeTheFruitAppNode
	{
		public MapScene ()
		{
		}

		public override void Begin()
		{
			base.Begin();

			Analytics.Instance.TrackPage ("game_map");

			DisplayObject skyContainer = new DisplayObject ();
			View.AddChild (skyContainer);
			float width = graphicsEngine.Screen.Width;
			// Top 263 pixels of sky; this block is also the mask for the container, so the
			// character and rain placed there are clipped to it.
			var topBlock = new Block1138DisplayObject(new RectangleF(0, 0, width, 263), Color.FromArgb(255, 186, 236, 254));
			skyContainer.AddChild(topBlock);
			skyContainer.AddChild(new Block1138DisplayObject(new RectangleF(0, 20, width, 20), Color.FromArgb(255,151, 214, 253)));
			skyContainer.AddChild(new Block1138DisplayObject(new RectangleF(0, 50, width, 10), Color.FromArgb(255,177, 227, 245)));
			skyContainer.AddChild(new Block1138DisplayObject(new RectangleF(0, 144, width, 10), Color.FromArgb(255,177, 227, 245)));
			skyContainer.AddChild(new Block1138DisplayObject(new RectangleF(0, 98, width, 30), Color.FromArgb(255,207, 242, 255)));
			skyContainer.AddChild(new Block1138DisplayObject(new RectangleF(0, 192, width, 30), Color.FromArgb(255,207, 242, 255)));

			//Map
			AnimatedDisplayObject background = graphicsEngine.LibraryManager.LoadFromTemplate ("MapScreen") as AnimatedDisplayObject;
			View.AddChild(background);

			AnimatedDisplayObject mango =  graphicsEngine.LoadFromTemplate("LargeChar") as AnimatedDisplayObject;
			mango.X = -60;
			mango.Y = 190;
			mango.Scale = 1.5f;
			skyContainer.AddChild(mango);
			mango.GotoAndPlay ("mangoMapScreenLoop");

			skyContainer.AddChild(background["rain"]);
			skyContainer.MaskObject = topBlock;

			DisplayObject map = background ["map"];
			AnimatedDisplayObject clouds = (AnimatedDisplayObject)map ["clouds"];
			// The clouds are taken out and re-added after the map is centred, which leaves them as
			// the map's last child.
			clouds.RemoveFromParent ();

			var bounds = map.GetBounds (background);
			map.X = (graphicsEngine.Screen.Width - bounds.Width) / 2;
			map.AddChild(clouds);
			clouds.Visible = true;
			clouds.GotoAndPlay (1);

			DisplayObject water = background ["water"];
			bounds = water.GetBounds(background);
			water.ScaleX = (graphicsEngine.Screen.Width / bounds.Width)+0.02f;
			// Stretches the water to the screen width and from its top down to the screen bottom,
			// with small extra margins.
			water.ScaleY = ((graphicsEngine.Screen.Height - bounds.Y) / bounds.Height)+0.06f;

			DisplayObject divider = background ["divider"];
			bounds = divider.GetBounds(null);
			divider.ScaleX = graphicsEngine.Screen.Width / bounds.Width + 0.01f;

			DisplayObject locationsFlags;
			AnimatedDisplayObject character;
			// Each completed stage's marker, named marker_ plus its lowercased location, is set to
			// Visited.
			foreach (Stage stage in App.StagesData.CompletedStages) {
				string label = stage.Location;
				locationsFlags = map ["marker_" + label.ToLower ()];

				AnimatedDisplayObject location = locationsFlags as AnimatedDisplayObject;
				location.GotoAndStop ("Visited");
			}

			string actualLocation = App.StagesData.CurrentStage.Location;
			locationsFlags = map ["marker_" + actualLocation.ToLower ()];
			AnimatedDisplayObject currentLocation = locationsFlags as AnimatedDisplayObject;
			currentLocation.GotoAndPlay ("Selected", 0);

			character = currentLocation["character"] as AnimatedDisplayObject;
			character.GotoAndStop (App.StagesData.CurrentStage.BossID.ToString());
			// Re-adding the current marker makes it the map's last child.
			map.AddChild (currentLocation);

			AnimatedDisplayObject locationLabel = map ["location"] as AnimatedDisplayObject;
			locationLabel.GotoAndStop (actualLocation);

			AnimatedDisplayObject enemyText = map ["enemyLabel"] as AnimatedDisplayObject;
			enemyText.GotoAndStop (App.StagesData.CurrentStage.BossID.ToString ());

			PlaySFX (TitleScene.SFX_PREFIX + "MMRunning_WithVocal");

			//Slide mango
			Tween (mango, new { X = graphicsEngine.Screen.LogicalSize.Width + 85 }, EasingFuncs.Linear(180), RepeatMode.Once, 0, null, null, () =>
				{
					if(AppSettings.CompletedRound1Tutorial)
					{
						App.SetScene (new GameScene(App.StagesData.CurrentStage, false));
					}
					else
					{
						App.JumpToScreen(AppScreens.Round1Walkthrough);
					}
				});
		}

		public override void Update()
		{
			base.Update();
		}
	}
}
