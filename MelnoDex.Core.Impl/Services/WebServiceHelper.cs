/*
 * Static helpers that send a form-encoded POST or a GET to a host and return the response body as
 * an in-memory stream positioned at 0. Both entry points check their arguments the same way, build
 * the address with GetUri and encode the key/value pairs with GetParameters. The pairs become
 * either an "a=1&b=2" request body or "/a/1/b/2" path segments appended to the URI. Callers own
 * the returned stream and must dispose it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace MelnoDex.Core.Impl.Services
{
    public class WebServiceHelper
    {
        public static async Task<System.IO.Stream> ExecutePostRequest(string serviceHost, string operationPath, IEnumerable<KeyValuePair<string, string>> parameters, bool isSecure = true)
        {
            // Parameter and host verification
            if (parameters == null || !parameters.Any())
                throw new ArgumentException("parameters");

            if (string.IsNullOrEmpty(serviceHost))
                throw new ArgumentNullException("serviceHost");

            if (string.IsNullOrEmpty(operationPath))
                throw new ArgumentNullException("operationPath");

            // Create the request object
            var httpWebRequest = WebRequest.CreateHttp(GetUri(serviceHost, operationPath, true));
            // Each request gets a new, empty cookie container, so no cookies carry over between
            // calls.
            httpWebRequest.ContentType = "application/x-www-form-urlencoded";
            httpWebRequest.CookieContainer = new CookieContainer();
            httpWebRequest.Method = "POST";

            // Create the request stream
            using (var requestStream = await httpWebRequest.GetRequestStreamAsync())
            using (var writer = new StreamWriter(requestStream))
            {
                // write it to the requestStream
                writer.Write(GetParameters(parameters));
            }

            // Only an ArgumentNullException from GetResponseAsync becomes a null result; other
            // failures, such as a WebException for an error status, reach the caller.
            WebResponse webResponse;
            try
            {

                webResponse = await httpWebRequest.GetResponseAsync();
            }
            catch (ArgumentNullException)
            {
                webResponse = null;
            }

            if (webResponse == null)
                return null;

            using (var responseStream = webResponse.GetResponseStream())
            {
                // The body is copied into a MemoryStream so it stays readable after the response
                // stream is disposed at the end of this block.
                var result = new MemoryStream();
                await responseStream.CopyToAsync(result);

                // Reset position after the copy to ensure position is 0
                result.Position = 0;

                return result;
            }
        }

        public static async Task<Stream> ExecuteRESTRequest(string serviceHost, string operationPath, IEnumerable<KeyValuePair<string, string>> parameters, bool isSecure = true, int? port = null)
        {
            // Parameter and host verification
            if (parameters == null || !parameters.Any())
                throw new ArgumentException("parameters");

            if (string.IsNullOrEmpty(serviceHost))
                throw new ArgumentNullException("serviceHost");

            if (string.IsNullOrEmpty(operationPath))
                throw new ArgumentNullException("operationPath");

            // Create the request object
            var webClient = new WebClient();
            webClient.Encoding = System.Text.Encoding.UTF8;
            string uri = GetUri(serviceHost, operationPath, isSecure, port).ToString();
            uri += GetParameters(parameters, isRestCall: true);
            var result = await webClient.DownloadStringTaskAsync(new Uri(uri));


            return new MemoryStream(Encoding.UTF8.GetBytes(result));
        }

        /// <summary>
        /// Builds a form-encoded string with "&amp;" before every pair but the first, so (a, "1"),
        /// (b, "x y") gives a=1&amp;b=x%20y. Uri.EscapeDataString throws on a null key or value.
        /// </summary>
        private static string GetParameters(IEnumerable<KeyValuePair<string, string>> parameters)
        {
            StringBuilder sb = new StringBuilder();

            foreach (var param in parameters)
            {
                if (sb.Length > 0)
                    sb.Append("&");

                sb.Append(Uri.EscapeDataString(param.Key));
                sb.Append('=');
                sb.Append(Uri.EscapeDataString(param.Value));
            }

            return sb.ToString();
        }

        public static string GetParameters(IEnumerable<KeyValuePair<string, string>> parameters, bool isRestCall)
        {
            if (!isRestCall)
                return GetParameters(parameters);

            StringBuilder sb = new StringBuilder();
            foreach (var param in parameters)
            {
                sb.Append("/");
                sb.Append(Uri.EscapeDataString(param.Key));
                sb.Append("/");
                sb.Append(Uri.EscapeDataString(param.Value));
            }

            return sb.ToString();
        }

        public static Uri GetUri(string serviceHost, string operationPath, bool isSecure = true, int? port = null)
        {
            var uriBuilder = new UriBuilder();
            uriBuilder.Host = serviceHost;
            // Without a port, UriBuilder keeps its default of -1, and the resulting Uri uses the
            // scheme's standard port: 443 for https, 80 for http.
            if (port.HasValue)
            {
                uriBuilder.Port = port.Value;
            }
            uriBuilder.Scheme = isSecure ? "https" : "http";
            uriBuilder.Path = operationPath;
            return uriBuilder.Uri;
        }
    }
}
