// Stand-in, for the net10.0 flavour only, of WPF's navigation service: it raises its events and hands on the
// uri; there is no frame to show pages in.
namespace System.Windows.Navigation
{
    public enum NavigationMode
    {
        New,
        Back,
        Forward
    }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(Uri uri, object content)
        {
            Uri = uri;
            Content = content;
        }

        public Uri Uri { get; private set; }

        public object Content { get; private set; }
    }

    public class NavigatingCancelEventArgs : EventArgs
    {
        public NavigatingCancelEventArgs(Uri uri, NavigationMode mode)
        {
            Uri = uri;
            NavigationMode = mode;
        }

        public Uri Uri { get; private set; }

        public NavigationMode NavigationMode { get; private set; }

        public bool Cancel { get; set; }
    }

    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);

    public delegate void NavigatingCancelEventHandler(object sender, NavigatingCancelEventArgs e);

    public delegate void NavigationStoppedEventHandler(object sender, NavigationEventArgs e);

    public class NavigationService
    {
        private readonly System.Collections.Generic.Stack<Uri> backStack = new System.Collections.Generic.Stack<Uri>();
        private Uri current;

        public event NavigatedEventHandler Navigated;

        public event NavigatingCancelEventHandler Navigating;

        public event NavigationStoppedEventHandler NavigationStopped;

        public bool CanGoBack
        {
            get { return backStack.Count > 0; }
        }

        public bool Navigate(Uri source)
        {
            return Go(source, NavigationMode.New);
        }

        public void GoBack()
        {
            Go(backStack.Peek(), NavigationMode.Back);
        }

        private bool Go(Uri uri, NavigationMode mode)
        {
            var args = new NavigatingCancelEventArgs(uri, mode);
            if (Navigating != null) Navigating(this, args);
            if (args.Cancel)
            {
                if (NavigationStopped != null) NavigationStopped(this, new NavigationEventArgs(uri, null));
                return false;
            }
            // Going back drops the current uri, so there is no forward history. WPF keeps it for
            // GoForward.
            if (mode == NavigationMode.Back) backStack.Pop();
            else if (current != null) backStack.Push(current);
            current = uri;
            // Raised at once with null Content, where WPF raises it after loading the page and
            // passes that page.
            if (Navigated != null) Navigated(this, new NavigationEventArgs(uri, null));
            return true;
        }
    }
}
