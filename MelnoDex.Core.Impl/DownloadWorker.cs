/*
 * Downloads one HTTP resource into a local file in resumable chunks and reports state and progress
 * through the messenger. When the size is unknown, Start sends a HEAD request and saves the size
 * in a companion .lock file. It then requests the remaining byte range and appends 64 KiB chunks,
 * so a later Start, or a new worker for the same path, resumes from the file's length. Pause,
 * Cancel, MarkWaiting and PauseNoConnection set a new State; the read loop sees it and throws into
 * the catch block, which deletes the file, keeps the state or retries. On completion the lock file
 * is removed and the file is copied to every extra target path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Browser;
using System.Threading.Tasks;
using System.Windows;
using MelnoDex.Core.IO;
using MelnoDex.Core.Messaging;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Threading.Tasks;
using NExtensions;
using NExtensions.Connectivity;
using NExtensions.InversionOfControl;

namespace MelnoDex.Core.Impl
{
    internal class DownloadWorker : IDownloadWorker
    {
        private const string LOCK_SUFFIX = ".lock";
        /// <summary>
        /// Each read fills at most this many bytes, and each chunk is appended to the file with its
        /// own open and close.
        /// </summary>
        private const int PACKET_SIZE = 65536;
        /// <summary>
        /// Range header value; for example, position 1000 and total 5000 give bytes=1000-5000.
        /// </summary>
        private const string BYTES_RANGE = "bytes={0}-{1}";

        private DownloadState state;
        /// <summary>
        /// The first line of this file holds the total size in bytes. Start writes it and the
        /// constructor reads it back.
        /// </summary>
        private string lockFilePath;
        /// <summary>
        /// Bytes already on disk: taken from the file length at each Start and advanced after every
        /// appended chunk.
        /// </summary>
        private long position;
        private WebClient client;
        /// <summary>
        /// State saved by PauseNoConnection and restored by ResumeOldState.
        /// </summary>
        private DownloadState oldState;
        /// <summary>
        /// Set by Cancel and cleared by Start. It tells the catch block in Start to delete the
        /// partial file instead of keeping it.
        /// </summary>
        private bool cancelRequested;
        // Counts the starts, so a retry planned before a pause and a resume starts nothing.
        private int starts;
        public static StorageManager StorageManager;

        static DownloadWorker()
        {
            // Makes requests for both schemes go through the client HTTP stack.
            WebRequest.RegisterPrefix("http://", WebRequestCreator.ClientHttp);
            WebRequest.RegisterPrefix("https://", WebRequestCreator.ClientHttp);
            StorageManager = new StorageManager();
        }

        public DownloadWorker(string id, Uri fileUri, string filePath, bool requireUserToStart, DownloadType type, bool start)
        {
            this.RequireUserToStart = requireUserToStart;
            this.Type = type;
            this.Id = id;
            var directories = new List<string>();
            var dirName = Path.GetDirectoryName(filePath);
            // Collects parent directories outermost first. For example, a/b/c.mp4 yields a, then
            // a/b, so each parent exists before its child is created.
            while (!string.IsNullOrEmpty(dirName))
            {
                directories.Insert(0, dirName);
                dirName = Path.GetDirectoryName(dirName);
            }

            foreach (var dir in directories)
            {
                if (!StorageManager.DirectoryExists(dir))
                {
                    StorageManager.CreateDirectory(dir);
                }
            }

            this.lockFilePath = filePath + LOCK_SUFFIX;
            // A lock file marks an earlier partial download of this path. Reading its size lets
            // Start skip the HEAD request and resume from the file's current length.
            if (File.Exists(this.lockFilePath))
            {
                try
                {
                    using (var file = File.Open(this.lockFilePath, FileMode.Open))
                    {
                        using (var reader = new StreamReader(file))
                        {
                            var line = reader.ReadLine();
                            long fileSize;
                            if (!string.IsNullOrEmpty(line) && long.TryParse(line, out fileSize))
                            {
                                totalFileSize = fileSize;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // An unreadable lock file discards both the lock and the partial file, so the
                    // download starts again from byte 0 and asks for the size anew.
                    totalFileSize = -1;
                    File.Delete(this.lockFilePath);
                    File.Delete(filePath);
                }
            }
            // Both paths are set before Start, which reads them.
            this.FileUri = fileUri;
            this.FinalFilePath = filePath;
            if (start)
            {
                this.Start();
            }
            else
            {
                this.State = DownloadState.Paused;
            }
        }

        internal string FinalFilePath { get; private set; }

        public Uri FileUri { get; private set; }

        public string Id { get; private set; }

        public int ProgressValue { get; set; }

        public bool RequireUserToStart { get; private set; }

        public DownloadState State
        {
            get { return this.state; }
            // Sends DownloadStateChanged only on a real change and posts it to the UI dispatcher.
            // The message carries the value captured here, so a later change does not alter a
            // queued message's state.
            set
            {
                if (this.state != value)
                {
                    this.state = value;
                    Deployment.Current.Dispatcher.BeginInvoke(
                        () =>
                        {
                            IoC.Get<IMessenger>().Send<DownloadStateChanged>(new DownloadStateChanged(this.Id, this.FileUri, value, this));
                        });
                }
            }
        }

        public DownloadType Type { get; private set; }
       
        public void AddTargetFilePath(string filePath)
        {
            // Paths collected here receive full copies of the finished file in OnCompleted.
            this.targetFilePathsToCopy.Add(filePath);
        }

        public void Cancel()
        {
            // The new state makes the running read loop throw, and its handler sees
            // cancelRequested and deletes the partial file. Clearing the client makes the next
            // Start create a new one.
            this.State = DownloadState.NotStarted;
            this.cancelRequested = true;
            if (this.client != null)
            {
                this.client.CancelAsync();
            }
            this.client = null;
            if (StorageManager.FileExists(lockFilePath))
            {
                StorageManager.DeleteFile(lockFilePath);
            }
        }

        public void MarkWaiting()
        {
            // Waiting, like Paused, is kept by the catch block in Start, so the partial file and
            // lock file stay for a later resume.
            this.State = DownloadState.Waiting;
            if (this.client != null)
            {
                this.client.CancelAsync();
            }
        }

        public void Pause()
        {
            this.State = DownloadState.Paused;
            if (this.client != null)
            {
                this.client.CancelAsync();
            }
        }

        public void PauseNoConnection()
        {
            this.oldState = this.State;
            this.State = DownloadState.NoInternet;
            if (this.client != null)
            {
                this.client.CancelAsync();
            }
        }

        public void ResumeOldState()
        {
            // Only a worker that was Downloading is restarted. Any other saved state, such as
            // Paused or Waiting, is simply restored with no transfer.
            if (this.oldState == DownloadState.Downloading)
            {
                this.Start();
            }
            this.State = this.oldState;
        }

        /// <summary>
        /// -1 means the size is unknown, which makes Start send the HEAD request.
        /// </summary>
        private long totalFileSize = -1;
        private List<string> targetFilePathsToCopy = new List<string>();

        public async void Start()
        {
            // Clearing the flag lets a cancelled worker run again without its next interruption
            // deleting the file.
            this.cancelRequested = false;
            this.starts++;
            if (!IoC.Get<INetworkConnectivity>().HasInternetAccess)
            {
                this.State = DownloadState.NoInternet;
                return;
            }

            if (this.client == null)
            {
                this.client = new WebClient();
            }

            if (this.totalFileSize < 0)
            {
                try
                {
                    // The HEAD request fetches only headers. An HTML content type is taken as a
                    // page instead of the file, and the download fails.
                    var request = WebRequest.CreateHttp(this.FileUri);
                    request.Method = "HEAD";
                    using var response = await Task.Factory.FromAsync<WebResponse>(request.BeginGetResponse, request.EndGetResponse, null);
                    if (response.Headers[HttpRequestHeader.ContentType] == "text/html")
                    {
                        this.State = DownloadState.Failed;
                        return;
                    }
                    var lenHeader = response.Headers[HttpRequestHeader.ContentLength];
                    if (!string.IsNullOrEmpty(lenHeader))
                    {
                        // The size goes into a fresh lock file, so a later worker for this path
                        // reads it in its constructor and skips this request.
                        this.totalFileSize = long.Parse(lenHeader);
                        StorageManager.DeleteFileIfExists(this.lockFilePath);
                        StorageManager.OpenFileAndDo(this.lockFilePath, FileMode.Create, stream =>
                            {
                                using (var writer = new StreamWriter(stream))
                                {
                                    writer.WriteLine(this.totalFileSize);
                                    writer.Flush();
                                }
                            });
                    }
                    else
                    {
                        // Without Content-Length, an empty lock file is created and totalFileSize
                        // stays -1, so the next Start sends the HEAD request again.
                        if (!StorageManager.FileExists(this.lockFilePath))
                        {
                            StorageManager.CreateFile(this.lockFilePath);
                        }
                    }
                }
                catch
                {
                    // Any failure here, including a malformed Content-Length that long.Parse
                    // rejects, ends as Failed with no retry.
                    this.State = DownloadState.Failed;
                    return;
                }
            }

            if (StorageManager.FileExists(this.FinalFilePath))
            {
                // Resumes from the length of the partial file. FileShare.ReadWrite lets the open
                // succeed while another stream holds the file.
                this.position = StorageManager.OpenFileAndGet(this.FinalFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, stream => stream.Length);
            }
            else
            {
                // A missing file is created empty so the append loop has a file to extend.
                StorageManager.OpenFileAndDo(this.FinalFilePath, FileMode.Create, stream => { });
                this.position = 0;
            }

            if (this.position != 0)
            {
                // Reports resumed progress before any byte arrives. For example, 3,000,000 of
                // 7,000,000 bytes gives 42.857, truncated to 42.
                this.ProgressValue = (int)((double)this.position / this.totalFileSize * 100);
                this.OnProgressChanged();
            }

            try
            {
                this.client.Headers[HttpRequestHeader.Range] = string.Format(BYTES_RANGE, this.position, this.totalFileSize);
                // Downloading is set before the request, so a stop that comes while connecting is
                // caught at the first chunk check.
                this.State = DownloadState.Downloading;
                using var stream = await this.client.OpenReadTaskAsync(this.FileUri);
                var buffer = new byte[PACKET_SIZE];
                var length = 0;
                while ((length = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                {
                    // CancelAsync does not end a response already being read in .NET, so a stop
                    // (pause, cancel, waiting, no network) ends the read here.
                    if (this.State != DownloadState.Downloading)
                    {
                        throw new WebException(null, WebExceptionStatus.RequestCanceled);
                    }
                    // A file deleted mid-transfer throws while the state is still Downloading, so
                    // the catch block schedules a retry. That Start creates the file again and
                    // begins from byte 0.
                    if (!File.Exists(this.FinalFilePath))
                    {
                        throw new FileNotFoundException();
                    }
                    // Opening and closing per chunk keeps the bytes on disk equal to position
                    // after every chunk, so an interruption loses nothing already written.
                    using (var file = new FileStream(this.FinalFilePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                    {
                        file.Write(buffer, 0, length);
                        this.position = file.Position;
                        this.ProgressValue = (int)((double)this.position / this.totalFileSize * 100);
                        this.OnProgressChanged();
                    }
                }
            }
            catch
            {
                // Also reached after Pause, MarkWaiting, PauseNoConnection or Cancel, whose new
                // state ends the read loop above with a throw.
                if (this.cancelRequested)
                {
                    StorageManager.DeleteFileIfExists(this.FinalFilePath);
                    return;
                }
                // Paused, waiting or offline downloads keep their state. The service resumes the
                // offline ones when connectivity returns.
                if (this.State == DownloadState.Paused || this.State == DownloadState.Waiting || !IoC.Get<INetworkConnectivity>().HasInternetAccess)
                {
                    return;
                }
                if (IoC.Get<INetworkConnectivity>().HasInternetAccess && this.State == DownloadState.Downloading)
                {
                    // Still online and still Downloading means a transfer error, so it retries in
                    // one minute from the current position, unless it was stopped or started again
                    // meanwhile.
                    var started = this.starts;
                    ActionExtensions.Delay(() => { if (this.State == DownloadState.Downloading && this.starts == started) this.Start(); }, TimeSpan.FromMinutes(1));
                }
                else
                {
                    this.State = DownloadState.Failed;
                }

                return;
            }

            // When the response ends, a file at least as long as the recorded size completes the
            // download. Its lock file is removed so no later worker takes the file for a partial
            // download.
            if (this.position >= this.totalFileSize)
            {
                StorageManager.DeleteFileIfExists(this.lockFilePath);
                this.OnCompleted();
            }
        }
        
        private void OnProgressChanged()
        {
            // A background download (a poster, under its movie's id) is no video to play.
            bool isCompleted = this.ProgressValue >= 100 && this.Type != DownloadType.DownloadInBackground;
            IoC.Get<IMessenger>().Send<DownloadProgressChanged>(new DownloadProgressChanged(this.ProgressValue, this.Id, isCompleted));
        }

        private void OnCompleted()
        {
            this.State = DownloadState.Completed;
            if (this.targetFilePathsToCopy.Any())
            {
                // The whole file is read into one buffer once and written to each extra target
                // with FileMode.Create, which replaces any file already at that path.
                using (var file = File.Open(this.FinalFilePath, FileMode.Open))
                {
                    var buffer = new byte[file.Length];
                    file.Read(buffer, 0, (int)file.Length);
                    foreach (var targetFilePath in this.targetFilePathsToCopy)
                    {
                        using (var innerStream = File.Open(targetFilePath, FileMode.Create))
                        {
                            innerStream.Write(buffer, 0, buffer.Length);
                        }
                    }
                }
            }
        }
    }
}
