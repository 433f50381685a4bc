/*
 * Plays a two-page comic and then moves on to the level intro. Prepare requires the comics
 * library. Begin adds a white background, centres both pages and then shifts them one screen width
 * to the right, out of view. ShowPage1 slides page 1 in and then adds a Next button. Pressing that
 * button removes it and runs ShowPage2, which slides page 1 out to the left while page 2 slides
 * in, then adds a second Next button that jumps to LevelIntro.
 */
using System.Drawing;
using System.Collections.Generic;

using TK421;

using Millipede.Core;

namespace FreeTheFruit.Core
{
	public class ComicScene : FreeTheFruitAppNode
	{
		private DisplayObject page1;
		private DisplayObject page2;
		private Button continueButton;

		#region Construction

		public ComicScene()
		{
		}

		#endregion

		#region Public Methods

		public override void Prepare()
		{
			base.Prepare();

			RequireLibrary("comics");
		}

		public override void Begin()
		{
			base.Begin();

			// Background
			var background = new Block1138DisplayObject(OpenTK.Vector2.Zero, new OpenTK.Vector2(graphicsEngine.Screen.Width, graphicsEngine.Screen.Height), Color.White);
			View.AddChild(background);

			page1 = graphicsEngine.LibraryManager.LoadFromTemplate("Page1");
			View.AddChild(page1);
            AlignToScreen(page1, Alignment.Centre, Alignment.Centre);

			page2 = graphicsEngine.LibraryManager.LoadFromTemplate("Page2");
			View.AddChild(page2);
            AlignToScreen(page2, Alignment.Centre, Alignment.Centre);

			// Both pages start off-screen. For example, on a 1024-wide screen each page sits at
			// its centred X plus 1024, and each tween later subtracts 1024 to bring it back.
			page1.X += graphicsEngine.Screen.Width;
			page2.X += graphicsEngine.Screen.Width;

			AddCoroutine(ShowPage1());
		}

		private IEnumerator<IYield> ShowPage1()
		{
			// The button is added only after the slide-in tween has finished.
			yield return Coroutine.YieldTween(Tween(page1, new {X = page1.X - graphicsEngine.Screen.Width }, EasingFuncs.SinEaseOut(30)));

			var continueButtonView = (graphicsEngine.LoadFromTemplate("ButtonNext") as AnimatedDisplayObject);
			View.AddChild(continueButtonView);
			AlignToScreen(continueButtonView, Alignment.Right, Alignment.Bottom, 15);
			// The continueButton field is reused by ShowPage2. The handler removes its own view
			// before starting page 2, so the old button is gone when the new one appears.
			continueButton = AddButton(continueButtonView, () =>
			{
				continueButton.DisplayObject.RemoveFromParent();
				AddCoroutine(ShowPage2());
			});
		}

		private IEnumerator<IYield> ShowPage2()
		{
			// This tween is not waited on, so page 1 slides out at the same time as page 2 slides
			// in, and only page 2's tween is awaited.
			Tween(page1, new { X = page1.X - graphicsEngine.Screen.Width }, EasingFuncs.SinEaseInOut(30));
			yield return Coroutine.YieldTween(Tween(page2, new { X = page2.X - graphicsEngine.Screen.Width }, EasingFuncs.SinEaseInOut(30)));

			var continueButtonView = (graphicsEngine.LoadFromTemplate("ButtonNext") as AnimatedDisplayObject);
			View.AddChild(continueButtonView);
			AlignToScreen(continueButtonView, Alignment.Right, Alignment.Bottom, 15);
			continueButton = AddButton(continueButtonView, () =>
			{
				continueButton.DisplayObject.RemoveFromParent();
				App.JumpToScreen(AppScreens.LevelIntro);
			});
		}

		#endregion
	}
}
