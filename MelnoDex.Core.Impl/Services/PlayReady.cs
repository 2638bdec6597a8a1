/*
 * Reads a PlayReady header XML string and returns its key ID as a Guid, or null when the KID
 * element isn't found.
 */
using System;
using System.IO;
using System.Net.Browser;
using System.Windows;
using MelnoDex.Core;
using System.Windows.Browser;

namespace MelnoDex.Core.Impl.Services
{
    public static class PlayReady
    {
        private const string playreadyNamespace = @"http://schemas.microsoft.com/DRM/2007/03/PlayReadyHeader";
        public static Guid? ExtractKID(string header)
        {
            System.Xml.XmlReader reader = System.Xml.XmlReader.Create(new StringReader(header));
            // The three reads run in order, each looking inside the previous match; the first miss
            // short-circuits to null.
            if (reader.ReadToFollowing("WRMHEADER", playreadyNamespace) && reader.ReadToDescendant("DATA", playreadyNamespace) && reader.ReadToDescendant("KID", playreadyNamespace))
            {
                // KID holds base64 text, and the decoded bytes go to the Guid byte-array
                // constructor, which needs exactly 16 bytes.
                return new Guid(Convert.FromBase64String(reader.ReadElementContentAsString()));
            }
            return null;
        }
    }
}
