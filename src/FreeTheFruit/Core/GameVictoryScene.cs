/*
 * Plays the ending cutscene: a background stretched to the screen, Janine and Mango side by side
 * playing their outro animations, and end-sequence music. After 1090 frames both characters move
 * toward the centre. When Janine's outro finishes, the screen goes black, and 120 frames later the
 * home screen opens.
 */
using System.Drawing;
using Millipede.Core;
using OpenTK;
using TK421;

namespace FreeTheFruit.Core
{
	public class GameVictoryScene : FreeTheFruitAppNode
	{
		private AnimatedDisplayObject mangoMan;
		private AnimatedDisplayObject janine;

		public GameVictoryScene()
		{
		}

		public override void Prepare()
		{
			base.Prepare();
			// Begin loads its bossjanine_ templates from this library, so Prepare must run first.
			RequireLibrary("bossjanine", "bossjanine_", true, true);
		}

		public override void Begin()
		{
			base.Begin();
			Analytics.Instance.TrackPage("game_victory");
			// Load background
			DisplayObject background = graphicsEngine.LibraryManager.LoadFromTemplate("bossjanine_VictoryCutsceneBackground");
			// Adding 0.01 to each scale factor leaves the background slightly larger than the
			// screen.
			background.ScaleX = graphicsEngine.Screen.Width / background.GetBounds(null).Width + 0.01f;
			background.ScaleY = graphicsEngine.Screen.Height / background.GetBounds(null).Height + 0.01f;
			View.AddChild(background);

			// Janine cutscene
			janine = graphicsEngine.LoadFromTemplate("bossjanine_LargeChar") as AnimatedDisplayObject;
			janine.Scale = 1.5f;
			janine.X = (graphicsEngine.Screen.Width * 0.5f) + 80f;
			janine.Y = graphicsEngine.Screen.Height * 0.6f;
			janine.GotoAndPlay("outro", 0, null);
			View.AddChild(janine);

			int maskSize = graphicsEngine.Screen.Width * 3;
			int edgeOffset = graphicsEngine.Screen.Height * 3;
			float offset = 54;

			// mask out overlapping area
			DisplayObject mask = janine["maskShape"];
			// The four blocks frame an open 108-by-108 square around the mask's origin, and the
			// side blocks reach 4 units further up and down to overlap the others.
			mask.AddChild(new Block1138DisplayObject(new Vector2(-maskSize - offset, -offset - edgeOffset), new Vector2(maskSize * 2 + offset * 2, edgeOffset), Color.Black));
			mask.AddChild(new Block1138DisplayObject(new Vector2(-maskSize - offset, offset), new Vector2(maskSize * 2 + offset * 2, edgeOffset), Color.Black));
			mask.AddChild(new Block1138DisplayObject(new Vector2(-maskSize - offset, -offset - 4), new Vector2(maskSize, offset * 2 + 8), Color.Black));
			mask.AddChild(new Block1138DisplayObject(new Vector2(offset, -offset - 4), new Vector2(maskSize + offset, offset * 2 + 8), Color.Black));

			// Mango cutscene
			mangoMan = graphicsEngine.LoadFromTemplate("LargeChar") as AnimatedDisplayObject;
			mangoMan.Scale = 1.5f;
			mangoMan.X = (graphicsEngine.Screen.Width * 0.5f) - 80f;
			mangoMan.Y = graphicsEngine.Screen.Height * 0.6f;
			mangoMan.GotoAndPlay("outro", 0, null);
			View.AddChild(mangoMan);

			App.PlayIncidentalMusic("BOOST_FTF_SFX_JANINE_Success_EndSeq", true);
			// Over 60 frames both characters grow to scale 1.7 and drop 10 units, Mango to 144
			// left of centre and Janine to 48% of the screen width.
			Dispatch.InFrames(1090, delegate {
                Tween(mangoMan, new {
                    X = (graphicsEngine.Screen.Width * 0.5f) - 144f,
                    Scale = 1.7f,
                    Y = mangoMan.Y + 10
                }, EasingFuncs.SinEaseInOut(60));

                Tween(janine, new {
                    X = graphicsEngine.Screen.Width * 0.48f,
                    Scale = 1.7f,
					Y = janine.Y + 10
                }, EasingFuncs.SinEaseInOut(60));
			});

			// On outro completion callback
			janine.OnComplete = (AnimatedDisplayObject obj) =>
			{
				// Ending the scene waits one frame instead of running inside the completion
				// callback.
				Dispatch.InFrames(1, () => {
					OnOutroComplete();
				});
			};
		}


		// ------------------------------------------------------------------------------------------------
		// On outro complete
		// ------------------------------------------------------------------------------------------------
		void OnOutroComplete()
		{
			// Added last, this full-screen black block covers the whole view until the screen
			// changes.
			View.AddChild(new Block1138DisplayObject(new Vector2(0, 0), new Vector2(graphicsEngine.Screen.Width, graphicsEngine.Screen.Height), Color.Black));
			Dispatch.InFrames(120, delegate {
				AppSettings.ShowGameVictoryBlenderTutorial = true;
				AppSettings.BlenderTutorialComplete = true;
				App.JumpToScreen(AppScreens.Home);
			});
		}
	}
}
