/*
 * Shows the boss-defeat screen: a purple backdrop with a faded vignette, the fail panel with the
 * current location, the large character playing its fail animation, and one button. Prepare
 * activates a pending extra-life unlock code. Begin uses that flag to show a bonus-life message
 * and to make the button restart the boss stage instead of going home.
 */
using System.Drawing;
using FreeTheFruit.Core;
using Millipede.Core;
using TK421;
using OpenTK;

namespace FreeTheFruit
{
	public class BossFailScene : FreeTheFruitAppNode
	{
		readonly UnlockCodeViewModel unlockCode;
		bool showExtraLife;

		public BossFailScene()
		{
			unlockCode = IoC.Resolve<UnlockCodeViewModel> ();
		}

		public override void Prepare()
		{
			base.Prepare();

			// Only the extra-life code is acted on here; any other pending code is left
			// unactivated.
			if (unlockCode.HasUnlockCode) {
				switch (unlockCode.Current.Code) {
				case UnlockCodes.ExtraLife:
					showExtraLife = true;
					unlockCode.Activated ();
					break;
				}
			}
		}

		public override void Begin()
		{
			base.Begin();

			//Full background
			View.AddChild (new Block1138DisplayObject (new Vector2 (0, 0), new Vector2 (graphicsEngine.Screen.Width, graphicsEngine.Screen.Height), Color.FromArgb(255, 102, 74, 187)));

			//Vignette
			var vignette = graphicsEngine.LoadFromTemplate ("bgVignette") as ImageDisplayObject;
			vignette.X = (graphicsEngine.Screen.Width * 0.5f);
			vignette.Y = (graphicsEngine.Screen.Height * 0.5f);
			vignette.Alpha = 0.6f;
			vignette.BlendMode = BlendMode.PremultAlphaBlend;
			View.AddChild(vignette);
			var bounds = vignette.GetBounds(View);
			// Scales the vignette to the screen from its measured bounds, then adds 0.08 and 0.12
			// so it overshoots on each axis.
			vignette.ScaleX = ((graphicsEngine.Screen.Width / bounds.Width)+0.08f);
			vignette.ScaleY = (graphicsEngine.Screen.Height / bounds.Height)+0.12f;

			DisplayObject BossFailView = graphicsEngine.LibraryManager.LoadFromTemplate ("BossFailView");
			AlignToScreen (BossFailView, Alignment.Centre, Alignment.Top, 65);
			View.AddChild(BossFailView);

			//Mango
			DisplayObject mangoShadow = BossFailView["cup_shadow"];
			AnimatedDisplayObject mango =  graphicsEngine.LoadFromTemplate("LargeChar") as AnimatedDisplayObject;
			mango.Scale = 1.25f;
			mango.GotoAndPlay ("mangoPartTwoFail");
			// Places the character on the shadow marker by adding the panel's own position to the
			// marker's position inside the panel.
			mango.Position = MilliMath.Add (BossFailView.Position, mangoShadow.Position);
			View.AddChild(mango);

			//Go the the location.
			AnimatedDisplayObject location = BossFailView ["location"] as AnimatedDisplayObject;
			string actualLocation = App.StagesData.CurrentStage.Location;
			location.GotoAndStop(actualLocation);

			//Button
			DisplayObject nextButton = graphicsEngine.LoadFromTemplate ("ButtonNext");
			View.AddChild(nextButton);
			AlignToScreen (nextButton, Alignment.Centre, Alignment.Bottom, 20);

			if (showExtraLife) {
				DisplayObject bonusDisplay = graphicsEngine.LoadFromTemplate ("BonusLifeMessage");
				View.AddChild (bonusDisplay);
				AlignToScreen (bonusDisplay, Alignment.Centre, Alignment.Bottom, 20 + nextButton.GetBounds (null).Height + 20);
			}

			//The button retries the boss with the extra life, or goes back to the Home screen
			AddButton(nextButton, () =>
				{
					if (showExtraLife) {
						// The true flag restarts the current stage as a boss level.
						App.SetScene (new GameScene (App.StagesData.CurrentStage, true));
					} else {
						App.JumpToScreen (AppScreens.Home, null);
					}
				});
		}

	}
}
