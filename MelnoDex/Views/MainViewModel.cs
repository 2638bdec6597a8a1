/*
 * View model for the main window. It exposes download count and progress, offline status, a
 * recommendation background image and the settings-pane visual state for binding, and it asks for
 * confirmation before the window closes while downloads are active. The constructor hooks
 * application and window events and registers a nested listener for messenger notifications. It
 * then pulls initial download and network values from services resolved through IoC. Incoming
 * messages are routed back to private handlers that refresh the properties, and each setter raises
 * change notifications only when the value differs.
 */
using System;
using System.Windows;
using MelnoDex.Common;
using MelnoDex.Core;
using MelnoDex.Core.Player;
using MelnoDex.UserControls;
using MelnoDex.Xaml.Common;
using MelnoDex.Messaging;
using MelnoDex.Core.Messaging;
using GalaSoft.MvvmLight.Messaging;
using NExtensions;
using NExtensions.Connectivity;
using NExtensions.Input;
using NExtensions.InversionOfControl;
using NExtensions.Messaging;
using NExtensions.ViewModel;
using Microsoft.Runtime.CompilerServices;
using MelnoDex.Helpers;

namespace MelnoDex.Views
{
    public class MainViewModel : NotifyingObject
    {
        #region Nested Classes

        /// <summary>
        /// Subscribes to five message types and hands a lambda to HandleMessage so the work runs
        /// against the target view model; only the BackgroundImageChanged handler uses the message
        /// payload.
        /// </summary>
        protected class Listener : MessageListenerBase<MainViewModel>
        {
            public Listener(MainViewModel target) : base(target)
            {
                Messenger.Register<DownloadProgressChanged>(this, mess => HandleMessage(o => o.UpdateDownloadValues()));
                Messenger.Register<DownloadStateChanged>(this, mess => HandleMessage(o => o.UpdateDownloadValues()));
                Messenger.Register<CloseSettingsPanelMessage>(this, mess => HandleMessage(o => o.HandleCloseSettingsPanelMessage()));
                Messenger.Register<BackgroundImageChanged>(this, mess => HandleMessage(o => o.HandleBackgroundImageChangedMessage(mess)));
                Messenger.Register<InternetConnectivityChanged>(this, mess => HandleMessage(o => o.HandleInternetConnectivityChanged()));
            }
        }

        /// <summary>
        /// The member names double as visual state names through ToString, so renaming one changes
        /// the string that CurrentVisualState carries.
        /// </summary>
        enum VisualStates
        {
            Normal,
            SettingsPane,
        }

        #endregion

        #region Fields

        int activeDownloadCount;
        int averageDownloadProgress;
        string currentVisualState;
        bool isCloseConfirmed;
        bool isMessageOpened;
        bool isOffline;
        /// <summary>
        /// Created once in the constructor and never replaced, so the registrations it made there
        /// last as long as the view model.
        /// </summary>
        readonly Listener messageListener;
        string recommendationImageUri;

        #endregion

        #region Constructors

        /// <summary>
        /// Application.Current.MainWindow must already exist, since its Closing event is hooked
        /// here. The visual state starts as Normal, and Load and UpdateNetworkStatus seed the
        /// download and offline properties before any message arrives.
        /// </summary>
        public MainViewModel()
        {
            Application.Current.UnhandledException += OnApplicationUnhandledException;
            Application.Current.MainWindow.Closing += OnMainWindowClosing;

            messageListener = new Listener(this);

            ShowSettingsPaneCommand = new Command(ShowSettingsPanel);
            HideSettingsPaneCommand = new Command(HideSettingsPanel);
            ShowCurrentDownloadsCommand = new Command(ShowCurrentDownloads);

            CurrentVisualState = VisualStates.Normal.ToString();

            Load();
            UpdateNetworkStatus();
        }

        #endregion

        #region Properties

        public int ActiveDownloadCount
        {
            get
            {
                return activeDownloadCount;
            }
            set
            {
                if (activeDownloadCount != value)
                {
                    activeDownloadCount = value;
                    // HasDownloadInProgress and DownloadingString are computed from this count and
                    // have no setters, so their notifications are raised here. For example, going
                    // from 0 to 2 flips HasDownloadInProgress to true and switches
                    // DownloadingString to the plural resource.
                    this.RaisePropertyChanged(_ => ActiveDownloadCount);
                    this.RaisePropertyChanged(_ => HasDownloadInProgress);
                    this.RaisePropertyChanged(_ => DownloadingString);
                }
            }
        }

        public int AverageDownloadProgress
        {
            get
            {
                return averageDownloadProgress;
            }
            set
            {
                if (averageDownloadProgress != value)
                {
                    averageDownloadProgress = value;
                    this.RaisePropertyChanged(_ => AverageDownloadProgress);
                }
            }
        }

        public string CurrentVisualState
        {
            get
            {
                return currentVisualState;
            }
            set
            {
                if (currentVisualState == value)
                {
                    return;
                }
                currentVisualState = value;
                this.RaisePropertyChanged(_ => CurrentVisualState);
            }
        }

        public string DownloadingString
        {
            get
            {
                // Only counts above one use the plural format; 0 and 1 both use the singular
                // resource, with the count substituted.
                if (ActiveDownloadCount > 1)
                    return string.Format(Resources.Resources.Instance.MainView_DownloadsInProgress, ActiveDownloadCount);
                else
                    return string.Format(Resources.Resources.Instance.MainView_DownloadInProgress, ActiveDownloadCount);
            }
        }

        public bool HasDownloadInProgress
        {
            get
            {
                return ActiveDownloadCount > 0;
            }
        }

        public Command HideSettingsPaneCommand { get; private set; }

        public bool IsOffline
        {
            get
            {
                return isOffline;
            }
            set
            {
                if (isOffline != value)
                {
                    isOffline = value;
                    this.RaisePropertyChanged(_ => IsOffline);
                }
            }
        }

        public string RecommendationImageUri
        {
            get
            {
                return recommendationImageUri;
            }
            set
            {
                if (recommendationImageUri != value)
                {
                    recommendationImageUri = value;
                    this.RaisePropertyChanged(_ => RecommendationImageUri);
                }
            }
        }

        public Command ShowCurrentDownloadsCommand { get; private set; }

        public Command ShowSettingsPaneCommand { get; private set; }

        #endregion

        #region Private Methods

        void HandleBackgroundImageChangedMessage(BackgroundImageChanged mess)
        {
            // The image is updated when the message is not for the home page, or when it is and
            // navigation is currently at /Home/HomeView. A home-page message that arrives while
            // another page is shown is ignored.
            if (
                (
                    (
                        Application.Current.Host.NavigationState == "/Home/HomeView"
                    ) 
                        && mess.IsHomePage
                )
                || (!mess.IsHomePage)
                )
            {
                // A null PictureUrl clears the image URI rather than keeping the previous one.
                RecommendationImageUri = mess.Video.PictureUrl == null ? null : mess.Video.PictureUrl.ToString();
            }
        }

        void HandleCloseSettingsPanelMessage()
        {
            HideSettingsPanel();
        }

        void HandleInternetConnectivityChanged()
        {
            UpdateNetworkStatus();
        }

        /// <summary>
        /// Also reached through CloseSettingsPanelMessage, so every close of the pane, whether by
        /// command or by message, broadcasts EditSettingsCanceled.
        /// </summary>
        void HideSettingsPanel()
        {
            CurrentVisualState = VisualStates.Normal.ToString();

            IoC.Get<IMessenger>().Send(new EditSettingsCanceled());
        }

        void Load()
        {
            // Get how much downloads there are in the download manager
            UpdateDownloadValues();
        }

        async void OnApplicationUnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // Handled is set before the await because an async void handler returns to its caller
            // at the first await. Any exception raised while showing the error is swallowed, so it
            // cannot re-enter this handler.
            e.Handled = true;
            try
            {
                await ExceptionManager.ShowError(e.ExceptionObject);
            }
            catch 
            {
                // Nothing to do, I don't want recursives and infinite loops!
            }
        }

        async void OnMainWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // On the first close attempt with active downloads, Cancel is set synchronously,
            // because the close decision is read before the awaited dialog finishes; a
            // confirmation showing the download count is then displayed. If the user accepts,
            // isCloseConfirmed is set and Close is called again, and that second Closing skips
            // this block and reaches the placement store below. While the dialog is open,
            // isMessageOpened cancels any further close attempts.
            if (!isCloseConfirmed)
            {
                if (isMessageOpened)
                {
                    e.Cancel = true;
                }
                else if (ActiveDownloadCount > 0)
                {
                    e.Cancel = true;
                    isMessageOpened = true;
                    ConfirmationControl confirmation = new ConfirmationControl();
                    if (await confirmation.Show("Attention,", ActiveDownloadCount + " téléchargement est en cours", "Etes-vous sûr de vouloir quitter l'application ?", "Quitter", false))
                    {
                        isCloseConfirmed = true;
                        Application.Current.MainWindow.Close();
                    }
                    isMessageOpened = false;
                }
            }
            // A close let through stores the window's placement.
            if (!e.Cancel)
            {
                // The placement is taken from Left, Top, ActualWidth and ActualHeight, and the
                // maximized state is passed separately.
                Window window = Application.Current.MainWindow;
                ((App)Application.Current).StoreWindowProperties(window.WindowState == WindowState.Maximized, new Rect(window.Left, window.Top, window.ActualWidth, window.ActualHeight));
            }
        }

        void ShowCurrentDownloads()
        {
            IoC.Get<IMessenger>().Send(new ShowCurrentDownloads());
        }

        void ShowSettingsPanel()
        {
            CurrentVisualState = VisualStates.SettingsPane.ToString();
        }

        /// <summary>
        /// Called at load and on every download progress or state message; both values come
        /// straight from the download service.
        /// </summary>
        void UpdateDownloadValues()
        {
            IDownloadService svc = IoC.Get<IDownloadService>();
            ActiveDownloadCount = svc.GetActiveVideoDownloadsCount();
            AverageDownloadProgress = svc.GetActiveDownloadsProgress();
        }

        void UpdateNetworkStatus()
        {
            INetworkConnectivity connectivity = IoC.Get<INetworkConnectivity>();

            // IsOffline is the inverse of HasInternetAccess and is refreshed at construction and
            // on each connectivity message.
            IsOffline = !connectivity.HasInternetAccess;
        }

        #endregion
    }
}
