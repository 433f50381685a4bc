/*
 * Builds API URLs under a configured base, attaches the stored user token as the Authorization
 * header, and reads response bodies as JSON. Configure must run first, because BaseUri is null
 * until then.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Flurl;
using Flurl.Http;
using Millipede.Core;
using Newtonsoft.Json;

namespace FreeTheFruit.Core
{
    public static class Api
    {
        public static Uri BaseUri { get; private set; }

        public static void Configure(string scheme, string host, int portNumber)
        {
            var b = new UriBuilder(scheme, host, portNumber);
            BaseUri = b.Uri;
        }

        public static Url Url(string segment)
        {
            // For a root base, AbsoluteUri ends in a slash, so segment "x" yields "<base>api/x".
            return string.Format("{0}api/{1}", BaseUri.AbsoluteUri, segment);
        }

        public static IFlurlRequest UrlWithToken(string segment)
        {
            return UrlWithToken(Url(segment));
        }

        public static IFlurlRequest UrlWithToken(string segmentFormat, params object[] args)
        {
            // The formatted text goes through the string overload, so it also receives the api
            // prefix.
            return UrlWithToken(string.Format(segmentFormat, args));
        }

        public static IFlurlRequest UrlWithToken(this Url url)
        {
            return url.WithHeader("Authorization", AppSettings.UserToken);
        }

        public static async Task<T> DeserializeJson<T>(this HttpResponseMessage response)
        {
            try
            {
                var json = await response.Content.ReadAsStringAsync();

                // An empty body, "[]" or one starting with "<html>" gives default(T) unlogged;
                // read or parse errors are tracked and also give default(T), so callers must
                // handle a null or default result.
                if (!string.IsNullOrEmpty(json) && json != "[]" && !json.StartsWith("<html>"))
                {
                    Logger.Verbose("Api.DeserializeJson", "JSON:{0}", json);

                    return JsonConvert.DeserializeObject<T>(json);
                }
            }
            catch (Exception ex)
            {
                Analytics.Instance.TrackError(ex);
            }

            return default(T);
        }
    }
}
