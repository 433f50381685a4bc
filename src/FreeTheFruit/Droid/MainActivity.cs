/*
 * Runs the game's single Android activity: on creation it registers services, view models and
 * itself in the TinyIoC container, builds the OpenGL surface view and hooks its callbacks. The
 * render callback drives the game loop. It drains queued render-thread actions on every frame, and
 * runs events, animation and app updates only while the isPaused flag is clear. Overlay screens
 * are pushed as fragments over the GL view after the game is paused, and the back key resumes the
 * game and pops them. Lifecycle methods pause and resume audio and the GL view, and add or remove
 * the certificate validation callback.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Runtime;
using Android.Opengl;
using Android.Views.InputMethods;

using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

using TinyIoC;
using Com.OneSignal;

using TK421;

using Xamarin.Facebook;
using Xamarin.Facebook.AppEvents;

using Millipede;
using Millipede.Core;
using Millipede.Droid;

using FreeTheFruit.Core;


namespace FreeTheFruit.Droid
{
    /// <summary>
    /// Locked to portrait, and the listed configuration changes are handled by the activity itself
    /// instead of recreating it, so the GL surface and game state survive keyboard and rotation
    /// events.
    /// </summary>
    [Activity(
           Label = "FreeTheFruit",
           MainLauncher = false,
           Icon = "@mipmap/icon",
           ConfigurationChanges = ConfigChanges.KeyboardHidden | ConfigChanges.Orientation | ConfigChanges.ScreenSize,
           ScreenOrientation = ScreenOrientation.Portrait,
           Theme ="@style/AppTheme",
           HardwareAccelerated = false
    )]
    public class MainActivity : Activity, IAppInterface, IAppScreenCoordinator, IRenderingThreadActionQueue
    {
        private const string Tag = "MainActivity";
        private readonly Logger logger = new Logger("MainActivity", Logger.Levels.Verbose);

        private FreeTheFruitApp freeTheFruitApp = null;
        private TK421GLSurfaceView tk421GLSurfaceView = null;
        private TK421Commander graphicsEngine;
        private Accelerometer accelerometer;
        private Orientation orientation;

        /// <summary>
        /// Frame-counted action queues drained from View_OnRender: appRenderFrameDelay on every
        /// frame, activityRenderFrameDelay only on unpaused frames.
        /// </summary>
        private FrameDispatch activityRenderFrameDelay;
        private FrameDispatch appRenderFrameDelay;
        private FrameDispatch appUIFrameDelay;

        /// <summary>
        /// Thread ids used to decide whether an action may run inline; renderingThreadID is
        /// refreshed on each render call.
        /// </summary>
        private Int32 renderingThreadID;
        private Int32 uiThreadID;

        /// <summary>
        /// Set by Pause and cleared by Resume; while set, View_OnRender skips events, animation and
        /// app updates and returns false.
        /// </summary>
        private Boolean isPaused = false;

        public const String InsightsApiKey = "YOUR_INSIGHTS_API_KEY";
        public const string FacebookAppId = "YOUR_FACEBOOK_APP_ID";

        /// <summary>
        /// Flips on each unpaused frame, so graphicsEngine.UpdateAnimation runs on every second
        /// frame.
        /// </summary>
        private Boolean updateAnimation = false;




        public MainActivity ()
            : base()
        {
        }

        public MainActivity(System.IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Window features must be requested before SetContentView.
            this.RequestWindowFeature(WindowFeatures.NoTitle);
            this.SetFullScreenImmersive();

            Logger.Debug(Tag, "OnCreate");

            // Configure creates tk421GLSurfaceView, so it has to run before SetContentView below.
            this.Configure();

            // Call OneSignal.Init when you application starts
            OneSignal.Init();

            SetContentView(tk421GLSurfaceView);
        }

        private void Configure()
        {
            FacebookSdk.SdkInitialize(ApplicationContext); // Initialize sdk

            // Register this MainActivity in the IoC container
            var ioc = TinyIoCContainer.Current;

            // Save core interfaces
            ioc.Register<IAppInterface>(this);
            ioc.Register<IAppScreenCoordinator>(this);
            ioc.Register<IRenderingThreadActionQueue>(this);
            ioc.Register<IAnalyticsService>(new GoogleAnalyticsService("YOUR_GA_TRACKING_ID"));

            // Save Android hardware services
            ioc.Register<ILogger, Logger>();
            ioc.Register<IDeviceIdService, DeviceIdService>();
            ioc.Register<IVibrate, VibrateService>();

            var tk421ResourceLoader = new TK421ResourceLoader();
            ioc.Register<ITK421ResourceLoader>(tk421ResourceLoader);

            var audioEngine = new AudioEngine(tk421ResourceLoader);
            ioc.Register<IAudioEngine>(audioEngine);
            // Also registered by its concrete type, which is the type OnPause and OnResume resolve
            // to pause and resume audio output.
            ioc.Register<AudioEngine>(audioEngine);

            // Settings
            IUserSettings userSettings = new UserSettings();
            ioc.Register<IUserSettings>(userSettings);

            ioc.Register<ICacheDataProvider, FileCacheDataProvider>();
            ioc.Register<ICacheDirectoryManager, CacheDirectoryManager>();

            // View Models
            ioc.Register<PlayerViewModel, PlayerViewModel>().AsSingleton();
            ioc.Register<CouponWalletViewModel, CouponWalletViewModel>().AsSingleton();
            ioc.Register<LeaderboardViewModel, LeaderboardViewModel>().AsSingleton();
            ioc.Register<UnlockCodeViewModel, UnlockCodeViewModel>().AsSingleton();
            ioc.Register<BlenderTutorialViewModel, BlenderTutorialViewModel>().AsSingleton();


            // Configure FreeTheFruit.Core.Api
            // FREETHEFRUIT_API (e.g. http://127.0.0.1:5080), when set, replaces scheme, host and port.
            var apiSetting = System.Environment.GetEnvironmentVariable("FREETHEFRUIT_API");
            if (apiSetting == null)
            {
                Api.Configure("https", "api.fruitgame.example", 443);
            }
            else
            {
                var apiUri = new System.Uri(apiSetting);
                Api.Configure(apiUri.Scheme, apiUri.Host, apiUri.Port);
            }

            // Setup GLSurfaceView and Commander
            tk421GLSurfaceView = new TK421GLSurfaceView(Android.App.Application.Context);
            // View_OnRender records whichever thread calls it as the rendering thread, and its
            // return value decides per frame whether buffers are swapped.
            tk421GLSurfaceView.OnCreated = View_OnCreated;
            tk421GLSurfaceView.OnCommanderCreated = View_OnCommanderCreated;
            tk421GLSurfaceView.OnRender = View_OnRender;

            accelerometer = new Accelerometer();
            orientation = new Orientation();


            // -1 matches no managed thread id, so OnTheRenderingThread queues every action until
            // the first frame records the real id.
            uiThreadID = -1;
            renderingThreadID = -1;

            // Setup FramDelays for the Rendering Thread
            activityRenderFrameDelay = new FrameDispatch();
            appRenderFrameDelay = new FrameDispatch();
            appUIFrameDelay = new FrameDispatch();

            // Setup Button System
            Millipede.Core.Button.ConfigureButtons(
                (Action action) =>
                {
                    // Button pressed
                    appRenderFrameDelay.InFrames(2, action, null);
                },
                "BOOST_FTF_SFX_Global_Button", String.Empty);  // Default Button Sfx

            // Allow AnimatedDisplayObject's to fire single frame named audio sfx
            AnimatedDisplayObject.ConfigureSFX(
                (String sfx, Single volume, Single pan) =>
                {
                    audioEngine.Play(sfx, volume, pan, false);
                });

            // Initialize Custom Fonts (and FontAwesome)
            Fonts.Configure(Android.App.Application.Context.Assets);
        }

        protected override void OnStart()
        {
            base.OnStart();

            Logger.Debug(Tag, "OnStart");
        }

        /// <summary>
        /// Back is handled only when an overlay fragment is on the back stack: the game resumes and
        /// the base class pops the fragment; with an empty stack the press is ignored, so back does
        /// not close the activity.
        /// </summary>
        public override void OnBackPressed()
        {
            Logger.Debug(Tag, "OnBackPressed");

            // Force app to resume
            if (FragmentManager.BackStackEntryCount > 0)
            {
                this.Resume();

                base.OnBackPressed();
            }
        }

        protected override void OnPause()
        {
            base.OnPause();

            AppEventsLogger.DeactivateApp(this);

            // Removing the callback here pairs with the add in OnResume, so each pause/resume
            // cycle leaves a single subscription.
            this.DisableSSLPinning();

            logger.V("#OnSleep", "Sleeping...");

            IoC.Resolve<AudioEngine>().PauseOutput();

            if (tk421GLSurfaceView != null)
            {
                tk421GLSurfaceView.OnPause();
            }
        }

        protected override async void OnResume()
        {
            base.OnResume();

            AppEventsLogger.ActivateApp(this);

            this.EnableSSLPinning();

            // If the game was paused when the activity went away, it is unpaused briefly so the
            // render loop draws and swaps frames. It is paused again after 32 ms, about two frames
            // at 60 fps.
            var unpause = isPaused;
            if (unpause)
            {
                this.Resume();
            }

            this.SetFullScreenImmersive();

            if (tk421GLSurfaceView != null)
            {
                tk421GLSurfaceView.OnResume();
            }

            IoC.Resolve<AudioEngine>().ResumeOutput();

            if (unpause)
            {
                await Task.Delay(32);

                // Pause game after 2 frame delay
                this.Pause();
            }

            // Skipped while the commander callback has not yet created the app.
            if (freeTheFruitApp != null)
            {
                await freeTheFruitApp.Activate(false);
            }
        }

        #region Register TK421 Handlers
        private void View_OnCreated()
        {
            logger.V("View_OnCreated", "Created...");

            // Configure screen Fit and Safe Margins
            int screenWidth = TK421GLSurfaceView.ViewWidth;
            int screenHeight = TK421GLSurfaceView.ViewHeight;
            // The game is laid out against a 375x667 reference size fitted vertically to the real
            // view, and the result is registered for later resolution.
            ScreenFit screenFit = ScreenFit.FitToScreen(375, 667, screenWidth, screenHeight, ScreenFit.ScreenFitStrategy.FitVertically);
            IoC.RegisterSingleton(screenFit);
        }


        private void View_OnCommanderCreated()
        {
            logger.V("View_OnCommanderCreated", "Created...");

            graphicsEngine = IoC.Resolve<TK421Commander>();

            freeTheFruitApp = new FreeTheFruitApp();
            IoC.RegisterSingleton<FreeTheFruitApp>(freeTheFruitApp);
            // Prepare runs before the app view joins the engine root, and Begin runs only after it
            // is attached.
            freeTheFruitApp.Prepare();

            graphicsEngine.Root.AddChild(freeTheFruitApp.View);

            freeTheFruitApp.Begin();
        }


        private Boolean View_OnRender()
        {
            logger.V("View_OnRender", "...");

            renderingThreadID = Thread.CurrentThread.ManagedThreadId;

            // Update Rendering ThreadAction Queue
            appRenderFrameDelay.Update();

            var shouldSwapBuffers = false;

            if (isPaused == false)
            {
                // Dispatch synchronous events
                EventDispatch.SharedInstance().DispatchDeferred();

                // Example: updateAnimation starts false, so frame 1 skips and sets it true, frame
                // 2 updates and sets it false, and so on.
                if (updateAnimation)
                {
                    graphicsEngine.UpdateAnimation();
                }

                updateAnimation = !updateAnimation;

                // Update activity frame delay
                activityRenderFrameDelay.Update();

                if (freeTheFruitApp != null)
                {
                    freeTheFruitApp.Update();
                }

                shouldSwapBuffers = true;
            }

            // False while paused, so the surface view is told not to swap and the last drawn frame
            // stays up.
            return shouldSwapBuffers;
        }
        #endregion

        public InterfaceOrient.Orientations CurrentOrientation
        {
            get
            {
                return InterfaceOrient.Orientations.Landscape;
            }
        }

        /// <summary>
        /// Both are idempotent and only flip the flag read by View_OnRender.
        /// </summary>
        public void Pause()
        {
            if (isPaused == false)
            {
                isPaused = true;
            }
        }

        public void Resume()
        {
            if (isPaused == true)
            {
                isPaused = false;
            }
        }

        #region IAppScreenCoordinator
        /// <summary>
        /// Every screen first pauses the game. Home resumes it and hands navigation to the app;
        /// each other case shows a fragment over the paused GL view until back resumes it. A value
        /// with no case leaves the game paused with nothing pushed.
        /// </summary>
        public void JumpToScreen(AppScreens screen, AppScreenData data = null)
        {
            this.Pause();

            switch (screen)
            {


            case AppScreens.Home:
                this.Resume();
    
                if(this.freeTheFruitApp != null)
                {
                    this.freeTheFruitApp.JumpToScreen(AppScreens.Home);
                }
                break;


            case AppScreens.Pause:
                PushFragment(PauseFragment.Create(data), TransitionType.SlideLeft);
                break;


            case AppScreens.Coupons:
                PushFragment(CouponWalletFragment.Create(), TransitionType.SlideLeft);
                break;


            case AppScreens.Leaderboard:
                PushFragment(LeaderboardFragment.Create(freeTheFruitApp.CampaignStatus), TransitionType.SlideLeft);
                break;


            case AppScreens.Terms:
                PushFragment(TermsFragment.Create(data), TransitionType.SlideUp);
                break;


            case AppScreens.UnlockCode:
                PushFragment(UnlockCodeFragment.Create(), TransitionType.SlideUp);
                break;


            case AppScreens.CouponWinner:
                PushFragment(CouponWinnerFragment.Create());
                break;


            case AppScreens.CouponFruitMessage:
                PushFragment(FruitBlendedFragment.Create());
                break;


            case AppScreens.BlenderTutorial:
                PushFragment(BlenderTutorialFragment.Create());
                break;
            }
        }


        private void PushFragment(Fragment fragment, TransitionType transition = TransitionType.None)
        {
            var transaction = FragmentManager.BeginTransaction();

            // The four animations are enter, exit, pop-enter and pop-exit; None and any other
            // value keep the default transition.
            switch(transition)
            {
                case TransitionType.SlideLeft:
                transaction.SetCustomAnimations(
                    Resource.Animation.slide_left, Resource.Animation.slide_right,
                    Resource.Animation.slide_left, Resource.Animation.slide_right);
                    break;

                case TransitionType.SlideUp:
                    transaction.SetCustomAnimations(
                        Resource.Animation.slide_up, Resource.Animation.slide_down,
                        Resource.Animation.slide_up, Resource.Animation.slide_down);
                    break;
            }
            
            // The fragment is added, not replaced, on top of the content root and recorded on the
            // back stack that OnBackPressed counts and pops.
            transaction.Add(Android.Resource.Id.Content, fragment)
                        .AddToBackStack("TAG")
                        .Commit();
        }
        #endregion

        /// <summary>
        /// The returned task completes when a button is tapped: true for accept, false for cancel.
        /// A cancel button exists only when the cancel text is non-empty; closing the alert with
        /// back or a tap outside it also gives false.
        /// </summary>
        public Task<Boolean> ShowAlert(String title, String message, String accept, String cancel)
        {
            var tcs = new TaskCompletionSource<bool>();

            this.OnTheUIThread(() =>
            {
                // Inside of here, you will be on the UI thread and able to edit
                //  UI widgets, etc.

                AlertDialog.Builder builder = new AlertDialog.Builder(this);

                builder.SetTitle(title);

                builder.SetMessage(message);

                builder.SetPositiveButton(accept, (sender, e) => {
                    tcs.SetResult(true);

                    // Re-applies the immersive flags once the dialog is answered.
                    this.SetFullScreenImmersive();                    
                });

                if (String.IsNullOrEmpty(cancel) == false)
                {
                    builder.SetNegativeButton(cancel, (sender, e) => {
                        tcs.SetResult(false);

                        this.SetFullScreenImmersive();
                    });
                }

                builder.Show().CancelEvent += (sender, e) => {
                    tcs.TrySetResult(false);

                    this.SetFullScreenImmersive();
                };
            });

            return tcs.Task;
        }

        /// <summary>
        /// Completes with the label of the tapped button, so callers compare it with the strings
        /// they passed in; two equal labels cannot be told apart. Closing the alert with back or
        /// a tap outside it gives the cancel label.
        /// </summary>
        public Task<String> ShowAlertYesNoCancel(String title, String message, String yes, String no, String cancel)
        {
            var tcs = new TaskCompletionSource<String>();

            this.OnTheUIThread(() => {
                // Inside of here, you will be on the UI thread and able to edit
                //  UI widgets, etc.
                AlertDialog.Builder builder = new AlertDialog.Builder(this);

                builder.SetTitle(title);

                builder.SetMessage(message);

                builder.SetPositiveButton(yes, (sender, e) => {
                    tcs.SetResult(yes);

                    this.SetFullScreenImmersive();
                });

                builder.SetNegativeButton(no, (sender, e) => {
                    tcs.SetResult(no);

                    this.SetFullScreenImmersive();
                });

                builder.SetNeutralButton(cancel, (sender, e) => {
                    tcs.SetResult(cancel);

                    this.SetFullScreenImmersive();
                });

                builder.Show().CancelEvent += (sender, e) => {
                    tcs.TrySetResult(cancel);

                    this.SetFullScreenImmersive();
                };
            });

            return tcs.Task;
        }

        public void OpenUrl(String url)
        {
            Android.Net.Uri uri = Android.Net.Uri.Parse(url);
            Intent intent = new Intent(Intent.ActionView, uri);
            this.StartActivity(intent);
        }

        public AppScreens CurrentScreen { get; set; }

        #region IRenderThreadActionQueue
        /// <summary>
        /// Runs inline when called on the thread that last rendered. Otherwise it waits one frame
        /// in appRenderFrameDelay, which View_OnRender drains even while paused.
        /// </summary>
        public void OnTheRenderingThread(Action doThis) 
        {
            if(Thread.CurrentThread.ManagedThreadId == renderingThreadID)
            {
                doThis.Invoke();
            }
            else
            {
                this.appRenderFrameDelay.InFrames(1, doThis, null);
            }
        }

        /// <summary>
        /// Runs inline only when the current thread id equals uiThreadID; otherwise the action goes
        /// through RunOnUiThread.
        /// </summary>
        public void OnTheUIThread(Action doThis) 
        {
            if (Thread.CurrentThread.ManagedThreadId == uiThreadID) 
            {
                doThis();
            }
            else
            {
                this.RunOnUiThread(doThis);
            }
        }
        #endregion


        /// <summary>
        /// Adds to the process-wide validation callback; each += adds another subscription, so
        /// calls must stay paired with DisableSSLPinning.
        /// </summary>
        public void EnableSSLPinning()
        {
            Logger.Verbose(Tag, "EnableSSLPinning ===== ===== ===== ===== ===== ");

            System.Net.ServicePointManager.ServerCertificateValidationCallback += ValidateCertificate;
        }

        public void DisableSSLPinning()
        {
            Logger.Verbose(Tag, "DisableSSLPinning ===== ===== ===== ===== ===== ");

            System.Net.ServicePointManager.ServerCertificateValidationCallback -= ValidateCertificate;
        }

        /// <summary>
        /// When the subject equals AppContent.CertificateSubjectName, the certificate passes only
        /// if its public key SHA-1 matches AppContent.CertificatePublicKeyHashString, whatever
        /// sslPolicyErrors says. Any other subject, or an empty configured name, falls back to the
        /// platform's result, and a null certificate fails.
        /// </summary>
        private bool ValidateCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate,
            System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            if (certificate == null)
            {
                return false;
            }

            var hash = GetPublicKeyHashString(certificate.GetPublicKey());

            Logger.Verbose(Tag, "ValidateCertificate ===== ===== ===== ===== ===== ");
            Logger.Verbose(Tag, "ValidateCertificate PublicKey -> SHA1={0}", hash);
            Logger.Verbose(Tag, "ValidateCertificate Subject -> {0}", certificate.Subject);

            if (String.IsNullOrEmpty(AppContent.CertificateSubjectName) == false &&
                AppContent.CertificateSubjectName == certificate.Subject)
            {
                if (String.IsNullOrEmpty(AppContent.CertificatePublicKeyHashString) == false &&
                    AppContent.CertificatePublicKeyHashString == hash)
                {
                    return true;
                }
            }
            else
            {
                // Certificate subject name doesn't match so we do not do public key check,
                // the standard certificate validation result applies instead
                return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
            }

            // Reached only when the subject matched but the configured hash was empty or
            // different.
            Logger.Verbose(Tag, "ValidateCertificate Certificate invalid!");

            return false;
        }

        /// <summary>
        /// Example: hash bytes 0x0A, 0xFF become "0A-FF" and then "0AFF"; a full SHA-1 gives 40
        /// uppercase hex characters, compared case-sensitively.
        /// </summary>
        private static String GetPublicKeyHashString(byte[] buffer)
        {
            // SHA1
            var algorithm = System.Security.Cryptography.SHA1.Create();
            byte[] hash = algorithm.ComputeHash(buffer);
            return BitConverter.ToString(hash).Replace("-", string.Empty);
        }
    }


    public static class ActivityExtensions
    {
        /// <summary>
        /// Fullscreen and HideNavigation hide the status and navigation bars; ImmersiveSticky lets
        /// a swipe show them briefly before they hide again.
        /// </summary>
        public static void SetFullScreenImmersive(this Activity activity)
        {
            activity.Window.DecorView.SystemUiVisibility = (StatusBarVisibility)(SystemUiFlags.Fullscreen
                                                                           | SystemUiFlags.HideNavigation
                                                                           | SystemUiFlags.ImmersiveSticky);
        }
    }
}
