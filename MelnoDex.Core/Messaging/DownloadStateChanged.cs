/*
 * Carries a download's ID, Uri and state together with the IDownloadWorker involved. Every
 * property is set once in the constructor, so a receiver can act on that worker directly.
 */
using System;

namespace MelnoDex.Core.Messaging
{
    public class DownloadStateChanged
    {
        public DownloadStateChanged(string id, Uri downloadUri, DownloadState state, IDownloadWorker worker)
        {
            this.Id = id;
            this.DownloadUri = downloadUri;
            this.State = state;
            this.Worker = worker;
        }

        public Uri DownloadUri { get; private set; }

        public string Id { get; private set; }

        public DownloadState State { get; private set; }

        public IDownloadWorker Worker { get; private set; }
    }
}
