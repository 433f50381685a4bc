/*
 * Runs the blender tutorial as a state machine. Step starts at None and changes only through
 * NextStep. NextStep uses GetNextStep to pick the next step from three inputs: the saved
 * rescued-fruit count, the campaign-closed flag and the persisted ShowAfterBlenderTutorial flag.
 * StepContent gives the text for the current step, and ShouldHideStep marks the dismiss steps
 * where nothing is shown. While ShowGameVictoryBlenderTutorial is set, NextStep runs a separate
 * three-message victory sequence instead.
 */
namespace FreeTheFruit.Core
{
	public class BlenderTutorialViewModel
	{
		private readonly bool campaignClosed;

		public BlenderTutorialViewModel ()
		{
			Step = BlenderTutorialSteps.None;

			var app = Millipede.Core.IoC.Resolve<FreeTheFruitApp>();

			// The flag is read only once, so a later change to the campaign status has no effect
			// on an existing instance.
			campaignClosed = app.CampaignStatus.CampaignClosed;
		}

		public BlenderTutorialSteps Step { get; private set;} 

		public string StepContent()
		{
			switch(Step)
			{
				case BlenderTutorialSteps.Intro:
					// The same fruit test decides the branch in GetNextStep, so the first intro
					// text always leads to DismissIntro and the second always leads to
					// BeforeBlend1.
					return AppSettings.RescuedFruit < BlenderNode.MIN_FRUIT_TO_BLEND ? AppContent.BlenderTutorial1_JanineIntro1 : AppContent.BlenderTutorial1_JanineIntro2;
				case BlenderTutorialSteps.BeforeBlend1:
					return campaignClosed ? AppContent.BlenderTutorial2_BlendAfterCampaign : AppContent.BlenderTutorial2_Blend;
				case BlenderTutorialSteps.BeforeBlend2:
					return campaignClosed ? AppContent.BlenderTutorial3_BlendAfterCampaign : AppContent.BlenderTutorial3_Blend;
				case BlenderTutorialSteps.AfterBlend1:
					// Once the campaign is closed, the after-blend steps have no text.
					return campaignClosed ? string.Empty : AppContent.BlenderTutorial4_OnceBlended;
				case BlenderTutorialSteps.AfterBlend2:
					return campaignClosed ? string.Empty : AppContent.BlenderTutorial5_OnceBlended;
				case BlenderTutorialSteps.GameVictoryBlend1:
					return AppContent.GameVictoryBlenderTutorial1;
				case BlenderTutorialSteps.GameVictoryBlend2:
					return AppContent.GameVictoryBlenderTutorial2;
				case BlenderTutorialSteps.GameVictoryBlend3:
					return AppContent.GameVictoryBlenderTutorial3;				
			}
			return string.Empty;
		}

		public BlenderTutorialSteps GetNextStep()
		{
			switch(Step)
			{
				case BlenderTutorialSteps.None:
					return BlenderTutorialSteps.Intro;
				case BlenderTutorialSteps.Intro:           
					return AppSettings.RescuedFruit < BlenderNode.MIN_FRUIT_TO_BLEND ? BlenderTutorialSteps.DismissIntro : BlenderTutorialSteps.BeforeBlend1;
				case BlenderTutorialSteps.DismissIntro:
					// DismissIntro loops on itself until enough fruit has been rescued, then goes
					// back to Intro, which now leads on to BeforeBlend1.
					return AppSettings.RescuedFruit < BlenderNode.MIN_FRUIT_TO_BLEND ? BlenderTutorialSteps.DismissIntro : BlenderTutorialSteps.Intro;
				case BlenderTutorialSteps.BeforeBlend1:
					return BlenderTutorialSteps.BeforeBlend2;
				case BlenderTutorialSteps.BeforeBlend2:
					return campaignClosed ? BlenderTutorialSteps.Complete : BlenderTutorialSteps.DismissBlend;
				case BlenderTutorialSteps.DismissBlend:
					// The flag is cleared as soon as it is read, so GetNextStep is not a pure
					// query. Each call that reaches this point uses the flag up, and AfterBlend1
					// is reached only once per setting.
					if (AppSettings.ShowAfterBlenderTutorial)
					{
						AppSettings.ShowAfterBlenderTutorial = false;
						return BlenderTutorialSteps.AfterBlend1;
					}
					return campaignClosed ? BlenderTutorialSteps.Complete : BlenderTutorialSteps.DismissBlend;
				case BlenderTutorialSteps.AfterBlend1:
					return BlenderTutorialSteps.AfterBlend2;
				case BlenderTutorialSteps.AfterBlend2:
					return BlenderTutorialSteps.Complete;
				case BlenderTutorialSteps.Complete:
					return BlenderTutorialSteps.Complete;
				case BlenderTutorialSteps.GameVictoryBlend1:
					return BlenderTutorialSteps.GameVictoryBlend2;
				case BlenderTutorialSteps.GameVictoryBlend2:
					return BlenderTutorialSteps.GameVictoryBlend3;
				case BlenderTutorialSteps.GameVictoryBlend3:
					return BlenderTutorialSteps.GameVictoryBlendDismiss;
				case BlenderTutorialSteps.GameVictoryBlendDismiss:
					return BlenderTutorialSteps.GameVictoryBlendDismiss;
			}
			// Any step not listed above falls back to None, so the next call restarts at Intro.
			return BlenderTutorialSteps.None;
		}

		public void NextStep()
		{
			// In the victory path, any step outside the victory set jumps to GameVictoryBlend1,
			// and GameVictoryBlendDismiss then stays put on every later call.
			if (AppSettings.ShowGameVictoryBlenderTutorial)
			{
				switch(Step)
				{
					case BlenderTutorialSteps.GameVictoryBlend1:
					case BlenderTutorialSteps.GameVictoryBlend2:
					case BlenderTutorialSteps.GameVictoryBlend3:
					case BlenderTutorialSteps.GameVictoryBlendDismiss:
						Step = GetNextStep();
						break;
					default:
						Step = BlenderTutorialSteps.GameVictoryBlend1;
						break;
				}
			}
			else
			{
				Step = GetNextStep();

				// Only the normal path logs the new step.
				Millipede.Core.Logger.Verbose("BlenderTutorial", "{0}", this.Step);
			}
		}

		public bool ShouldHideStep()
		{
			switch (Step)
			{
				case BlenderTutorialSteps.DismissIntro:
				case BlenderTutorialSteps.DismissBlend:
				case BlenderTutorialSteps.GameVictoryBlendDismiss:
					return true;
			}
			return false;
		}
	}
}
