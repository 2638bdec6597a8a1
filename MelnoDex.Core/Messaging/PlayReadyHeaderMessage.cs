/*
 * Carries a header both as text and as raw bytes, along with its ID and file Uri. The byte array
 * is stored as passed, not copied.
 */
using System;

namespace MelnoDex.Core.Messaging
{
    public class PlayReadyHeaderMessage
    {
        public PlayReadyHeaderMessage(string id, Uri fileUri, string header, byte[] rawHeader)
        {
            FileUri = fileUri;
            Header = header;
            RawHeader = rawHeader;
            Id = id;
        }

        public Uri FileUri { get; private set; }

        public string Header { get; private set; }

        public string Id { get; private set; }

        public byte[] RawHeader { get; private set; }
    }
}
