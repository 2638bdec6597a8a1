/*
 * Watches a "links" file under the user's local application data folder and turns its text into
 * InputParameterDetected events. Start checks once at once, sets the static flag, then starts a
 * DispatcherTimer that repeats the same check each interval. Each check reads the whole file,
 * empties it, and raises the event only for non-blank text. Dispose stops the timer and detaches
 * its handler.
 */
using System;
using System.IO;
using System.Windows.Threading;

namespace TELRENO.Common
{
    public class InputParameterChecker : IDisposable
    {
        #region Constants

        private const string LinksFileName = "links";

        #endregion

        #region Fields

        private readonly string appFolder;
        private DispatcherTimer checkTimer;

        #endregion

        #region Properties

        /// <summary>
        /// Static, so one value is shared by every checker; Start sets it true after the first
        /// check, and nothing here resets it.
        /// </summary>
        public static bool IsInputParameterFileChecked
        {
            get;
            set;
        }

        #endregion
        #region Constructor

        public InputParameterChecker(string appFolder, TimeSpan checkInterval)
        {
            this.appFolder = appFolder;
            this.checkTimer = new DispatcherTimer { Interval = checkInterval };
            this.checkTimer.Tick += this.CheckTimerTick;
        }

        #endregion

        #region Events

        public event EventHandler<InputParameterEventArgs> InputParameterDetected;

        #endregion

        #region Methods

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Start()
        {
            this.CheckLinksFile();
            IsInputParameterFileChecked = true;
            this.checkTimer.Start();
        }

        protected virtual void Dispose(bool disposing)
        {
            // Clearing checkTimer makes later Dispose calls do nothing, since the null test then
            // skips this block.
            if (disposing && this.checkTimer != null)
            {
                this.checkTimer.Stop();
                this.checkTimer.Tick -= this.CheckTimerTick;
                this.checkTimer = null;
            }
        }
        
        private void CheckLinksFile()
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), this.appFolder, LinksFileName);
            // A missing file ends the check without creating it, so the OpenOrCreate below only
            // ever opens an existing file.
            if (!File.Exists(path))
            {
                return;
            }

            using (Stream fileStream = File.Open(path, FileMode.OpenOrCreate, FileAccess.ReadWrite))
            {
                using (var reader = new StreamReader(fileStream))
                {
                    string content = reader.ReadToEnd();
                    // Truncating after the read means each text is raised once; the next tick
                    // finds an empty file and raises nothing.
                    fileStream.SetLength(0);
                    if (!string.IsNullOrWhiteSpace(content))
                    {
                        this.OnInputParameterDetected(content);
                    }
                }
            }
        }

        private void CheckTimerTick(object sender, EventArgs e)
        {
            this.CheckLinksFile();
        }

        private void OnInputParameterDetected(string content)
        {
            if (this.InputParameterDetected != null)
            {
                this.InputParameterDetected(this, new InputParameterEventArgs(content));
            }
        }

        #endregion
    }
}
