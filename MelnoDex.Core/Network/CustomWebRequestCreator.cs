/*
 * Creates HTTP requests on the client HTTP stack after checking the URI against an ordered list of
 * rewrite rules. The first matching rule can replace the address, either by regex substitution or
 * wholesale. A relative result is resolved against the application's host source. The same rule
 * can also attach Basic credentials. The static constructor builds one shared instance, exposed as
 * Instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Net.Browser;
using System.Text.RegularExpressions;
using System.Windows;
using System.IO;


namespace MelnoDex.Core.Network
{
    public class CustomWebRequestCreator : IWebRequestCreate
    {
        /// <summary>
        /// Rewrite rules are checked in list order, and only the first match applies.
        /// </summary>
        private List<Request> requests;

        static CustomWebRequestCreator()
        {
            Instance = new CustomWebRequestCreator();
        }

        public CustomWebRequestCreator()
        {
            this.requests = new List<Request>();
        }

        public static CustomWebRequestCreator Instance { get; private set; }

        public WebRequest Create(Uri uri)
        {
            Uri requestUri = uri;
            string stringUri = uri.ToString();
            var match = this.GetMatchRewrite(stringUri);
            if (match != null)
            {
                // A matching rule with an empty ReplaceUrl keeps the original address but still
                // supplies its credentials below.
                if (!string.IsNullOrEmpty(match.ReplaceUrl))
                {
                    if (match.IsRegex)
                    {
                        stringUri = Regex.Replace(
                            stringUri,
                            match.MatchUrl,
                            match.ReplaceUrl,
                            RegexOptions.CultureInvariant | RegexOptions.Singleline);
                    }
                    else
                    {
                        // Plain rules replace the whole URI, since they only match when the whole
                        // URI is equal.
                        stringUri = match.ReplaceUrl;
                    }
                    requestUri = new Uri(stringUri, UriKind.RelativeOrAbsolute);
                    // A relative result such as "media/clip.ism" is resolved against the address
                    // the application was loaded from.
                    if (!requestUri.IsAbsoluteUri)
                    {
                        requestUri = new Uri(Application.Current.Host.Source, stringUri);
                    }
                }
            }

            var request = (WebRequestCreator.ClientHttp.Create(requestUri) as HttpWebRequest);

            if (match != null)
            {
                if (match.Login != null)
                {
                    // Sets explicit credentials for the Basic scheme. Turning off default
                    // credentials keeps these from being overridden.
                    request.Credentials = new NetworkCredential(match.Login, match.Password).GetCredential(requestUri, "Basic");
                    request.UseDefaultCredentials = false;
                    if (match.ForceBasicAuth)
                    {
                        // Also writes the Authorization header directly: "login:password" as UTF-8
                        // bytes, then Base64. This sends the credentials with the request itself.
                        byte[] credentialBuffer = Encoding.UTF8.GetBytes(match.Login + ":" + match.Password);
                        request.Headers["Authorization"] = "Basic " + Convert.ToBase64String(credentialBuffer);
                    }
                }
            }

            return request;
        }

        /// <summary>
        /// Regex rules match anywhere in the URI, while plain rules need the entire URI equal,
        /// ignoring case. Returns null when no rule matches.
        /// </summary>
        public Request GetMatchRewrite(string stringUri)
        {
            return this.requests.FirstOrDefault(
                r => (r.IsRegex
                    && Regex.IsMatch(
                        stringUri,
                        r.MatchUrl,
                        RegexOptions.CultureInvariant | RegexOptions.Singleline)) ||
                     (!r.IsRegex
                      && StringComparer.OrdinalIgnoreCase.Compare(r.MatchUrl, stringUri) == 0));
        }
    }
}
