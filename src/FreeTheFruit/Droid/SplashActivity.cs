/*
 * Shows a full-screen splash layout without a title bar, opens the main activity after three
 * seconds and closes itself three seconds after that.
 */
using System.Timers;
using Android.App;
using Android.OS;
using System.Threading.Tasks;
using Android.Content;
using Android.Views;

namespace FreeTheFruit.Droid
{
    [Activity(Label = "FreeTheFruit", MainLauncher = true, Icon = "@mipmap/icon", ConfigurationChanges = Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Theme = "@style/AppTheme", HardwareAccelerated = false)]
    public class SplashActivity : Activity
    {
        bool mainActivityStarted;

        public SplashActivity()
        {
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Window features have to be requested before SetContentView, so this comes first.
            RequestWindowFeature(WindowFeatures.NoTitle);
            
            this.SetFullScreenImmersive();

            SetContentView(Resource.Layout.splash);
        }

        protected async override void OnStart()
        {
            base.OnStart();

            // OnStart runs again each time the splash comes back to the front; the main activity
            // is opened once.
            if (mainActivityStarted)
            {
                return;
            }
            mainActivityStarted = true;

            await Task.Delay(3000);

            // start the main activity
            var intent = new Intent(this, typeof(MainActivity));
            StartActivity(intent);

            // The second wait keeps the splash in place behind the new activity for another three
            // seconds; Finish then removes it so Back does not return to it.
            await Task.Delay(3000);

            Finish();
        }
    }
}
