/*
 * Shows either a splash screen or a spinner, chosen at construction, around hosted content that is
 * redirected into an inner ContentControl. A storyboard-completed handler later collapses the
 * splash screen on the dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace MelnoDex
{
    public partial class Shell : UserControl
    {
        private bool completed;
        private bool displaySplashscreen;

        public Shell()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chaining to this() runs InitializeComponent first, so the named elements exist before
        /// their visibility is set; exactly one of splash screen and spinner ends up visible.
        /// </summary>
        public Shell(bool displaySplashscreen) : this()
        {
            this.displaySplashscreen = displaySplashscreen;

            if (displaySplashscreen)
            {
                Splashscreen.Visibility = Visibility.Visible;
                spinner.Visibility = Visibility.Collapsed;
            }
            else
            {
                Splashscreen.Visibility = Visibility.Collapsed;
                spinner.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Hides UserControl.Content so setting Content fills the inner ContentControl instead of
        /// replacing the control's own tree.
        /// </summary>
        public new object Content
        {
            get { return ContentControl.Content; }
            set { ContentControl.Content = value; }
        }

        private void OnHideSplashscreenStoryboardCompleted(object sender, EventArgs e)
        {
            // BeginInvoke queues the collapse to run later on the UI thread instead of inside the
            // completion callback.
            Dispatcher.BeginInvoke(new Action(() =>
                {
                    Splashscreen.Visibility = Visibility.Collapsed;
                }));
        }
    }
}
