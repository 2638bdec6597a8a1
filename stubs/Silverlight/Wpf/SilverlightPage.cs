// Stand-in for Silverlight's Page (System.Windows.Controls.Navigation), whose frame calls OnNavigatedTo when the
// page becomes its content and OnNavigatedFrom when it is left; WPF's Page has neither. The page follows the
// application's Navigated events to call them, for as long as it can be shown again.
using System.Windows.Navigation;

namespace System.Windows.Controls
{
    public class SilverlightPage : Page
    {
        private object navigator;

        public SilverlightPage()
        {
            if (Application.Current != null) Application.Current.Navigated += OnApplicationNavigated;
        }

        protected virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected virtual void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        private void OnApplicationNavigated(object sender, NavigationEventArgs e)
        {
            if (e.Content == this)
            {
                navigator = e.Navigator;
                OnNavigatedTo(e);
            }
            else if (navigator != null && e.Navigator == navigator)
            {
                navigator = null;
                // A page the journal keeps alive is navigated to again.
                if (!KeepAlive) Application.Current.Navigated -= OnApplicationNavigated;
                OnNavigatedFrom(e);
            }
        }
    }
}
