/*
 * Root app node that owns the parallax background and the single current scene, routes screen
 * changes and plays music. Prepare registers libraries and audio, then one frame later runs
 * Activate, which validates settings, checks the campaign, logs in, loads data and finally checks
 * the app version. Begin adds the background, opens the Home screen, starts music and sends push
 * tags. Scene screens are swapped through a coroutine one frame after the request, while other
 * screens are handed to the IAppScreenCoordinator.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Millipede.Core;

namespace FreeTheFruit.Core
{
    public class FreeTheFruitApp : FreeTheFruitAppNode
    {
        /// <summary>
        /// When true, PlayMusic and PlayBossBattleMusic only clear the music group and return;
        /// PlayIncidentalMusic does not check it.
        /// </summary>
        private static readonly bool DisableBackgroundMusic = false;

        private readonly ILogger logger;

        private ParallaxBackgroundLayer backgroundLayer;

        /// <summary>
        /// The one scene attached to the app; setNewScene removes it before attaching the next.
        /// </summary>
        private FreeTheFruitAppNode currentScene;

        public FreeTheFruitApp()
        {
            this.logger = new Logger("FreeTheFruitApp", Logger.Levels.All);

            // Resolved in the constructor, so IoC must already have a PlayerViewModel registered
            // when the app is created.
            this.PlayerModel = IoC.Resolve<PlayerViewModel>();
        }

        public StagesData StagesData { get; private set; }

        public PlayerViewModel PlayerModel { get; private set; }

        /// <summary>
        /// Set by CheckCampaignStatus, and left null when the campaign lookup returned null.
        /// </summary>
        public CampaignStatus CampaignStatus { get; protected set; }

        public override void Begin()
        {
            this.logger.V("#Begin");

            // The background is added before JumpToScreen schedules the first scene, so its view
            // is already a child when scene views are added after it.
            this.backgroundLayer = new ParallaxBackgroundLayer(this.Screen);
            this.Add(this.backgroundLayer);
            this.View.AddChild(this.backgroundLayer.View);

            // Accelerometer events go straight to the layer's OnMotion.
            this.EventHandler.Listen<AccelerometerData>("ACCELEROMETER_CHANGED", this.backgroundLayer.OnMotion);

            // Besides scheduling the TitleScene, this also schedules enabling the parallax half a
            // second later.
            this.JumpToScreen(AppScreens.Home);

            this.PlayMusic();

            // OneSignal Send Tags
            var hasBlendedFruit = AppSettings.LastBlendedDate.Year > 1;
            // The line above treats a LastBlendedDate in year 1, the DateTime default, as never
            // blended; fbLoggedIn is true for any non-empty FacebookID.
            var fbLoggedIn = !string.IsNullOrEmpty(AppSettings.FacebookID);
            var fruitToBlend = AppSettings.RescuedFruit;
            var segmentNumber = AppSettings.SegmentNumber;

            // A segment of 0 means none is assigned yet; the random value from
            // MilliMath.RandomInt(1, 11) is saved so later launches send the same segment.
            if (segmentNumber == 0)
            {
                segmentNumber = MilliMath.RandomInt(1, 11);
                AppSettings.SegmentNumber = segmentNumber;
            }

            // bool.ToString gives "True" or "False", so ToLower sends "true" or "false" as the tag
            // values.
            Com.OneSignal.OneSignal.SendTags(new Dictionary<string, string>
                                               {
                                                   { "hasBlendedFruit", hasBlendedFruit.ToString().ToLower() },
                                                   { "fbLoggedIn", fbLoggedIn.ToString().ToLower() },
                                                   { "fruitToBlend", fruitToBlend.ToString().ToLower() },
                                                   { "segmentNumber", segmentNumber.ToString() },
                                               });
        }

        /// <summary>
        /// Called only from Activate, after campaign check and login; leaderboard is initialised
        /// before coupons.
        /// </summary>
        private void LoadData()
        {
            var leaderboardModel = IoC.Resolve<LeaderboardViewModel>();
            leaderboardModel.Init();

            var couponsModel = IoC.Resolve<CouponWalletViewModel>();
            couponsModel.Init();

            var unlockCodeModel = IoC.Resolve<UnlockCodeViewModel>();
            unlockCodeModel.Init();
        }

        public void SetScene(FreeTheFruitAppNode scene)
        {
            // The swap is not immediate: it runs inside a coroutine, so currentScene still holds
            // the old scene when this returns.
            this.AddCoroutine(this.setNewScene(scene));
        }

        private IEnumerator<IYield> setNewScene(FreeTheFruitAppNode scene)
        {
            // Waiting one frame moves the swap out of the caller's code, for example a scene
            // asking to replace itself.
            yield return Coroutine.YieldOneFrame;

            if (this.currentScene != null)
            {
                // The old scene is removed and cleared before the new one is attached, so at most
                // one scene is current.
                this.Remove(this.currentScene, true);
                this.currentScene = null;
            }

            // Passing null leaves the app with no scene.
            if (scene != null)
            {
                this.currentScene = scene;
                this.Add(this.currentScene);
                // The new scene is added, prepared, given its view, and only then begun, so Begin
                // can rely on Prepare and on its view being attached.
                this.currentScene.Prepare();
                this.View.AddChild(this.currentScene.View);
                this.currentScene.Begin();
            }
        }

        /// <summary>
        /// Scene screens go through SetScene and ignore data; the coordinator screens receive data.
        /// An enum value not listed only affects the parallax toggle below.
        /// </summary>
        public void JumpToScreen(AppScreens screen, AppScreenData data = null)
        {
            this.logger.V("#JumpToScreen", screen.ToString());

            switch (screen)
            {
                // None swaps in an empty base node rather than clearing the scene.
                case AppScreens.None:
                    this.SetScene(new FreeTheFruitAppNode());
                    break;
                case AppScreens.Home:
                    this.SetScene(new TitleScene());
                    break;
                case AppScreens.ComicIntro:
                    AppSettings.LastSeenBlendingFruit = false;
                    this.SetScene(new ComicScene());
                    break;
                case AppScreens.LevelIntro:
                    AppSettings.LastSeenBlendingFruit = false;
                    // PlayCounter rises on every LevelIntro jump, including replays.
                    AppSettings.PlayCounter++;
                    this.SetScene(new MapScene());
                    break;
                case AppScreens.BossIntro:
                    this.SetScene(new BossIntroScene());
                    break;
                case AppScreens.GameVictory:
                    this.SetScene(new GameVictoryScene());
                    break;
                case AppScreens.Round1Walkthrough:
                    this.SetScene(new GameWalkthrough(false));
                    break;
                case AppScreens.BossBattleWalkthrough:
                    this.SetScene(new GameWalkthrough(true));
                    break;

                // Pause falls through to the coordinator branch with the screens below.
                case AppScreens.Pause:
                    // fallback on the navigator
                case AppScreens.Coupons:
                case AppScreens.Leaderboard:
                case AppScreens.Terms:
                case AppScreens.UnlockCode:
                case AppScreens.CouponWinner:
                case AppScreens.CouponFruitMessage:
                case AppScreens.BlenderTutorial:
                    IoC.Resolve<IAppScreenCoordinator>().JumpToScreen(screen, data);
                    break;
            }

            // Runs for every screen, coordinator ones included, so any screen other than Home
            // turns the parallax off.
            this.ToggleBackgroundParallax(screen);
        }

        private void ToggleBackgroundParallax(AppScreens screen)
        {
            if (this.backgroundLayer == null)
            {
                return;
            }

            var isHome = screen == AppScreens.Home;

            // 0.5s delay before enabling the parallax
            if (isHome)
            {
                // The enable is delayed by SecondsToFrames(0.5f) frames, for example 30 frames at
                // 60 frames per second.
                this.Dispatch.InFrames(this.SecondsToFrames(0.5f), () => this.backgroundLayer.Enabled = true);
            }
            else
            {
                this.backgroundLayer.Enabled = false;
            }
        }

        /// <summary>
        /// Only re-enabling restarts the default track; disabling just flips the engine flag.
        /// </summary>
        public void ToggleSound()
        {
            Analytics.Instance.TrackEvent("home", "toggle_audio");

            this.audioEngine.Enabled = !this.audioEngine.Enabled;

            if (this.audioEngine.Enabled)
            {
                this.PlayMusic();
            }
        }

        public void PlayMusic()
        {
            // Clearing the music group first keeps only one music track playing, and it happens
            // even when background music is disabled.
            this.audioEngine.ClearGroup("music");

            if (DisableBackgroundMusic)
            {
                return;
            }

            this.PlaySFX("BOOST_FTF_MUS_Background_LOOP" + '\uFEFF' + "_01");
        }

        public void PlayBossBattleMusic()
        {
            this.audioEngine.ClearGroup("music");

            if (DisableBackgroundMusic)
            {
                return;
            }

            this.PlaySFX("BOOST_FTF_MUS_BossBattle_LOOP");
        }

        public void PlayIncidentalMusic(string file, bool playDefaultMusicOnComplete)
        {
            this.audioEngine.ClearGroup("music");
            // The PlaySFX result is treated as a length in seconds at 60 frames each, plus 60
            // frames: a 2.5 second clip gives 150 + 60 = 210 frames before PlayMusic.
            var len = this.PlaySFX(file);

            if (playDefaultMusicOnComplete)
            {
                this.Dispatch.InFrames((int)(len * 60) + 60, this.PlayMusic);
            }
        }

        /// <summary>
        /// The preparing block runs from Prepare; an exception in any step skips the remaining
        /// steps and is tracked, but the version check below always runs.
        /// </summary>
        public async Task Activate(bool preparing = false)
        {
            if (preparing)
            {
                try
                {
                    AppSettings.Validate();

                    await this.CheckCampaignStatus();

                    await this.Login();

                    this.LoadData();
                }
                catch (Exception ex)
                {
                    Analytics.Instance.TrackError(ex);
                }
            }

            // check the app version to see if an update is needed
            try
            {
                var needsUpdate = await this.PlayerModel.ShowVersionAlert();
                if (needsUpdate)
                {
                    var coordinator = IoC.Resolve<IAppScreenCoordinator>();
                    var shouldUpdateNow = await coordinator.ShowAlert("Fresh is best!", "Get with the times & update to the newest version of Free The Fruit.", "OK", "Maybe later");
                    // The store link is opened only when the alert result is true.
                    if (shouldUpdateNow)
                    {
                        coordinator.OpenUrl(AppContent.GooglePlayStoreLink);
                    }
                }
            }
            catch (Exception ex)
            {
                Analytics.Instance.TrackError(ex);
            }
        }

        private async Task Login()
        {
            // When CheckToken returns true nothing else happens; when false, Status picks login or
            // registration, and any other status does nothing.
            var shouldLogIn = await this.PlayerModel.CheckToken();
            if (!shouldLogIn)
            {
                if (this.PlayerModel.Status == PlayerStatus.Registered)
                {
                    // log in
                    await this.PlayerModel.Login(null);
                }
                else if (this.PlayerModel.Status == PlayerStatus.Registering)
                {
                    // register
                    await this.PlayerModel.Register();
                }
            }
        }

        /// <summary>
        /// If the game should be closed, show an alert with the back end's msg
        /// </summary>
        public async Task<bool> CheckCampaignStatus(bool showAlert = false)
        {
            // The same LeaderboardViewModel that LoadData later initialises.
            var model = IoC.Resolve<LeaderboardViewModel>();
            this.logger.V("#CheckCampaignStatus", "showAlert {0}", showAlert);

            // A null status means the campaign lookup failed.
            var status = await model.Campaign(showAlert);
            if (status != null)
            {
                this.logger.V("#CheckCampaignStatus", "{0} {1} {2}", status.ServerTime, status.CampaignClosed, status.CouponsClosed);
            }

            // show alert if init failed
            if (showAlert)
            {
                var coordinator = IoC.Resolve<IAppScreenCoordinator>();
                if (status == null)
                {
                    await coordinator.ShowAlert("Connection error", "Please check your internet connection.", "OK", null);
                }
            }

            // Assigned even when null, replacing any earlier status.
            this.CampaignStatus = status;

            return status != null;
        }

        public override void Prepare()
        {
            // Base preparation runs before this node's own requirements are registered.
            base.Prepare();

            this.logger.V("#Prepare");

            // Common 2D library
            this.RequireLibrary("ui", string.Empty, true, true);

            // Common sounds
            this.RequireSFXPrefix("BOOST_FTF_SFX_Global", 1);

            // Background Music
            this.RequireAudio("BOOST_FTF_MUS_Background_LOOP" + '\uFEFF' + "_01", "music", AudioPlayMode.Loop, 1);
            // Both looping tracks join the music group that every Play*Music method clears; the
            // remaining four are registered without a play mode.
            this.RequireAudio("BOOST_FTF_MUS_BossBattle_LOOP", "music", AudioPlayMode.Loop, 1);
            this.RequireAudio("BOOST_FTF_MUS_DramaticBossScreen_opt2", "music");
            this.RequireAudio("BOOST_FTF_MUS_Fail", "music");
            this.RequireAudio("BOOST_FTF_MUS_Success", "music");
            this.RequireAudio("BOOST_FTF_SFX_RALVINOR_Success_EndSeq", "music");

            // StagesData stays null until Prepare runs.
            this.StagesData = new StagesData();

            // Activate is deferred one frame after Prepare; its own try blocks catch the errors it
            // raises.
            this.Dispatch.InFrames(1, async () => await this.Activate(true));
        }
    }
}
