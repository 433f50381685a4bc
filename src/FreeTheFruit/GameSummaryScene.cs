/*
 * Shows the end-of-round summary: a passed or failed title, the stage location, and counters for
 * fruit rescued this round, bonus fruit and the running total. Prepare reads any pending unlock
 * code and must run before Begin, because Begin relies on the double-fruit and extra-life flags it
 * sets. On a passed boss level, Begin also credits the saved fruit total, advances the stage, adds
 * the completion bonus and shows the defeated boss. A coroutine tweens RoundValue, BonusValue and
 * TotalValue in turn, and every tween step pushes all three values into their NumberFields.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using FreeTheFruit.Core;
using Millipede.Core;
using TK421;

namespace FreeTheFruit
{
	public class GameSummaryScene : FreeTheFruitAppNode
	{
		/// <summary>
		/// Fruit added to the saved total when the last stage is completed; in that case it is also
		/// the bonus counter's target.
		/// </summary>
		private const int GAME_COMPLETE_BONUS = 3600;
		/// <summary>
		/// Cap on the duration value handed to the easing function, which is otherwise the count
		/// itself: 50 fruit tweens over 50, and 1000 fruit tweens over 360.
		/// </summary>
		private const int MAX_COUNTER_DURATION = 360;

		private const string CLIP_ID_GAME_SUMMARY = "GameSummaryView";
		private const string SFX_PREFIX = "BOOST_FTF_SFX_Summary_";

		NumberField rescuedField, bonusField, totalField;
		bool didPassLevel;
		bool isBossLevel;
		Stage stage;
		bool showDoubleFruit;
		bool showExtraLife;
		readonly UnlockCodeViewModel unlockCode;

		public GameSummaryScene (bool levelPassed, bool bossLevel)
		{
			didPassLevel = levelPassed;
			isBossLevel = bossLevel;
			stage = App.StagesData.CurrentStage;
			unlockCode = IoC.Resolve<UnlockCodeViewModel> ();
		}

		public float RoundValue
		{
			get;
			set;
		}

		public float BonusValue
		{
			get;
			set;
		}

		public float TotalValue
		{
			get;
			set;
		}

		public override void Prepare()
		{
			base.Prepare();

			RequireLibrary (stage.BossID.ToString().ToLower(), stage.BossID.ToString() + "_", true, true);
			RequireAudio ("BOOST_FTF_SFX_Summary_PointTally_LOOP_opt4", "PointTally_LOOP_opt4", AudioPlayMode.Looping, 1);
			RequireSFXPrefix (SFX_PREFIX, 1);

			// Double fruit is activated whatever the result; extra life is activated only on a
			// failed round, so a passed round leaves an extra-life code unactivated.
			if (unlockCode.HasUnlockCode) {
				switch (unlockCode.Current.Code) {
				case UnlockCodes.DoubleFruit:
					showDoubleFruit = true;
					unlockCode.Activated ();
					break;
				case UnlockCodes.ExtraLife:
					if (!didPassLevel) {
						showExtraLife = true;
						unlockCode.Activated ();
					}
					break;
				}
			}
		}

		public override void Begin()
		{
			base.Begin();

			//Main background
			DisplayObject background = graphicsEngine.LibraryManager.LoadFromTemplate (CLIP_ID_GAME_SUMMARY);
			View.AddChild(background);

			//Set main fields
			AnimatedDisplayObject title = background["title"] as AnimatedDisplayObject;
			title.GotoAndStop(didPassLevel ? "Completed": "Failed");
			AnimatedDisplayObject location = background ["location"] as AnimatedDisplayObject;
			string label = stage.Location;
			location.GotoAndStop(label);

			int totalFruit = AppSettings.RescuedFruit;
			// A failed round counts zero rescued fruit, which also skips the counter coroutine
			// below.
			int rescuedFruit = didPassLevel ? stage.FruitRescued : 0;

			DisplayObject rescuedCounterBg = background["rescuedCounter"];
			DisplayObject bonusCounterBg = background["bonusCounter"];
			DisplayObject totalFruitBg = background["totalCounter"];

			RectangleF fieldBounds = new RectangleF(-160, 0, 320, 0);

			RoundValue = 0;
			rescuedField = new NumberField(rescuedCounterBg["counter"], "CounterDigit", fieldBounds);
			Add(rescuedField);
			rescuedField.SetValue((int)RoundValue);

			BonusValue = 0f;
			bonusField = new NumberField(bonusCounterBg["counter"], "CounterDigit", fieldBounds);
			Add(bonusField);
			bonusField.SetValue(0);

			// The total counter starts from the saved total as it was before this round's credit
			// is added below.
			TotalValue = totalFruit;
			totalField = new NumberField(totalFruitBg["counter"], "CounterDigit", fieldBounds);
			Add(totalField);
			totalField.SetValue((int)TotalValue);

			if (didPassLevel && isBossLevel) {
				// The saved total is credited here, before the counters run, so the final tween
				// targets the updated AppSettings.RescuedFruit.
				AppSettings.RescuedFruit += rescuedFruit * (showDoubleFruit?2:1);
				App.StagesData.LevelUp ();

				if(App.StagesData.IsGameComplete)
				{
					AppSettings.RescuedFruit += GAME_COMPLETE_BONUS;
				}

				var fruitBounce = graphicsEngine.LoadFromTemplate ("SummaryFruitBouncing") as AnimatedDisplayObject;
				fruitBounce.AddSFX ("BOOST_FTF_SFX_Summary_BouncingFruit_opt1A", 13, 0.6f, true);
				fruitBounce.AddSFX ("BOOST_FTF_SFX_Summary_BouncingFruit_opt2B", 19, 0.6f, true);
				fruitBounce.AddSFX ("BOOST_FTF_SFX_Summary_BouncingFruit_opt3C", 21, 0.6f, true);
				fruitBounce.AddSFX ("BOOST_FTF_SFX_Summary_BouncingFruit_opt4D", 31, 0.6f, true);
				fruitBounce.AddSFX ("BOOST_FTF_SFX_Summary_BouncingFruit_opt5E", 34, 0.6f, true);
				fruitBounce.AddSFX ("BOOST_FTF_SFX_Summary_BouncingFruit_opt6F", 46, 0.6f, true);
				fruitBounce.AddSFX ("BOOST_FTF_SFX_Summary_BouncingFruit_opt4D", 56, 0.6f, true);
				View.InsertBelow (fruitBounce, background);

				DisplayObject bossCharacter = graphicsEngine.LoadFromTemplate(stage.BossID.ToString() + "_LargeChar");
				View.InsertBelow(bossCharacter, fruitBounce);
				bossCharacter.Scale = 1.2f;
				(bossCharacter as AnimatedDisplayObject).GotoAndStop((bossCharacter as AnimatedDisplayObject).TemplateClip.Labels["Defeat"].LastFrame);
				AlignToScreen (bossCharacter, Alignment.Right,Alignment.None, 35);
				AlignToScreen(bossCharacter, Alignment.None, Alignment.Bottom, 110);
			}

			// Without a completion or double-fruit bonus, the bonus row is removed and the total
			// row moves up into its place.
			if(!App.StagesData.IsGameComplete && !showDoubleFruit)
			{
				bonusCounterBg.RemoveFromParent();
				totalFruitBg.Y = bonusCounterBg.Y;
			}

			if (rescuedFruit > 0) {
				AddCoroutine (RunCounters (rescuedFruit));
			}

			DisplayObject nextButton = graphicsEngine.LoadFromTemplate (showExtraLife ? "ButtonBack" : "ButtonNext");
			View.AddChild(nextButton);

			// A failed round with extra life replays the current stage and any other failed round
			// goes home; a passed boss level goes to the victory scene or the next level intro.
			AddButton(nextButton, () => {
				if (didPassLevel) {
					if (isBossLevel) {
						if(App.StagesData.IsGameComplete)
						{
							App.SetScene(new GameVictoryScene());
						}
						else
						{
							App.JumpToScreen (AppScreens.LevelIntro, null);
						}				
					}
				} else if (showExtraLife) {
					App.SetScene (new GameScene (App.StagesData.CurrentStage, isBossLevel));
				} else {
					App.JumpToScreen (AppScreens.Home, null);
				}
			});

			AlignToScreen(background, Alignment.Centre, Alignment.Top, 65);
			AlignToScreen(nextButton, Alignment.Centre, Alignment.Bottom, 20);

			if (showExtraLife) {
				DisplayObject bonusDisplay = graphicsEngine.LoadFromTemplate ("BonusLifeMessage");
				View.AddChild (bonusDisplay);
				// Stacks the message above the button: a 20 pixel margin, the button's height,
				// then 20 pixels more.
				AlignToScreen (bonusDisplay, Alignment.Centre, Alignment.Bottom, 20 + nextButton.GetBounds (null).Height + 20);
			}
		}

		private IEnumerator<IYield> RunCounters(int rescuedThisStage)
		{
			PlaySFX ("BOOST_FTF_SFX_Summary_PointTally_LOOP_opt4", 0.4f);
			yield return Coroutine.YieldTween (base.Tween (this, new { RoundValue = rescuedThisStage }, EasingFuncs.SinEaseIn (Math.Min (rescuedThisStage, MAX_COUNTER_DURATION)), RepeatMode.Once, 0, null, () => {
				UpdateFieldValues ();
			}));
			audioEngine.ClearGroup ("PointTally_LOOP_opt4");
			
			yield return Coroutine.YieldForFrames (20);

			if (App.StagesData.IsGameComplete || showDoubleFruit) {
				// Double fruit repeats this round's count as the bonus, so 40 rescued shows a
				// bonus of 40; otherwise the bonus is the completion bonus.
				int bonusFruit = showDoubleFruit ? rescuedThisStage : GAME_COMPLETE_BONUS;
				PlaySFX ("BOOST_FTF_SFX_Summary_PointTally_LOOP_opt4", 0.4f);
				yield return Coroutine.YieldTween (base.Tween (this, new { BonusValue = bonusFruit }, EasingFuncs.SinEaseInOut (Math.Min (bonusFruit, MAX_COUNTER_DURATION)), RepeatMode.Once, 0, null, () => {
					UpdateFieldValues ();
				}));
				audioEngine.ClearGroup ("PointTally_LOOP_opt4");

				yield return Coroutine.YieldForFrames (20);
			}

			PlaySFX ("BOOST_FTF_SFX_Summary_PointTally_LOOP_opt4", 0.4f);
			// This tween's duration also uses this round's count, capped at 360.
			yield return Coroutine.YieldTween (base.Tween (this, new { TotalValue = AppSettings.RescuedFruit }, EasingFuncs.SinEaseInOut (Math.Min (rescuedThisStage, MAX_COUNTER_DURATION)), RepeatMode.Once, 0, null, () => {
				UpdateFieldValues ();
			}));
			audioEngine.ClearGroup ("PointTally_LOOP_opt4");
		}

		private void UpdateFieldValues()
		{
			// NumberField ignores unchanged strings, so calling this on every tween step only
			// redraws the counters that changed.
			rescuedField.SetValue ((int)RoundValue);
			bonusField.SetValue ((int)BonusValue);
			totalField.SetValue ((int)TotalValue);
		}
	}
}
