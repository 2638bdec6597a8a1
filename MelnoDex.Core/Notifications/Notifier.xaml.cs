/*
 * Shows video notifications one at a time in a small notification window. Show is the entry point:
 * when no window is up it marks one as active and builds a NotificationWindow on the UI dispatcher
 * holding a Notifier, otherwise it queues the video and type. Each window's Closed handler clears
 * the shared static state and shows the next queued item, so the queue drains in arrival order. A
 * Notifier picks its visual state from the notification type and, when clicked, brings the main
 * window forward and opens the video's details.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using MelnoDex.Core.Model;
using NExtensions.InversionOfControl;
using System.Collections.Generic;
using System.Linq;
using NExtensions.Navigation;

namespace MelnoDex.Core.Notifications
{
    /// <summary>
    /// Notifier control : It is shown inside a notification window
    /// </summary>
    public partial class Notifier : UserControl
    {
        /// <summary>
        /// Passed to NotificationWindow.Show as milliseconds, so each notification stays up to five
        /// seconds unless closed earlier.
        /// </summary>
        private const int notificationDuration = 5000;

        private VideoItem video;

        /// <summary>
        /// Shared by all calls, filled only while a notification is active and drained by one item
        /// each time a window closes.
        /// </summary>
        private static Queue<Tuple<VideoItem, NotificationType>> notificationsToShow = new Queue<Tuple<VideoItem,NotificationType>>();

        public Notifier()
        {
            this.InitializeComponent();
        }

        public Notifier(VideoItem video, NotificationType type)
            : this()
        {
            this.video = video;

            this.movieTitleText.Text = video.Title;

            this.movieImage.Source = new BitmapImage(this.video.SmallPosterUrl);

            // Each known type moves to its matching visual state, and any other value leaves the
            // control in its default state.
            switch (type)
            {
                case NotificationType.DownloadStarted:
                    VisualStateManager.GoToState(this, RecordAdded.Name, true);
                    break;
                case NotificationType.VideoReadyToPlay:
                    VisualStateManager.GoToState(this, ReadyToPlay.Name, true);
                    break;
                case NotificationType.DownloadCompleted:
                    VisualStateManager.GoToState(this, Completed.Name, true);
                    break;
                default:
                    break;
            }
        }

        private static NotificationWindow currentNotification;

        /// <summary>
        /// True from the moment Show accepts a notification until its window closes, and while true
        /// new requests are queued.
        /// </summary>
        private static bool hasActiveNotification;

        public static void Show(VideoItem video, NotificationType type)
        {
            if (!hasActiveNotification)
            {
                // Set before dispatching, not inside the UI callback, so calls arriving before the
                // window exists are queued instead of opening a second window.
                hasActiveNotification = true;
                try
                {
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        NotificationWindow notifWindow = new NotificationWindow()
                        {
                            Height = 100,
                            Width = 376
                        };
                        notifWindow.Content = new Notifier(video, type);

                        // Starts as null so the lambda can refer to itself and unsubscribe once
                        // the window closes.
                        EventHandler hdl = null;
                        hdl = (s, e) =>
                        {
                            notifWindow.Closed -= hdl;
                            currentNotification = null;
                            hasActiveNotification = false;
                            if (notificationsToShow.Any())
                            {
                                var tuple = notificationsToShow.Dequeue();
                                // Runs with the flag already cleared, so the dequeued item is
                                // displayed rather than queued again.
                                Show(tuple.Item1, tuple.Item2);

                            }

                        };
                        notifWindow.Closed += hdl;
                        currentNotification = notifWindow;
                        notifWindow.Show(notificationDuration);
                    });
                }
                catch
                {
                    // Clears the flag if dispatching throws, so later calls are not all queued
                    // behind a window that never opened.
                    hasActiveNotification = false;
                }
            }
            else
            {
                notificationsToShow.Enqueue(Tuple.Create(video, type));
            }

        }

        private void OnCloseButtonClick(object sender, RoutedEventArgs e)
        {
            if (currentNotification != null)
            {
                // Closing raises the Closed handler set in Show, which then shows the next queued
                // notification.
                currentNotification.Close();
            }
        }

        private void OnLayoutRootGridMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A minimized main window is set to maximized, not to its earlier size, before it is
            // activated.
            if (Application.Current.MainWindow.WindowState == WindowState.Minimized)
            {
                Application.Current.MainWindow.WindowState = WindowState.Maximized;
            }

            Application.Current.MainWindow.Activate();
            // We are navigating to the video details
            IoC.Get<NavigationService>().Navigate<VideoItem>(new Uri("/Details/DetailsView", UriKind.Relative), this.video, null, null);

            if (currentNotification != null)
            {
                // Closing after navigating also lets the Closed handler move on to the next queued
                // notification.
                currentNotification.Close();
            }
        }
    }
}
