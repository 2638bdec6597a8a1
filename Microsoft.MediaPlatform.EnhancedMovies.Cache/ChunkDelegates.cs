/*
 * Delegates for reporting a corrupted cached chunk and a chunk group file that has finished being
 * written.
 */
namespace Microsoft.MediaPlatform.EnhancedMovies.Cache {
    using System;

    public delegate void ChunkCorruptedHandler(Action<CacheRequestAsyncResult> a, CacheRequestAsyncResult crar);
    internal delegate void GroupFileCompletedHandler(ChunkGroupFileMetadata cgfm);
}
