// Stand-in for the Facebook SDK binding's Xamarin.Facebook.Login and .Login.Widget: a login signs in the user the launcher names.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Util;
using Android.Widget;

namespace Xamarin.Facebook.Login
{
    public enum LoginBehavior
    {
        NativeWithFallback
    }

    public class LoginResult : Java.Lang.Object
    {
        internal LoginResult()
        {
        }
    }

    public class LoginManager
    {
        /// <summary>The SDK's request code for login results.</summary>
        const int LoginRequestCode = 64206;

        static string nextLogin;
        string pendingName;
        IList<string> pendingPermissions;

        public static LoginManager Instance { get; } = new LoginManager();

        /// <summary>For the launcher: the user the next login signs in; null cancels it. Used up by that login.</summary>
        public static void SetNextLogin(string name) => nextLogin = name;

        public void RegisterCallback(ICallbackManager callbackManager, IFacebookCallback callback)
        {
            ((CallbackManager)callbackManager).Handlers[LoginRequestCode] = resultCode => Finish(resultCode, callback);
        }

        /// <summary>There is no login activity: its result goes straight back to the fragment, which forwards it to its callback manager.</summary>
        internal void LogIn(Fragment fragment, IList<string> permissions)
        {
            pendingName = nextLogin;
            pendingPermissions = permissions;
            nextLogin = null;
            Console.WriteLine("[Facebook] Login " + (pendingName ?? "cancelled"));
            fragment.OnActivityResult(LoginRequestCode, pendingName == null ? Result.Canceled : Result.Ok, null);
        }

        bool Finish(int resultCode, IFacebookCallback callback)
        {
            if (resultCode != (int)Result.Ok || pendingName == null)
            {
                callback.OnCancel();
                return true;
            }
            var token = new AccessToken(pendingName, pendingPermissions);
            AccessToken.CurrentAccessToken = token;
            callback.OnSuccess(new LoginResult());
            Profile.CurrentProfile = token.User;
            return true;
        }
    }
}

namespace Xamarin.Facebook.Login.Widget
{
    public class LoginButton : Button
    {
        string[] permissions = new string[0];
        Fragment fragment;

        public LoginButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Click += (sender, e) => LoginManager.Instance.LogIn(fragment, permissions);
        }

        public LoginBehavior LoginBehavior { get; set; }

        public void SetReadPermissions(params string[] permissions) => this.permissions = permissions;

        public void SetFragment(Fragment fragment) => this.fragment = fragment;
    }
}
