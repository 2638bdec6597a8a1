// Stand-in for Silverlight's ChildWindow: a modal dialog over the main window; setting DialogResult closes it.
namespace System.Windows.Controls
{
    public class ChildWindow : ContentControl
    {
        private Window window;
        private bool? dialogResult;

        public event EventHandler Closed;

        public bool? DialogResult
        {
            get { return dialogResult; }
            set
            {
                dialogResult = value;
                Close();
            }
        }

        public string Title { get; set; }

        public void Show()
        {
            window = new Window
            {
                Title = Title,
                Content = this,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ResizeMode = ResizeMode.NoResize,
                Owner = Application.Current != null ? Application.Current.MainWindow : null
            };
            window.Closed += (s, e) =>
            {
                window.Content = null;
                window = null;
                if (Closed != null) Closed(this, EventArgs.Empty);
            };
            // Opens a separate WPF window owned by the main window and does not wait for it to
            // close, so the main window stays usable. Silverlight's ChildWindow instead covers the
            // page and blocks input to it while open.
            window.Show();
        }

        public void Close()
        {
            if (window != null) window.Close();
        }
    }
}
