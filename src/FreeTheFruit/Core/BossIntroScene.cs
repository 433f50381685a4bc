/*
 * Shows the boss introduction for the current stage. The screen dims, Mango and the stage's boss
 * bounce in from either side of a centred container, and the boss's label and callout show that
 * boss's frame while dramatic music plays. After 360 frames the scene goes to the boss battle if
 * the boss tutorial is done, and to its walkthrough otherwise.
 */
using System;
using System.Drawing;
using Millipede.Core;
using OpenTK;
using TK421;

namespace FreeTheFruit.Core
{
	public class BossIntroScene : FreeTheFruitAppNode
	{
		public BossIntroScene()
		{
		}

		public override void Begin()
		{
			base.Begin();

			// Whole Screen BG
			var bg = new Block1138DisplayObject(new RectangleF(new PointF(), graphicsEngine.Screen.LogicalSize), Color.Black);
			// The background starts fully transparent, and the tween further down fades it to 0.7
			// alpha over 30 frames.
			bg.Alpha = 0f;
			View.AddChild(bg);

			// BossIntro has an invisible display object so that its not scaled
			DisplayObject bossIntroBg = graphicsEngine.LibraryManager.LoadFromTemplate("BossIntro");
			View.AddChild(bossIntroBg);

			AnimatedDisplayObject enemyLabel = bossIntroBg["enemyLabel"] as AnimatedDisplayObject;
			// The boss ID's string form picks the label frame, the callout frame and the boss
			// template name, so all three must use the same naming.
			enemyLabel.GotoAndStop(App.StagesData.CurrentStage.BossID.ToString());

			AlignToScreen(bossIntroBg, Alignment.Centre, Alignment.Bottom, 45);

			// Container for char presentation
			DisplayObject battleContainer = new DisplayObject();
			AlignToScreen(battleContainer, Alignment.Centre, Alignment.None, 0);
			View.AddChild(battleContainer);

			// People are set like this so that their scale doesnt affect their final position

			// Mango Char
			AnimatedDisplayObject mangoChar = graphicsEngine.LoadFromTemplate("LargeChar") as AnimatedDisplayObject;
			mangoChar.Scale = 1.5f;
			// Each character starts 320 from the container's centre and bounces in to 80, leaving
			// them 160 apart.
			mangoChar.X = -320;
			battleContainer.AddChild(mangoChar);
			mangoChar.GotoAndPlay("mangoBattleIdle", -1, null);
			AlignToScreen(mangoChar, Alignment.None, Alignment.Centre, 0);

			// Boss Char
			AnimatedDisplayObject bossChar = graphicsEngine.LoadFromTemplate(App.StagesData.CurrentStage.BossID.ToString() + "_LargeChar") as AnimatedDisplayObject;
			bossChar.GotoAndPlay("Idle", -1, null);
			bossChar.Scale = 1.5f;
			bossChar.X = 320;
			battleContainer.AddChild(bossChar);
			AlignToScreen(bossChar, Alignment.None, Alignment.Centre, 0);

			// Play bossIntro Music
			App.PlayIncidentalMusic("BOOST_FTF_MUS_DramaticBossScreen_opt2", false);

			// BG Fade
			Tween(bg, new { Alpha = 0.7f }, EasingFuncs.Linear(30));

			// Peeps Bounce
			Tween(mangoChar, new { X = -80 }, EasingFuncs.BounceEaseOut(45), RepeatMode.None, 30);
			Tween(bossChar, new { X = 80 }, EasingFuncs.BounceEaseOut(45), RepeatMode.None, 30);

			// Callout
			AnimatedDisplayObject callout = graphicsEngine.LoadFromTemplate("BossIntroCallout") as AnimatedDisplayObject;
			callout.GotoAndStop(App.StagesData.CurrentStage.BossID.ToString());
			callout.Scale = 0;
			callout.Alpha = 0;
			callout.X = 30;
			// bossChar.Y is read after the boss has been aligned, so the callout sits 160 above
			// wherever alignment placed it.
			callout.Y = bossChar.Y - 160;
			battleContainer.InsertBelow(callout, bossChar);
			Tween(callout, new { Scale = 1f, Alpha = 1f }, EasingFuncs.BackEaseOut(45), RepeatMode.None, 90);

			Dispatch.InFrames(360, delegate {
				if (AppSettings.CompletedBossTutorial)
					App.SetScene(new GameScene(App.StagesData.CurrentStage, true));
				else
					App.JumpToScreen(AppScreens.BossBattleWalkthrough);
			});

		}
	}
}
