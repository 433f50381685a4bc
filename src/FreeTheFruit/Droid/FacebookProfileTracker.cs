/*
 * Exposes profile changes as a settable delegate that gets only the new profile (p1), which can be
 * null, and ignores the old one.
 */
using System;
using Xamarin.Facebook;

namespace FreeTheFruit.Droid
{
    public class FacebookProfileTracker : ProfileTracker
    {
        public Action<Profile> HandleProfileChanged { get; set; }

        protected override void OnCurrentProfileChanged(Profile p0, Profile p1)
        {
            var c = HandleProfileChanged;
            if (c != null)
                c(p1);
        }
    }
}
