// Stand-in for Silverlight's browser pieces: System.Net.Browser.WebRequestCreator (ClientHttp makes real HTTP
// requests), System.Windows.Browser.HtmlPage (a desktop program has no host page: the plug-in has no
// parameter elements) and HttpUtility.
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace System.Net.Browser
{
    public static class WebRequestCreator
    {
        private class ClientHttpCreator : IWebRequestCreate
        {
            public WebRequest Create(Uri uri)
            {
                return WebRequest.CreateHttp(uri);
            }
        }

        public static IWebRequestCreate ClientHttp { get; } = new ClientHttpCreator();
    }
}

namespace System.Windows.Browser
{
    public static class HtmlPage
    {
        public static HtmlElement Plugin { get; } = new HtmlElement();
    }

    /// <summary>The plug-in element: it has no parameter children here, and so no properties to read.</summary>
    public class HtmlElement
    {
        public IEnumerable<HtmlElement> Children { get; } = new List<HtmlElement>();

        public object GetProperty(string name)
        {
            return null;
        }
    }

    public static class HttpUtility
    {
        public static string HtmlDecode(string html)
        {
            return WebUtility.HtmlDecode(html);
        }
    }
}
