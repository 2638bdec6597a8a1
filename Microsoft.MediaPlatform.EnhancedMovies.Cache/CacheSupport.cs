/*
 * Declares delegate types for download errors, an acquired manifest, and a notice, carrying a
 * track id, that look-ahead buffering has run out.
 */
namespace Microsoft.MediaPlatform.EnhancedMovies.Cache {
    using System;
    using System.Runtime.Serialization.Json;
    using System.Security.Cryptography;
    using Microsoft.Web.Media.SmoothStreaming;
    public delegate void DownloadErrorHandler(Exception Ex);
    #region Delegates

    internal delegate void ManifestAcquiredHandler();
    public delegate void NotifyLookAheadBufferExhaustedHandler(string trackid);
    #endregion
}
