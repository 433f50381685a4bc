/*
 * Vibrates the device for a given time. It fetches the system vibrator on each call and disposes
 * it afterwards. When there is no vibrator or the call throws, it writes a console message and
 * returns without vibrating.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;

using FreeTheFruit.Core;

namespace FreeTheFruit.Droid
{
    public class VibrateService : IVibrate
    {
        public VibrateService()
        {
        }

        public void Vibrate(int milliseconds = 500)
        {
            using (var vibrator = (Vibrator)Application.Context.GetSystemService(Context.VibratorService))
            {
                // HasVibrator only exists from API 11, so older devices skip this check.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Honeycomb && !vibrator.HasVibrator)
                {
                    Console.WriteLine("Android device does not have vibrator.");
                    return;
                }

                // A negative duration is clamped to zero, so -100 vibrates for 0 ms.
                if (milliseconds < 0)
                    milliseconds = 0;

                try
                {
                    // Incase they do not have the VIBRATE permission set
                    vibrator.Vibrate(milliseconds);
                }
                catch (Exception)
                {
                    Console.WriteLine("Unable to vibrate Android device, ensure VIBRATE permission is set.");
                }
            }
        }
    }
}
