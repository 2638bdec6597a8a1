/*
 * Describes a downloadable title and the on-disk layout of its cache, and stores chunk groups as
 * files with JSON sidecars. AssetConstants parses request fragments of the form
 * QualityLevels(n)/Fragments(track=t) into stream name, start time and bitrate. AssetInfo maps its
 * presentation URIs to server manifest bases and local manifest paths, and derives the video,
 * audio, manifest and other folders from the root, caching each on first read.
 * ChunkGroupFileMetadata names a group file from its time range and type, lazily opens a shared
 * read stream and an appending write stream on it, and saves or loads its DataMember properties as
 * JSON beside it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.IO;

namespace Microsoft.MediaPlatform.EnhancedMovies.Cache
{
    public class AssetConstants
    {
        public static string VideoStreamIndexType = "video";
        public static string AudioStreamIndexType = "audio";
        public static string VideoFolderName = "video";
        public static string AudioFolderName = "audio";
        public static string ClientManifestFolderName = "clientmanifest";
        public static string OtherFolderName = "other";

        /// <summary>
        /// ManifestPath adds the dot itself, so this holds the extension without one.
        /// </summary>
        public static string ClientManifestFileExtension = "ismc";
                    
        /// <summary>
        /// Returns the text between "Fragments(" and the last "=" in the fragment, keeping its
        /// original case, while the start is found case-insensitively. For
        /// "QualityLevels(300000)/Fragments(video=1000)", "fragments(" begins at 22, so the name
        /// starts at 32; the "=" is at 37, and those 5 characters give "video".
        /// </summary>
        public static string StreamNameFromFragmentRequestURL(string ChunkURLFragment)
        {
            int startIndex = ChunkURLFragment.ToLowerInvariant().IndexOf("fragments(") + "Fragments(".Length;
            int length = ChunkURLFragment.LastIndexOf("=") - startIndex;
            return ChunkURLFragment.Substring(startIndex, length);
        } // End StreamNameFromFragmentRequestURL

        /// <summary>
        /// Reads the number between "trackid=" and the next ")" in the fragment. With
        /// "QualityLevels(300000)/Fragments(video=1000)" and track "video" it reads 1000.
        /// </summary>
        public static long DetermineChunkStartTime(string ChunkURLFragment, string TrackUniqueId)
        {
            // Both the track id and the fragment are lowercased for the search, so "Video=" and
            // "video=" match alike.
            string match = string.Format("{0}=", TrackUniqueId.ToLowerInvariant());
            int startIndex = ChunkURLFragment.ToLowerInvariant().IndexOf(match) + match.Length;
            // The ")" is searched from the match on, so the one closing the quality level, which
            // comes earlier, is skipped.
            int chunkTimeOffsetLength = ChunkURLFragment.IndexOf(")", startIndex) - startIndex;

            // Trim allows spaces around the number; text that isn't a whole number makes
            // Convert.ToInt64 throw FormatException.
            return Convert.ToInt64(ChunkURLFragment.Substring(startIndex, chunkTimeOffsetLength).Trim());
        } // End DetermineChunkStartTime

        /// <summary>
        /// Reads the bitrate between "QualityLevels(" and ")/Fragments", both matched
        /// case-insensitively. For "QualityLevels(300000)/Fragments(video=1000)", the number starts
        /// at 14 and ")/fragments" at 20, giving the 6 digits 300000.
        /// </summary>
        public static long DetermineQualityLevel(string ChunkURLFragment, string TrackUniqueId)
        {
            int startIndex = ChunkURLFragment.ToLowerInvariant().IndexOf("qualitylevels(") + "qualitylevels(".Length;
            int length = ChunkURLFragment.ToLowerInvariant().IndexOf(")/fragments") - startIndex;

            return Convert.ToInt64(ChunkURLFragment.Substring(startIndex, length).Trim());
        } // End DetermineQualityLevel
    } // End AssetConstants

    
    /// <summary>
    /// Serialized inside the asset log. Equality and hashing use only TitleID, RootFolder and
    /// StorageGroupChunkCount, so a stored log is matched to an asset by those three values alone.
    /// </summary>
    [DataContract]
    public class AssetInfo
    {
        private string _TitleID;
        private string _RootFolder;
        private int _StorageGroupChunkCount;
        private List<Uri> _PresentationUriCollection;
        private long _VideoQuality;

        /// <summary>
        /// Filled on the first read of the matching property and not DataMembers, so they are
        /// recomputed after deserialization, but a later change to RootFolder does not reach them
        /// once they are set.
        /// </summary>
        private string _TitleFolder;
        private string _VideoFolder;
        private string _AudioFolder;
        private string _ManifestFolder;

        private string _OtherFolder;
        /// <summary>
        /// Not a DataMember, so it isn't written with the asset; the constructor replaces this
        /// empty list with its argument, which defaults to null.
        /// </summary>
        private IList<string> _TrackFilter = new List<string>(); 

        /// <summary>
        /// presentationUriCollection is copied into a new list, so later changes to the caller's
        /// sequence don't reach the asset; a null sequence makes ToList throw
        /// ArgumentNullException.
        /// </summary>
        public AssetInfo(string titleId, string rootFolder, IEnumerable<Uri> presentationUriCollection, 
                         long VideoQuality, IList<string> TrackFilter = null, 
                         int StorageGroupChunkCount = 50)
        {
            this._TitleID = titleId;
            this._RootFolder = rootFolder;
            this._PresentationUriCollection = presentationUriCollection.ToList();
            this._StorageGroupChunkCount = StorageGroupChunkCount;
            this._TrackFilter = TrackFilter;
            this._VideoQuality = VideoQuality;
        } // End constructor AssetInfo

        #region Properties
        [DataMember]
        public string TitleID
        {
            get
            {
                return _TitleID;
            }

            set
            {
                _TitleID = value;
            }
        } // End property TitleID

        [DataMember]
        public string RootFolder
        {
            get
            {
                // A null or empty root falls back to the user's Videos folder on each read while
                // the field stays empty; Equals and GetHashCode read this property, so null and
                // empty roots compare equal.
                if (_RootFolder == null || _RootFolder == String.Empty)
                    return Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);

                return _RootFolder;
            }

            set
            {
                _RootFolder = value;
            }
        } // End property RootFolder

        [DataMember]
        public int StorageGroupChunkCount
        {
            get
            {
                return _StorageGroupChunkCount;
            }

            set
            {
                _StorageGroupChunkCount = value;
            }
        } // End property StorageGroupChunkCount

        [DataMember]
        public List<Uri> PresentationUriCollection
        {
            get
            {
                return _PresentationUriCollection;
            }

            set
            {
                _PresentationUriCollection = value;
            }
        } // End property PresentationUriCollection

        public IList<string> TrackFilter
        {
            get
            {
                return _TrackFilter;
            }

            set
            {
                _TrackFilter = value;
            }
        } // End property TrackFilter

        [DataMember]
        public long VideoQuality
        {
            get
            {
                return _VideoQuality;
            }

            set
            {
                _VideoQuality = value;
            }
        } // End property VideoQuality
        #endregion

        public override int GetHashCode()
        {
            // Built from the same three values that Equals compares, so equal assets hash alike.
            // Because the values are concatenated, title "a1" with root "b" and title "a" with
            // root "1b" share a hash, which Equals still tells apart.
            return (this.TitleID + this.RootFolder + this.StorageGroupChunkCount.ToString()).GetHashCode();
        } // End GetHashCode

        public override bool Equals(object obj)
        {
            AssetInfo asset = obj as AssetInfo;
            // Presentation URIs, VideoQuality and TrackFilter are not compared, so assets that
            // differ only in those are equal.
            return asset == null ? false : (asset.TitleID.Equals(this.TitleID) && asset.RootFolder.Equals(this.RootFolder) && asset.StorageGroupChunkCount.Equals(this.StorageGroupChunkCount));
        } // End Equals

        /// <summary>
        /// Drops the last path segment of the presentation URI, so a URI ending in
        /// ".../movie.ism/Manifest" gives everything up to ".../movie.ism". An idx outside the list
        /// makes the indexer throw ArgumentOutOfRangeException.
        /// </summary>
        internal string ServerManifestUri(int idx)
        {
            int startPosition = _PresentationUriCollection[idx].AbsoluteUri.LastIndexOf("/");
            return _PresentationUriCollection[idx].AbsoluteUri.Substring(0, startPosition);
        } // End ServerManifestUri

        /// <summary>
        /// A URI that is not in the collection gives index -1, which the int overload passes on to
        /// the list indexer, so it throws ArgumentOutOfRangeException.
        /// </summary>
        internal string ServerManifestUri(Uri PresentationUri)
        {
            return ServerManifestUri(_PresentationUriCollection.IndexOf(PresentationUri));
        } // End ServerManifestUri

        /// <summary>
        /// Takes the last segment of the server manifest base and strips its extension, so a URI
        /// ending in ".../movie.ism/Manifest" yields "movie".
        /// </summary>
        internal string ManifestName(int idx)
        {
            string serverManifestUri = ServerManifestUri(idx);
            int slashIndex = serverManifestUri.LastIndexOf("/");
            int nameLength = serverManifestUri.Length - serverManifestUri.LastIndexOf("/") - 1;
            return Path.GetFileNameWithoutExtension(serverManifestUri.Substring(slashIndex + 1, nameLength));
        } // End ManifestName

        internal string ManifestName(Uri PresentationUri)
        {
            return ManifestName(this._PresentationUriCollection.IndexOf(PresentationUri));
        } // End ManifestName

        public string ManifestPath(int idx)
        {
            // Lowercases the name and appends the client manifest extension, so "Movie" becomes
            // "movie.ismc" inside ManifestFolder.
            return Path.Combine(this.ManifestFolder, this.ManifestName(idx).ToLowerInvariant() + "." + AssetConstants.ClientManifestFileExtension);
        } // End ManifestPath

        public string ManifestPath(Uri PresentationUri)
        {
            return ManifestPath(this._PresentationUriCollection.IndexOf(PresentationUri));
        } // End ManifestPath

        public string AssetLogPath
        {
            get
            {
                // Sits in TitleFolder, which is the root folder itself, so assets sharing a root
                // also share one log file.
                return Path.Combine(this.TitleFolder, "Asset.Log");
            }
        } // End AssetLogPath
         
        #region Roap-specific properties
        public string TitleFolder
        {
            get
            {
                // Path.Combine with a single argument returns it unchanged, so the title folder is
                // the root folder and TitleID plays no part in the path; the assignment caches the
                // result on first read.
                return this._TitleFolder = this._TitleFolder ?? Path.Combine(this.RootFolder);
            }
        } // End TitleFolder

        public string VideoFolder
        {
            get
            {
                // Like the audio, manifest and other folders below, this is built from TitleFolder
                // and cached on first read, giving the root plus "video", "audio",
                // "clientmanifest" or "other".
                return this._VideoFolder = this._VideoFolder ?? Path.Combine(this.TitleFolder, AssetConstants.VideoFolderName);
            }
        } // End VideoFolder

        public string AudioFolder
        {
            get
            {
                return this._AudioFolder = this._AudioFolder ?? Path.Combine(this.TitleFolder, AssetConstants.AudioFolderName);
            }
        } // End AudioFolder

        public string ManifestFolder
        {
            get
            {
                return this._ManifestFolder = this._ManifestFolder ??
                                              Path.Combine(this.TitleFolder, AssetConstants.ClientManifestFolderName);
            }
        } // End property ManifestFolder

        public string OtherFolder
        {
            get
            {
                return this._OtherFolder = this._OtherFolder ?? Path.Combine(this.TitleFolder, AssetConstants.OtherFolderName);
            }
        } // End OtherFolder
        #endregion
    } // End AssetInfo

    /// <summary>
    /// Entries of ChunkGroupFileMetadata.ChunkHeaders, saved with it in the JSON sidecar.
    /// </summary>
    [DataContract]
    public class IndividualChunkMetadata
    {
        [DataMember]
        public long StartTime { get; set; }

        [DataMember]
        public long StartByte { get; set; }

        [DataMember]
        public long SizeInBytes { get; set; }
    } // End IndividualChunkMetadata

    /// <summary>
    /// Only DataMember properties reach the JSON sidecar; the streams and the disposed flag stay in
    /// memory, so an object from TryLoad starts with no open streams.
    /// </summary>
    [DataContract]
    public class ChunkGroupFileMetadata : IDisposable
    {
        private List<IndividualChunkMetadata> _ChunkHeaders = new List<IndividualChunkMetadata>();
        private bool _disposed;
        private Stream _ReadStream;
        private Stream _ReadWriteStream;

        public bool Disposed
        {
            get
            {
                return _disposed;
            } // End property get 
        } // End property Disposed

        /// <summary>
        /// For StartTime 0, EndTime 20000000 and Type "video" this gives "0_20000000.video"; the
        /// group file and its ".metadata" sidecar both sit in TargetFolder.
        /// </summary>
        public String FileName
        {
            get
            {
                return String.Format("{0}_{1}.{2}", this.StartTime, this.EndTime, Type);
            }
        }

        public String TargetFilePath
        {
            get
            {
                return Path.Combine(this.TargetFolder, FileName);
            }
        }

        public String MetadataFilePath
        {
            get
            {
                return Path.Combine(this.TargetFolder, FileName + @".metadata");
            }
        }
        #region Serialized Properties
        [DataMember]
        public String TargetFolder { get; set; }

        [DataMember]
        public String TrackId { get; set; }

        [DataMember]
        public long StartTime { get; set; }

        [DataMember]
        public long EndTime { get; set; }

        [DataMember]
        public String Type { get; set; }

        [DataMember]
        public List<IndividualChunkMetadata> ChunkHeaders
        {
            get
            {
                return _ChunkHeaders;
            }
            set
            {
                _ChunkHeaders = value;
            }
        }

        [DataMember]
        public bool CompleteInStorage { get; set; }
        #endregion
                               
        /// <summary>
        /// Tests the field rather than ReadWriteStream, whose getter would open the file as a side
        /// effect.
        /// </summary>
        public bool BeingWrittenTo
        {                
            get
            {
                return this._ReadWriteStream != null;
            }
        }

        /// <summary>
        /// Opened on first read with FileShare.ReadWrite, so a writer holding ReadWriteStream can
        /// keep appending. Returns null when the file is missing or opening fails, and each later
        /// read tries again.
        /// </summary>
        internal Stream ReadStream
        {
            get
            {
                if (_ReadStream != null)
                    return _ReadStream;

                if (TargetFilePath == null || TargetFilePath == String.Empty || !File.Exists(TargetFilePath))
                    return null;

                try
                {
                    _ReadStream = new FileStream(TargetFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                } // End try
                catch
                {
                } // End catch

                return _ReadStream;
            }

            set
            {
                if (_ReadStream != null)
                    _ReadStream.Close();      // Close current stream before assigning new dataStream

                _ReadStream = value;
            }
        }

        /// <summary>
        /// Opened on first read with FileMode.OpenOrCreate and FileShare.Read, so readers may share
        /// the file but no second writer can open it.
        /// </summary>
        internal Stream ReadWriteStream
        {
            get
            {
                if (this._ReadWriteStream != null)
                    return this._ReadWriteStream;

                if (TargetFilePath == null || TargetFilePath == String.Empty)
                    return null;

                try
                {
                    this._ReadWriteStream = new FileStream(TargetFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
                    // Moves to the end so that new chunk data is appended after whatever an
                    // earlier run already wrote.
                    this._ReadWriteStream.Seek(0L, SeekOrigin.End);
                } // End try
                catch (DirectoryNotFoundException)
                {
                    // A missing folder is created and the file made fresh and empty, so its
                    // position is already at the end and no seek is needed.
                    string directory = Path.GetDirectoryName(TargetFilePath);
                    if (!Directory.Exists(directory))
                        Directory.CreateDirectory(directory);

                    this._ReadWriteStream = File.Create(TargetFilePath);
                } // End catch
                catch
                {
                } // End catch

                // Any other failure leaves the field null, so callers get null and the next read
                // tries again.
                return this._ReadWriteStream;
            }

            set
            {
                if (this._ReadWriteStream != null)
                {
                    try
                    {
                        // Flushes before closing so buffered writes reach the file; errors while
                        // closing are ignored and the new value is still stored.
                        this._ReadWriteStream.Flush();
                        this._ReadWriteStream.Close();      // Close current stream before assigning new dataStream
                    } // End try
                    catch
                    {
                    } // End catch
                } // End if

                _ReadWriteStream = value;
            }
        }
              
        /// <summary>
        /// Assigning null goes through both setters, which close any open stream and clear it, so a
        /// later read of either property reopens the file.
        /// </summary>
        internal void CloseStreams()
        {
            ReadStream = null;
            ReadWriteStream = null;
        } // End CloseStreams()

        /// <summary>
        /// Writes this object's DataMember properties as JSON to MetadataFilePath, truncating an
        /// existing sidecar first so no old text is left after the new content; any failure, such
        /// as a missing target folder, is ignored.
        /// </summary>
        public void SaveMetadata()
        {
            try
            {
                System.Runtime.Serialization.Json.DataContractJsonSerializer serializer;

                using (FileStream temp = File.Exists(this.MetadataFilePath) ?
                                         File.Open(this.MetadataFilePath, FileMode.Truncate) : File.Create(this.MetadataFilePath))
                {
                    serializer = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(ChunkGroupFileMetadata));
                    serializer.WriteObject(temp, this);
                    temp.Flush();
                } // End using temp
            } // End try
            catch
            {
            } // End catch
        } // End SaveMetadata

        /// <summary>
        /// Returns false when the file is missing, cannot be opened, isn't valid JSON for this
        /// type, or deserializes to null; in every false case the out value is null.
        /// </summary>
        public static bool TryLoad(String metadataFilePath, out ChunkGroupFileMetadata chunkGroupFileMetadata)
        {
            chunkGroupFileMetadata = null;

            if (!File.Exists(metadataFilePath))
            {
                return false;
            } // End if

            try
            {
                using (FileStream temp = File.Open(metadataFilePath, FileMode.Open))
                {
                    System.Runtime.Serialization.Json.DataContractJsonSerializer serializer
                                                    = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(ChunkGroupFileMetadata));
                    chunkGroupFileMetadata = serializer.ReadObject(temp) as ChunkGroupFileMetadata;
                    return chunkGroupFileMetadata != null;
                } // End using temp
            } // End try
            catch
            {
                return false;
            } // End catch
        } // End TryLoad

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        } // End Dispose() 
                      
        /// <summary>
        /// Streams are closed only on the Dispose path; from the finalizer they are left to their
        /// own finalization. After the first call, repeat calls do nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                if (disposing)
                {
                    this.CloseStreams();
                } // End if

                this._disposed = true;
            } // End if
        } // End Dispose(Boolean)

        ~ChunkGroupFileMetadata()
        {
            Dispose(false);
        } // End Destructor

    } // End ChunkGroupFileMetadata

} // End namespace Microsoft.MediaPlatform.EnhancedMovies.Cache
