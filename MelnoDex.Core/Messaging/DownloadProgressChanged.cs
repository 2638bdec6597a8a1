/*
 * Carries a progress value plus either a download Uri or an ID: the string constructor leaves
 * DownloadUri null, and both Uri constructors leave Id null. The two-argument constructor sets
 * IsReadyToPlay to false. Every property is set once in a constructor, so receivers must check
 * which identifier is present before using it.
 */
using System;

namespace MelnoDex.Core.Messaging
{
    public class DownloadProgressChanged
    {
        public DownloadProgressChanged(int progressValue, Uri downloadUri)
            : this(progressValue, downloadUri, false)
        {
        }

        public DownloadProgressChanged(int progressValue, string id, bool isReadyToPlay)
        {
            this.ProgressValue = progressValue;
            this.Id = id;
            this.IsReadyToPlay = isReadyToPlay;
        }

        public DownloadProgressChanged(int progressValue, Uri downloadUri, bool isReadyToPlay)
        {
            this.ProgressValue = progressValue;
            this.DownloadUri = downloadUri;
            this.IsReadyToPlay = isReadyToPlay;
        }

        public Uri DownloadUri { get; private set; }

        public string Id { get; private set; }

        public bool IsReadyToPlay { get; private set; }

        public int ProgressValue { get; private set; }
    }
}
