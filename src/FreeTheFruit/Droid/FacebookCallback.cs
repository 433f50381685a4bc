/*
 * Adapts the SDK's IFacebookCallback to three settable delegates so callers can pass lambdas; an
 * unset delegate turns its event into a no-op.
 */
using Xamarin.Facebook;

using Android.Runtime;

using System;

namespace FreeTheFruit.Droid
{
    public class FacebookCallback<TResult> : Java.Lang.Object, IFacebookCallback where TResult : Java.Lang.Object
    {
        public Action<TResult> HandleSuccess { get; set; }
        public Action HandleCancel { get; set; }
        public Action<FacebookException> HandleError { get; set; }

        public void OnCancel()
        {
            var c = HandleCancel;
            if (c != null)
                c();
        }

        public void OnError(FacebookException error)
        {
            var c = HandleError;
            if (c != null)
                c(error);
        }

        /// <summary>
        /// JavaCast converts the raw Java result to TResult before the handler sees it.
        /// </summary>
        public void OnSuccess(Java.Lang.Object result)
        {
            var c = HandleSuccess;
            if (c != null)
                c(result.JavaCast<TResult>());
        }
    }
}
