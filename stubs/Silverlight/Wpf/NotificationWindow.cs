// Stand-in for Silverlight's NotificationWindow (the toast of an out-of-browser application): a small borderless
// topmost window in the lower right corner of the screen that closes itself after the given time.
using System.Windows.Threading;

namespace System.Windows
{
    public sealed class NotificationWindow
    {
        private readonly Window window = new Window
        {
            WindowStyle = WindowStyle.None,
            ResizeMode = ResizeMode.NoResize,
            Topmost = true,
            ShowInTaskbar = false,
            ShowActivated = false
        };

        public NotificationWindow()
        {
            window.Closed += (s, e) => { if (Closed != null) Closed(this, EventArgs.Empty); };
        }

        public double Height { get => window.Height; set => window.Height = value; }

        public double Width { get => window.Width; set => window.Width = value; }

        public object Content { get => window.Content; set => window.Content = value; }

        public event EventHandler Closed;

        public void Show(int durationInMilliseconds)
        {
            window.Left = SystemParameters.WorkArea.Right - Width;
            window.Top = SystemParameters.WorkArea.Bottom - Height;
            window.Show();
            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(durationInMilliseconds) };
            timer.Tick += (s, e) => { timer.Stop(); Close(); };
            timer.Start();
        }

        public void Close()
        {
            if (window.IsVisible) window.Close();
        }
    }
}
