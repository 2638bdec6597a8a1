/*
 * Describes one URI rewrite rule: the text or regex to match, the replacement address, and
 * optional login details applied to matching requests.
 */
using System.Net.Browser;

namespace MelnoDex.Core.Network
{
    public class Request
    {
        /// <summary>
        /// Leaves IsRegex false, so match is compared against the whole URI as plain text.
        /// </summary>
        public Request(string match, string replaceUrl)
        {
            this.MatchUrl = match;
            this.ReplaceUrl = replaceUrl;
        }

        /// <summary>
        /// Allows building a rule with an object initializer, setting flags and credentials by
        /// name.
        /// </summary>
        public Request()
        {
        }

        public bool ForceBasicAuth { get; set; }

        public bool IgnoreProxy { get; set; }

        public bool IsRegex { get; set; }

        public string Login { get; set; }

        public string MatchUrl { get; set; }

        public string Password { get; set; }

        public string ReplaceUrl { get; set; }
    }
}
