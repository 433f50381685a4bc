/*
 * Builds the home screen in Begin from library templates (the mascot, the fruit counter and two
 * button groups), with a blender overlay layered underneath, and routes each button press either
 * to another app screen or into the blender. A shared button list is scaled in and out as one by
 * ShowButtons and HideButtons. Navigation handlers hide the buttons at once and raise a flag, so
 * the next Update brings them back animated. While the blender runs, Update counts the displayed
 * fruit total down in step with blender progress. Prepare registers the blender library and the
 * home sound assets these steps use.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using Millipede.Core;
using TK421;

namespace FreeTheFruit.Core
{
	public class TitleScene : FreeTheFruitAppNode
	{
		/// <summary>
		/// Prefixed to every home sound key passed to RequireAudio and PlaySFX; RequireSFXPrefix is
		/// given the same prefix.
		/// </summary>
		public static string SFX_PREFIX = "BOOST_FTF_SFX_Home_";

		DisplayObject mainButtonsGroup;
		AnimatedDisplayObject mangoMan;

		DisplayObject totalFruitCounter;
		NumberField totalField;
		BlenderNode blenderNode;

		Button audioButton;
		Button blendButton;
		Button codeButton;
		/// <summary>
		/// Set by the navigation handlers and cleared by Update, which then runs ShowButtons once.
		/// </summary>
		bool shouldShowButtons;

		/// <summary>
		/// The buttons that ShowButtons and HideButtons animate.
		/// </summary>
		List<Button> buttons = new List<Button>();

		public TitleScene()
		{
			// Stage data is reset every time a title scene is constructed.
			App.StagesData.Restart();
		}

		public override void Prepare()
		{
			base.Prepare();

			RequireLibrary("blender", "blender_", true, true);
			RequireAudio(SFX_PREFIX + "Blending", "Blending", AudioPlayMode.Looping, 1);
			RequireAudio(SFX_PREFIX + "BlendScreams_LOOP_opt5", "BlendingScreams", AudioPlayMode.Looping, 1);
			RequireAudio(SFX_PREFIX + "BlendScreams_LOOP_opt6", "BlendingScreams", AudioPlayMode.Looping, 1);
			RequireSFXPrefix(SFX_PREFIX, 1);
		}

		public override void Begin()
		{
			Analytics.Instance.TrackPage("home");

			blenderNode = new BlenderNode();
		
			Add(blenderNode);
			View.AddChild(blenderNode.View);
			blenderNode.Begin();
			// The back button goes through AddButton so a press runs HideBlender, but it is kept
			// out of the shared list, so the main show and hide animations never touch it.
			blenderNode.BackButton = AddButton(blenderNode.BackButtonView, HideBlender);

			mainButtonsGroup = graphicsEngine.LibraryManager.LoadFromTemplate("TitleScene");
			AlignToScreen(mainButtonsGroup, Alignment.Centre, Alignment.Bottom, 15.0f);
			View.AddChild(mainButtonsGroup);

			mangoMan = graphicsEngine.LoadFromTemplate("LargeChar") as AnimatedDisplayObject;
			mangoMan.Scale = 0.95f;
			mangoMan.Position = new PointF(Screen.Width * 0.55f, Screen.Height * 0.4f);
			View.AddChild(mangoMan);

			SetMangoManAnimation();

			AddFruitCounter();

			buttons.Add(
				AddButton(mainButtonsGroup["btn_play"], OnPlayButton)
			);

			buttons.Add(
				AddButton(mainButtonsGroup["btn_leaderboard"], OnLeaderboardButton)
			);

			buttons.Add(
				AddButton(mainButtonsGroup["btn_coupon"], OnCouponWalletButton)
			);

			blendButton = AddButton(mainButtonsGroup["btn_blend"], async () => await OnBlendButton());
			buttons.Add(blendButton);

			DisplayObject topButtonsGroup = graphicsEngine.LibraryManager.LoadFromTemplate("HomeTopButtons");
			View.AddChild(topButtonsGroup);
			AlignToScreen(topButtonsGroup, Alignment.Left, Alignment.Top, 14.0f);

			audioButton = AddButton(topButtonsGroup["btn_sound"], OnAudioButton);
			buttons.Add(audioButton);

			buttons.Add(AddButton(topButtonsGroup["btn_terms"], OnTermsButton));

			codeButton = AddButton(topButtonsGroup["btn_code"], OnUnlockCodeButton);
			// The code button starts collapsed to scale zero and cannot be pressed.
			codeButton.DisplayObject.Scale = 0.0f;
			codeButton.Enabled = false;
			buttons.Add(codeButton);

			// Show blender button alone until blender tutorial
			// message is OK'ed.
			if (AppSettings.ShowGameVictoryBlenderTutorial) {
				// Tutorial path: about three seconds later the blend handler runs as if pressed,
				// and the main buttons only appear if it finds no active campaign.
				Dispatch.InFrames(SecondsToFrames(3f), async () => await OnBlendButton());
			} else {
				ShowButtons();
			}

			if (AppSettings.FlagShowReviewPrompt) {
				// The flag is cleared before prompting, so each time it is set yields at most one
				// prompt.
				AppSettings.FlagShowReviewPrompt = false;
				ShowReviewPrompt();
			}
		}

		public override void Update()
		{
			base.Update();

			if (blenderNode.IsBlending) {
				// The display shrinks linearly with progress: 200 rescued at Progress 0.25 gives
				// 200 - (int)50.0 = 150, and Progress 1.0 gives 0. Recentring follows because the
				// width changes with the digit count.
				totalField.SetValue(AppSettings.RescuedFruit - (int)(AppSettings.RescuedFruit * blenderNode.Progress));
				AlignFruitCounter(Alignment.Centre);
			}

			if (shouldShowButtons) {
				shouldShowButtons = false;
				ShowButtons();
			}
		}

		void SetMangoManAnimation()
		{
			if (AppSettings.LastSeenBlendingFruit) {
				PlayMangoManAnimation("mangoHomeScreenTwoLoop", "mangoHomeScreenOneLoop");
			} else if (AppSettings.PlayCounter == 0) {
				PlayMangoManAnimation("mangoHomeScreenOne", "mangoHomeScreenOneLoop");
			} else {
				// With a nonzero counter, even values play the third intro and odd values the
				// fourth, e.g. 3 gives "mangoHomeScreenFour"; every branch then settles into the
				// one loop.
				PlayMangoManAnimation((AppSettings.PlayCounter % 2 == 0) ? "mangoHomeScreenThree" : "mangoHomeScreenFour", "mangoHomeScreenOneLoop");
			}
		}

		public async Task OnBlendButton()
		{
			// Buttons are hidden before the await, so none can be pressed while the campaign check
			// is pending.
			HideButtons();

			var activeCampaign = await App.CheckCampaignStatus(true);

			if (activeCampaign) {
				AddCoroutine(ShowBlender());
			} else {
				ShowButtons();
			}
		}

		void ShowButtons()
		{
			foreach (var button in buttons) {
				button.Enabled = false;

				button.DisplayObject.Scale = 0.0f;
				// Called before the tween too, so the speaker frame and code-button visibility are
				// correct while the button grows.
				CheckButtonState(button);

				Tween(button.DisplayObject,
					new { Scale = 1.0f },
					EasingFuncs.BackEaseOut(30), RepeatMode.None, 45, null, null,
					() => button.Enabled = CheckButtonState(button),
					false
				);
			}
		}

		bool CheckButtonState(Button button)
		{
			if (button == codeButton) {
				// A missing campaign status counts as coupons closed, so the button stays hidden
				// and disabled.
				bool onCouponTime = (App.CampaignStatus != null && !App.CampaignStatus.CouponsClosed);
				button.DisplayObject.Visible = onCouponTime;
				return onCouponTime;
			}

			if (button == audioButton) {
				var speaker = button.DisplayObject["speaker"] as AnimatedDisplayObject;
				speaker.GotoAndStop(audioEngine.Enabled ? "on" : "off");
				return true;
			}

			return true;
		}

		void HideButtons(bool animated = true)
		{
			// The instant path is used just before jumping screens; the animated path disables
			// each button first, so a shrinking button cannot be tapped.
			if (animated == false) {
				foreach (var button in buttons) {
					button.DisplayObject.Scale = 0.0f;
					button.Enabled = false;
				}

				return;
			}

			foreach (var button in buttons) {
				button.Enabled = false;

				Tween(button.DisplayObject,
					new { Scale = 0.0f },
					EasingFuncs.BackEaseIn(20), RepeatMode.None, 0, null, null, null,
					true
				);
			}
		}

		void OnPlayButton()
		{
			HideButtons();

			PlaySFX(SFX_PREFIX + "MMRunning_WithVocal", 1.0f, 0.0f);

			mangoMan.GotoAndPlay("mangoHomeScreenRunToMap", 0, (obj) => {
				// After the run animation ends, a zero rescued total leads to the comic intro and
				// any other total to the level intro.
				if (AppSettings.RescuedFruit == 0) {
					App.JumpToScreen(AppScreens.ComicIntro);
				} else {
					App.JumpToScreen(AppScreens.LevelIntro);
				}
			});
		}

		void OnAudioButton()
		{
			// The button stays disabled for 15 frames after a toggle, then is re-enabled and its
			// speaker frame refreshed to match the new sound state.
			audioButton.Enabled = false;
			App.ToggleSound();

			Dispatch.InFrames(15, () => {
				audioButton.Enabled = true;
				CheckButtonState(audioButton);
			});
		}

		void OnTermsButton()
		{
			// Hiding without animation and setting the flag means the buttons animate back in on
			// the next Update this scene receives.
			HideButtons(false);
			shouldShowButtons = true;

			App.JumpToScreen(AppScreens.Terms);
		}

		void OnUnlockCodeButton()
		{
			HideButtons(false);
			shouldShowButtons = true;

			App.JumpToScreen(AppScreens.UnlockCode);
		}

		void OnLeaderboardButton()
		{
			HideButtons(false);
			shouldShowButtons = true;

			App.JumpToScreen(AppScreens.Leaderboard);
		}

		void OnCouponWalletButton()
		{
			HideButtons(false);
			shouldShowButtons = true;

			App.JumpToScreen(AppScreens.Coupons);
		}

		void PlayMangoManAnimation(string label, string returnToLabel = null)
		{
			int numLoops = -1;
			Action<AnimatedDisplayObject> onComplete = null;
			// Clearing OnComplete drops any callback left from an earlier animation, such as when
			// HideBlender reselects the intro.
			mangoMan.OnComplete = null;

			// Without a return label the animation gets loop count -1 and no callback; with one it
			// gets count 0 and, on completion, switches to the return label with -1.
			if (returnToLabel != null) {
				numLoops = 0;
				onComplete = (obj) => mangoMan.GotoAndPlay(returnToLabel, -1);
			}

			mangoMan.GotoAndPlay(label, numLoops, onComplete);
		}

		void AddFruitCounter()
		{
			totalFruitCounter = graphicsEngine.LibraryManager.LoadFromTemplate("TotalFruitCounter");

			totalField = new NumberField(totalFruitCounter["counter"], "CounterDigit");
			Add(totalField);
			totalField.SetValue(AppSettings.RescuedFruit);

			// The first layout is deferred two frames; the counter only joins the view inside
			// AlignFruitCounter.
			Dispatch.InFrames(2, () => {
				AlignFruitCounter(Alignment.Right);
			});
		}

		void AlignFruitCounter(Alignment hAlignment)
		{
			var bg = totalFruitCounter["bg"] as ImageDisplayObject;

			// Set bg to max possible size and get its bounds. We need
			// bounds calculated even though we have an image with
			// fixed dimensions because we can't rely on going from our
			// fixed-size image data because Scale != 1.0 and we need
			// the whole bounds available for alignment calculation
			// which won't work off the exact image dimensions.
			bg.ScaleX = 1.0f;
			var bgBounds = bg.GetBounds();

			// Example: a 200-wide background puts the field at X 100; field bounds with Left 80
			// and Width 60 then give ScaleX (80 + 60 + 14) / 200 = 0.77.
			totalField.DisplayObject.X = bgBounds.Width / 2.0f;

			// Check out field's walls
			var fieldBounds = totalField.DisplayObject.GetBounds(totalFruitCounter);

			// Then resize to fit
			bg.ScaleX = (fieldBounds.Left + fieldBounds.Width + 14.0f) / bgBounds.Width;

			// The position is zeroed so AlignToScreen places the counter from the origin rather
			// than from where an earlier alignment left it.
			totalFruitCounter.X = totalFruitCounter.Y = 0.0f;

			AlignToScreen(totalFruitCounter, hAlignment, Alignment.Top, 14.0f);

			View.AddChild(totalFruitCounter);
		}

		IEnumerator<IYield> ShowBlender()
		{
			// The mascot and counter are hidden while the blender shows; the counter is recentred
			// and revealed only after the Show coroutine finishes.
			mangoMan.Visible = false;
			totalFruitCounter.Visible = false;
			Analytics.Instance.TrackPage("blender");
			yield return AddCoroutine(blenderNode.Show());

			AlignFruitCounter(Alignment.Centre);
			totalFruitCounter.Visible = true;
		}

		void HideBlender()
		{
			// Restores the field from the stored total, replacing any lower value written by the
			// countdown in Update.
			totalField.SetValue(AppSettings.RescuedFruit);
			blenderNode.Hide(true);
			ShowButtons();

			// Hide fruit counter so it can snap into place when the blender
			// has finished tweening away.
			totalFruitCounter.Visible = false;

			// After 40 frames the mascot animation is reselected and the counter snaps back to the
			// right.
			Dispatch.InFrames(40, () => {
				SetMangoManAnimation();
				mangoMan.Visible = true;
				AlignFruitCounter(Alignment.Right);
				totalFruitCounter.Visible = true;
			});
		}

		async void ShowReviewPrompt()
		{
			var host = IoC.Resolve<IAppScreenCoordinator>();

			string promptResponse = await host.ShowAlertYesNoCancel(AppContent.ReviewPromptTitle, AppContent.ReviewPromptBody, "Yes", "No thanks", "Maybe later");

			// A null response changes nothing, and "Maybe later" leaves the dismissal setting as
			// it was; only "Yes" opens the store link.
			if (promptResponse != null) {
				if (promptResponse == "Yes") {
					host.OpenUrl(AppContent.GooglePlayStoreLink);
					AppSettings.HasUserDismissedReviewPrompt = true;
				} else if (promptResponse == "No thanks") {
					AppSettings.HasUserDismissedReviewPrompt = true;
				}
			}
		}
	}
}
