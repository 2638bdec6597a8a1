namespace MelnoDex.Views.Home
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Navigation;
    using MelnoDex.Utils;

    public partial class HomeView : CorePage
    {
        /// <summary>
        /// The threshold between displaying the smaller and bigger layout.
        /// </summary>
        private const int MIN_SIZE_THRESHOLD = 950;

        public HomeView()
        {
            this.InitializeComponent();
            this.SizeChanged += this.OnHomeViewSizeChanged;
        }

        /// <summary>
        /// Passes the deeplink state to the view model and resets it.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            var homeViewModel = this.ViewModel as HomeViewModel;

            if (homeViewModel != null)
            {
                // Read the flag before clearing it; in the other order the view model would always
                // see false.
                homeViewModel.IsDeeplinkLoading = DeeplinkHandler.IsSkipHomeView;
                DeeplinkHandler.IsSkipHomeView = false;
            }

            base.OnNavigatedTo(e);
        }

        /// <summary>
        /// Stop Deeplinking
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // The flag is also cleared when leaving the page, so a later visit never reuses a
            // stale direct-link state.
            DeeplinkHandler.IsSkipHomeView = false;
            base.OnNavigatedFrom(e);
        }

        /// <summary>
        /// Updates the state of the view based on the Width of the view
        /// </summary>
        private void ComputeSizeState()
        {
            if (this.ActualWidth > MIN_SIZE_THRESHOLD)
            {
                VisualStateManager.GoToState(this, this.NormalSize.Name, true);
            }
            else
            {
                VisualStateManager.GoToState(this, this.MinimumSize.Name, true);
            }
        }

        /// <summary>
        /// Updates the state of the view based on the Width of the control
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event data.</param>
        private void OnHomeViewSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Reapply the layout only when the width crosses the threshold, so resizes that stay
            // on one side skip the state change. Example: 900 to 1000 gives signs -1 and +1 and
            // switches to NormalSize. Landing exactly on 950 gives sign 0, which still counts as a
            // change and shows MinimumSize, because ComputeSizeState needs a width strictly above
            // 950.
            if (Math.Sign(e.PreviousSize.Width - MIN_SIZE_THRESHOLD) != Math.Sign(e.NewSize.Width - MIN_SIZE_THRESHOLD))
            {
                this.ComputeSizeState();
            }
        }

        /// <summary>
        /// Causes the listbox to scroll horizontally instead of vertically.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event data.</param>
        private void OnListBoxMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var listBox = sender as ListBox;
            if (listBox == null)
            {
                return;
            }

            // This expects the template's first child to hold the ScrollViewer as its own first
            // child; any other template just skips scrolling.
            var listBoxBorder = VisualTreeHelper.GetChild(listBox, 0);
            if (listBoxBorder == null)
            {
                return;
            }

            var scrollViewer = VisualTreeHelper.GetChild(listBoxBorder, 0) as ScrollViewer;
            if (scrollViewer == null)
            {
                return;
            }

            // A positive Delta (wheel forward) moves left, by the wheel delta in pixels. Example:
            // offset 300, Delta 120 gives 180.
            scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset - e.Delta);
        }
    }
}
