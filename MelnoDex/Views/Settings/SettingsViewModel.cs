/*
 * Keeps an editable copy of user preferences for the settings panel (notification delay, audio
 * language, closed captions, the language prompt and the video store folder) and either commits it
 * or throws it away. Initialize copies the current values from ISettingsManager and
 * IUserInfoManager into notifying properties. Validate writes them back and closes the panel.
 * Cancel, or an EditSettingsCanceled message, runs Initialize again so pending edits are lost. The
 * store folder is tracked twice: SelectedFolderOption picks My Videos, the custom folder or the
 * folder dialog, and selectedPath holds the path that goes with the pick. A nested Listener
 * forwards messenger traffic to this instance until Dispose releases it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;
using NExtensions;
using NExtensions.Connectivity;
using NExtensions.Input;
using NExtensions.InversionOfControl;
using NExtensions.Messaging;
using NExtensions.ViewModel;
using MelnoDex.Core.Services;
using MelnoDex.Messaging;
using MelnoDex.Resources;
using MelnoDex.UserControls;
using Microsoft.Win32;
using Tuple = System.Tuple;

namespace MelnoDex.Views.Settings
{
    public class SettingsViewModel : NotifyingObject, IDisposable
    {
        #region Inner type definition

        /// <summary>
        /// Interface listener
        /// </summary>
        protected class Listener : MessageListenerBase<SettingsViewModel>
        {
            /// <summary>
            /// Each registration hands its message to one method of the target through
            /// HandleMessage; the message contents are not used.
            /// </summary>
            public Listener(SettingsViewModel target)
                : base(target)
            {
                Messenger.Register<EditSettingsCanceled>(this, mess => HandleMessage(o => o.OnEditSettingsCanceled()));
                Messenger.Register<InternetConnectivityChanged>(this, mess => HandleMessage(o => o.HandleNetworkStatusChangedMessage()));
            }
        }

        #endregion

        #region Private members

        /// <summary>
        /// Used both to build the default My Videos store and as the subfolder appended to any
        /// folder picked in the dialog.
        /// </summary>
        private const string FILMO_STORE_NAME = "MelnoDex.Player";
        /// <summary>
        /// This is the default store, the MelnoDex.Player subfolder of My Videos.
        /// InitializeFolderOptions compares paths to it by exact string, so any other spelling of
        /// it counts as a custom folder.
        /// </summary>
        private readonly string myVideosPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyVideos), FILMO_STORE_NAME);
        private bool askForLanguageEachTime;
        private string version;
        /// <summary>
        /// Rebuilt by InitializeFolderOptions; each Item2 is a tag: -1 for the current custom
        /// folder, 0 for My Videos, 1 for the entry that opens the folder dialog.
        /// </summary>
        private ObservableCollection<Tuple<string, int>> folderOptions;

        private bool isConnectionNotAvailable;

        /// <summary>
        /// Owned by this instance and released in Dispose, after which no more messages reach it.
        /// </summary>
        private Listener messageListener;
        private string selectedClosedCaption;
        /// <summary>
        /// Holds the same tag values as FolderOptions.Item2, not an index into the list.
        /// </summary>
        private int selectedFolderOption;
        private string selectedLanguage;
        private int selectedNotificationTime;
        /// <summary>
        /// The pending store root; Validate copies it to settingsManager.VideoStoreRoot. It is
        /// written through the field in several places, so those writes raise no SelectedPath
        /// notification.
        /// </summary>
        private string selectedPath;
        /// <summary>
        /// Fetched again on every Initialize.
        /// </summary>
        private ISettingsManager settingsManager;

        #endregion

        #region Constructor/Finalizer

        /// <summary>
        /// Constructor
        /// </summary>
        public SettingsViewModel()
        {
            CancelCommand = new Command(Cancel);
            ValidateCommand = new Command(Validate);
            LogoutCommand = new Command(Logout);
            // The listener is set up before Initialize, so messages can arrive as soon as the
            // constructor ends.
            messageListener = new Listener(this);
           
            Initialize();
        }

        /// <summary>
        /// Finalizer
        /// </summary>
        ~SettingsViewModel()
        {
            // Dispose(false) does not read its flag, so finalization releases the listener just as
            // an explicit Dispose does.
            Dispose(false);
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Public members

        /// <summary>
        /// Gets or sets the AskForLanguageEachTime
        /// </summary>
        public bool AskForLanguageEachTime
        {
            get { return askForLanguageEachTime; }
            set
            {
                if (askForLanguageEachTime != value)
                {
                    askForLanguageEachTime = value;
                    this.RaisePropertyChanged(n => n.AskForLanguageEachTime);
                }
            }
        }

        /// <summary>
        /// Gets the cancel command
        /// </summary>
        public Command CancelCommand { get; private set; }

        /// <summary>
        /// Gets the closed caption items
        /// </summary>
        public List<Tuple<string, string>> ClosedCaptionsItems { get; private set; }

        /// <summary>
        /// Gets the folder options
        /// </summary>
        public ObservableCollection<Tuple<string, int>> FolderOptions
        {
            get { return folderOptions; }
            set
            {
                if (folderOptions != value)
                {
                    folderOptions = value;
                    this.RaisePropertyChanged(_ => _.FolderOptions);
                }
            }
        }

        public bool IsClosedCaptionsEnabled
        {
            // Has no field of its own: SelectedLanguage raises its change notification whenever
            // the language changes.
            get { return SelectedLanguage == "fr";}
        }

        public bool IsConnectionNotAvailable
        {
            get { return isConnectionNotAvailable; }
            set
            {
                if (isConnectionNotAvailable != value)
                {
                    isConnectionNotAvailable = value;
                    this.RaisePropertyChanged(_ => _.IsConnectionNotAvailable);
                }
            }
        }

        /// <summary>
        /// Gets or sets the version
        /// </summary>
        public string Version
        {
            get { return version; }
            set
            {
                if (version != value)
                {
                    version = value;
                    this.RaisePropertyChanged(_ => _.Version);
                }
            }
        }

        /// <summary>
        /// Gets the language items
        /// </summary>
        public List<Tuple<string, string>> LanguagesItems { get; private set; }

        /// <summary>
        /// Gets the logout command
        /// </summary>
        public Command LogoutCommand { get; private set; }

        /// <summary>
        /// Gets the notification items
        /// </summary>
        public List<Tuple<string, int>> NotificationsItems { get; private set; }

        /// <summary>
        /// Gets or sets the selectedClosedCaption
        /// </summary>
        public string SelectedClosedCaption
        {
            get { return selectedClosedCaption; }
            set
            {
                if (selectedClosedCaption != value)
                {
                    selectedClosedCaption = value;
                    this.RaisePropertyChanged(_ => _.SelectedClosedCaption);
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected folder option
        /// </summary>
        public int SelectedFolderOption
        {
            get { return selectedFolderOption; }
            set
            {
                if (selectedFolderOption != value)
                {
                    // Choosing 1 starts the dialog without waiting for it. selectedPath keeps its
                    // old value until the dialog returns and ShowFolderDialog rebuilds the
                    // options.
                    selectedFolderOption = value;

                    // Brief defining a folder
                    if (selectedFolderOption == 1)
                        ShowFolderDialog().DoNotWait();

                    // First needs a -1 entry in FolderOptions; InitializeFolderOptions inserts one
                    // before it selects -1.
                    if(selectedFolderOption == 0)
                        selectedPath = myVideosPath;
                    else if(selectedFolderOption == -1)
                        selectedPath = FolderOptions.First(a => a.Item2 == -1).Item1;
                }

                // Sits outside the change check, so the notification is raised on every
                // assignment, even when the value is the same.
                this.RaisePropertyChanged(_ => _.SelectedFolderOption);
            }
        }

        /// <summary>
        /// Gets or sets the selectedLanguage
        /// </summary>
        public string SelectedLanguage
        {
            get { return selectedLanguage; }
            set
            {
                if (selectedLanguage != value)
                {
                    selectedLanguage = value;

                    // Any language other than "fr" (for example "vo") switches captions to "on",
                    // and "fr" switches them off.
                    if (selectedLanguage != "fr")
                        SelectedClosedCaption = "on";
                    else
                        SelectedClosedCaption = "off";

                    this.RaisePropertyChanged(_ => _.SelectedLanguage);

                    // IsClosedCaptionsEnabled depends on the language, so it has to be
                    // re-announced here.
                    this.RaisePropertyChanged(_ => _.IsClosedCaptionsEnabled);
                }
            }
        }

        /// <summary>
        /// Gets or sets the selectedNotificationTime
        /// </summary>
        public int SelectedNotificationTime
        {
            get { return selectedNotificationTime; }
            set
            {
                if (selectedNotificationTime != value)
                {
                    selectedNotificationTime = value;
                    this.RaisePropertyChanged(_ => _.SelectedNotificationTime);
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected path
        /// </summary>
        public string SelectedPath
        {
            get { return selectedPath; }
            set
            {
                if (selectedPath != value)
                {
                    selectedPath = value;
                    this.RaisePropertyChanged(_ => _.SelectedPath);
                }
            }
        }

        /// <summary>
        /// Gets the validate command
        /// </summary>
        public Command ValidateCommand { get; private set; }

        #endregion

        #region Private methods

        /// <summary>
        /// Cancel
        /// </summary>
        private void Cancel()
        {
            // The close request goes out before the reload. Both run on every cancel, and every
            // unsaved edit is replaced by the stored values.
            IoC.Get<IMessenger>().Send(new CloseSettingsPanelMessage());

            Initialize();
        }

        private void Dispose(bool isDisposing)
        {
            if (messageListener != null)
            {
                // The field is set to null afterwards, so a second Dispose, or the finalizer after
                // Dispose, does nothing.
                messageListener.Dispose();
                messageListener = null;
            }
        }

        /// <summary>
        /// Initialize the data
        /// </summary>
        private void Initialize()
        {

            // Also runs on cancel, so each step sets every property from the managers again rather
            // than assuming a fresh instance.
            settingsManager = IoC.Get<ISettingsManager>();
            IUserInfoManager userInfoManager = IoC.Get<IUserInfoManager>();

            // Notification items
            NotificationsItems = new List<Tuple<string, int>>
                                 {
                                     new Tuple<string, int>(Resources.Resources.Instance.SettingsView_NotificationItems_1Hours, 1),
                                     new Tuple<string, int>(Resources.Resources.Instance.SettingsView_NotificationItems_8Hours, 8),
                                     new Tuple<string, int>(Resources.Resources.Instance.SettingsView_NotificationItems_1Day, 24),
                                     new Tuple<string, int>(Resources.Resources.Instance.SettingsView_NotificationItems_2Day, 48),
                                     new Tuple<string, int>(Resources.Resources.Instance.SettingsView_NotificationItems_3Day, 72),
                                     new Tuple<string, int>(Resources.Resources.Instance.SettingsView_NotificationItems_1Week, 168),
                                 };
            // Set before the lists are complete; a stored value outside 1, 8, 24, 48, 72 or 168 is
            // kept as it is.
            SelectedNotificationTime = userInfoManager.NotificationTime;

            LanguagesItems = new List<Tuple<string, string>>
                             {
                                     new Tuple<string, string>(Resources.Resources.Instance.SettingsView_AudioLanguage_FR, "fr"),
                                     new Tuple<string, string>(Resources.Resources.Instance.SettingsView_AudioLanguage_VO, "vo"),
                             };
            // This setter forces SelectedClosedCaption to match the language. The stored caption
            // choice is therefore applied later, at the SelectedClosedCaption assignment, so it is
            // not overwritten.
            SelectedLanguage = userInfoManager.AudioLanguage;

            ClosedCaptionsItems = new List<Tuple<string, string>>
                             {
                                     new Tuple<string, string>(Resources.Resources.Instance.SettingsView_ClosedCaptionLanguage_None, "off"),
                                     new Tuple<string, string>(Resources.Resources.Instance.SettingsView_ClosedCaptionLanguage_FR, "on")
                                       
                             };

            // Assigned directly because the SelectedFolderOption setter skips its path update when
            // the tag does not change. For example, a reload with the custom folder still selected
            // keeps -1, and the path would otherwise stay at an edited value.
            selectedPath = settingsManager.VideoStoreRoot;
            InitializeFolderOptions(settingsManager.VideoStoreRoot);

            // Must come after SelectedLanguage, whose setter would otherwise reset it to the
            // default for the language.
            SelectedClosedCaption = userInfoManager.ClosedCaptionLanguage;
            AskForLanguageEachTime = userInfoManager.AskForLanguageEachTime;
            // Produces text such as "V 1.2" from the manager's version string.
            Version = string.Format("V {0}", settingsManager.Version);
        }

        /// <summary>
        /// Initialize folders options
        /// </summary>
        /// <param name="path"></param>
        private void InitializeFolderOptions(string path)
        {
            // A new collection replaces the old one each time, so the FolderOptions notification
            // fires and the bound list reloads.
            FolderOptions = new ObservableCollection<Tuple<string, int>>
                            {
                                new Tuple<string, int>(Resources.Resources.Instance.SettingsView_Store_MyVideos, 0),
                                new Tuple<string, int>(Resources.Resources.Instance.SettingsView_Store_DefiningFolder, 1),
                            };

            if (path == myVideosPath)
            {
                SelectedFolderOption = 0;
            }
            else
            {
                // A custom path is shown by its own text as the first entry. For
                // D:\Films\MelnoDex.Player the list becomes that path (-1), My Videos (0), and the
                // define-folder entry (1).
                FolderOptions.Insert(0, new Tuple<string, int>(path, -1));
                // From a previous tag of 0 or 1 this reassigns selectedPath from the new -1 entry,
                // which holds the path just passed in.
                SelectedFolderOption = -1;
            }

        }

        /// <summary>
        /// Logout
        /// </summary>
        private void Logout()
        {
            IUserInfoManager userInfoManager = IoC.Get<IUserInfoManager>();
            // The panel is asked to close first, then the user manager logs out; no pending
            // settings are saved.
            IoC.Get<IMessenger>().Send(new CloseSettingsPanelMessage());

            userInfoManager.Logout();
        }

        /// <summary>
        /// Called when edit is canceled
        /// </summary>
        private void OnEditSettingsCanceled()
        {
            // The same reload as Cancel, but without sending a close message.
            Initialize();
        }

        /// <summary>
        /// Show folder selection dialog
        /// </summary>
        private async Task ShowFolderDialog()
        {
            // The dialog opens at the current path, and its result replaces the field directly.
            this.selectedPath = await new NExtensions.FolderBrowser.FolderBrowserDialog().Show(this.selectedPath, false);

            // A chosen folder gets the store name appended unless it already ends with it, e.g.
            // D:\Films becomes D:\Films\MelnoDex.Player.
            if (this.selectedPath != null && !this.selectedPath.EndsWith(FILMO_STORE_NAME))
            {
                this.selectedPath = Path.Combine(this.selectedPath, FILMO_STORE_NAME);
            }

            // Rebuilding the options makes the chosen folder the -1 entry and selects it. This
            // moves SelectedFolderOption off 1, so picking the define-folder entry again opens the
            // dialog again.
            this.InitializeFolderOptions(this.selectedPath);
        }

        /// <summary>
        /// Validate
        /// </summary>
        private void Validate()
        {
            IUserInfoManager userInfoManager = IoC.Get<IUserInfoManager>();

            // Only this method saves anything; until it runs, every change stays in this view
            // model.
            settingsManager.VideoStoreRoot = selectedPath;
            userInfoManager.NotificationTime = SelectedNotificationTime;
            userInfoManager.ClosedCaptionLanguage = SelectedClosedCaption;
            userInfoManager.AudioLanguage = SelectedLanguage;
            userInfoManager.AskForLanguageEachTime = AskForLanguageEachTime;

            // The panel closes only after all five values have been written.
            IoC.Get<IMessenger>().Send(new CloseSettingsPanelMessage());
        }

        private void HandleNetworkStatusChangedMessage()
        {
            // The property is the inverse of HasInternetAccess and is read again from the
            // connectivity service on each message.
            IsConnectionNotAvailable = !IoC.Get<INetworkConnectivity>().HasInternetAccess;
        }
        #endregion
    }
}
