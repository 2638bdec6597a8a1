/*
 * Wraps a VideoItem for binding and keeps it in step with the messages sent about it. The nested
 * Listener passes download state, download progress, licence state and PlayReady header messages
 * to the Handle methods. Each handler ignores messages for other ids. Assigning Video copies its
 * state into knownState and starts a licence check, whose answer sets HasValidLicense. The
 * commands work through IRecordedVideosManager, IDownloadService and IMelnoDexService. In
 * DoDownload, the licence check ends before the record and download are added.
 */
using System;
using System.Windows;
using MelnoDex.Core;
using MelnoDex.Core.Messaging;
using MelnoDex.Core.Impl.Services;
using MelnoDex.Core.Model;
using MelnoDex.Core.Model.MelnoDexApi;
using MelnoDex.Helpers;
using MelnoDex.Messaging;
using MelnoDex.UserControls;
using MelnoDex.Views.Player;
using GalaSoft.MvvmLight.Messaging;
using MelnoDex.Core.Notifications;
using MelnoDex.Core.Services;
using MelnoDex.Utils;
using NExtensions;
using NExtensions.Input;
using NExtensions.InversionOfControl;
using NExtensions.Messaging;
using NExtensions.Navigation;
using NExtensions.ViewModel;

namespace MelnoDex.ViewModels
{
    /// <summary>
    /// One video of a list: its download state and its licences on this machine, and the commands to download,
    /// play and view it.
    /// </summary>
    public class VideoViewModel : NotifyingObject
    {
        /// <summary>
        /// Registers one handler per message type, and each handler calls back into the view model
        /// it was built for.
        /// </summary>
        protected class Listener : MessageListenerBase<VideoViewModel>
        {
            public Listener(VideoViewModel target) : base(target)
            {
                Messenger.Register<DownloadStateChanged>(this, mess => HandleMessage(o => o.HandleDownloadStateChanged(mess)));
                Messenger.Register<DownloadProgressChanged>(this, mess => HandleMessage(o => o.HandleDownloadProgressChanged(mess)));
                Messenger.Register<LicenseStateChangedMessage>(this, mess => HandleMessage(o => o.HandleLicenseStateChanged(mess)));
                Messenger.Register<PlayReadyHeaderMessage>(this, mess => HandleMessage(o => o.HandlePlayReadyHeader(mess)));
            }
        }

        /// <summary>
        /// Held in a field so that the listener lives as long as the view model.
        /// </summary>
        private readonly Listener messageListener;
        private bool hasValidLicense;
        /// <summary>
        /// Set once and never reset, even when Video changes, so the ready-to-play toast shows at
        /// most once per view model.
        /// </summary>
        private bool isReadyToPlayNotified;
        /// <summary>
        /// The download state this view model last saw for its video. Comparing it with an incoming
        /// Completed state decides whether the completion toast is shown.
        /// </summary>
        private DownloadState knownState;
        private VideoItem video;

        public VideoViewModel()
        {
            messageListener = new Listener(this);
            DownloadCommand = new Command(DoDownload);
            PlayVideoCommand = new Command(() => DeeplinkHandler.PlayMovie(Video));
            DeleteCommand = new Command(DoDelete);
            RemoveCommand = new Command(DoRemove);
            // The VideoItem is passed as the navigation context, which DetailsViewModel.Load reads
            // back as its item.
            ViewDetailCommand = new Command(() => IoC.Get<NavigationService>().Navigate(new Uri("/Details/DetailsView?contentId=" + Video.Id, UriKind.Relative), Video));
        }

        public VideoItem Video
        {
            get { return video; }
            set
            {
                if (video != value)
                {
                    video = value;
                    // Starting from the item's own state means a video that is already Completed
                    // when it is assigned does not raise a second completion toast.
                    knownState = video == null ? DownloadState.Undefined : video.State;
                    this.RaisePropertyChanged(o => o.Video);
                    // The licences are read again and come back with LicenseStateChangedMessage.
                    if (video != null && video.KID.HasValue)
                    {
                        IoC.Get<ILicensesManager>().CheckLicense(video.KID.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Title, DateAdded, TrailerUrl and DownloadState read through Video, so Video must be set
        /// before they are bound.
        /// </summary>
        public string Title
        {
            get { return Video.Title; }
        }

        public DateTime? DateAdded
        {
            get { return Video.DateAdded; }
        }

        public Uri TrailerUrl
        {
            get { return Video.TrailerUrl; }
        }

        /// <summary>
        /// The change of this property is raised by hand wherever the state is changed here
        /// (DoDelete and HandleDownloadStateChanged).
        /// </summary>
        public DownloadState DownloadState
        {
            get { return Video.State; }
        }

        /// <summary>
        /// True while this machine holds a licence for the video's key id.
        /// </summary>
        public bool HasValidLicense
        {
            get { return hasValidLicense; }
            private set
            {
                if (hasValidLicense != value)
                {
                    hasValidLicense = value;
                    this.RaisePropertyChanged(o => o.HasValidLicense);
                }
            }
        }

        public Command DownloadCommand { get; private set; }

        public Command PlayVideoCommand { get; protected set; }

        public Command ViewDetailCommand { get; private set; }

        /// <summary>
        /// Deletes the copy downloaded on this machine.
        /// </summary>
        public Command DeleteCommand { get; private set; }

        /// <summary>
        /// Removes the video from the user's account.
        /// </summary>
        public Command RemoveCommand { get; private set; }

        /// <summary>
        /// RemoveRecord cancels the download and deletes the description, poster and movie, but the
        /// item stays in this view model so it can be downloaded again.
        /// </summary>
        private async void DoDelete()
        {
            var strings = Resources.Resources.Instance;
            if (!await new ConfirmationControl().Show(strings.DetailsView_Delete_Button, strings.VideoViewModel_ConfirmDelete_Description1, strings.VideoViewModel_ConfirmDelete_Description2, strings.VideoViewModel_ConfirmDelete_DeleteButton, false))
                return;
            IoC.Get<IRecordedVideosManager>().RemoveRecord(Video);
            // Resetting knownState along with the item means a later download that completes
            // raises the completion toast again.
            Video.State = knownState = DownloadState.NotStarted;
            this.RaisePropertyChanged(o => o.DownloadState);
            IoC.Get<IMessenger>().Send(new VideoDeleted { Video = Video, LocalDelete = true });
        }

        /// <summary>
        /// Removal on the server comes first; only after it succeeds is the local record dropped.
        /// </summary>
        private async void DoRemove()
        {
            var strings = Resources.Resources.Instance;
            if (!await new ConfirmationControl().Show(strings.DetailsView_Remove_Button, strings.VideoViewModel_ConfirmRemove_Description1, strings.VideoViewModel_ConfirmRemove_Description2, strings.VideoViewModel_ConfirmRemove_RemoveButton, false))
                return;
            try
            {
                await IoC.Get<IMelnoDexService>().RemoveUserMovieAsync(IoC.Get<IUserInfoManager>().ClientId, Video.Id);
            }
            catch (Exception ex)
            {
                // On failure, the local record and files are kept and the error is shown to the
                // user.
                ExceptionManager.ShowError(ex).DoNotWait();
                return;
            }
            // Unlike DoDelete, this leaves Video.State unchanged.
            IoC.Get<IRecordedVideosManager>().RemoveRecord(Video);
            IoC.Get<IMessenger>().Send(new VideoDeleted { Video = Video, LocalDelete = false });
        }

        /// <summary>
        /// Records the video and downloads it into the store: a smooth streaming manifest as a smooth video,
        /// anything else as a plain file.
        /// </summary>
        public async void DoDownload()
        {
            // Without a download uri there is nothing to fetch, so the user is told and nothing is
            // recorded.
            if (Video.DownloadUri == null)
            {
                MessageBox.Show(Resources.Resources.Instance.VideoViewModel_CanNotDownload);
                return;
            }
            // A protected video is downloaded only with its persistent licence.
            if (Video.KID.HasValue)
            {
                var messenger = IoC.Get<IMessenger>();
                messenger.Send(new LicenseCheckingMessage { VideoViewModel = this });
                try
                {
                    // Passing false makes EnsureLicense return at once when a licence is already
                    // held, and otherwise ask for a persistent one. Any refusal throws, which
                    // stops the download.
                    await PlayerViewModel.EnsureLicense(Video, false, Video.KID.Value);
                }
                catch (LicenseException ex)
                {
                    PlayerViewModel.ShowLicenseError(ex.LicenseResponse);
                    return;
                }
                catch (Exception ex)
                {
                    ExceptionManager.ShowError(ex).DoNotWait();
                    return;
                }
                finally
                {
                    // Sent in finally, so every LicenseCheckingMessage is followed by this one,
                    // whether the check succeeded, was refused or failed.
                    messenger.Send(new LicenseCheckedMessage());
                }
            }
            var recordedVideosManager = IoC.Get<IRecordedVideosManager>();
            // The description is written before the download starts, so the state messages of the
            // download find the video in the records. AddRecord does nothing for a video that is
            // already recorded.
            recordedVideosManager.AddRecord(Video);
            // For example, …/movie.ism/Manifest ends with /Manifest and is downloaded as smooth,
            // while …/movie.mp4 is downloaded as a plain file.
            var isSmooth = Video.DownloadUri.AbsolutePath.EndsWith("/Manifest", StringComparison.OrdinalIgnoreCase);
            // The target is the store root joined with the id, the same path that RemoveRecord
            // deletes as both a folder and a file.
            IoC.Get<IDownloadService>().AddDownload(Video.Id, Video.DownloadUri, recordedVideosManager.GetMovieFilePath(Video),
                isSmooth ? DownloadType.DownloadSmoothVideo : DownloadType.DownloadFull, false, Video.Quality);
            Notify(NotificationType.DownloadStarted);
        }

        /// <summary>
        /// Shows the toast of the download when the settings allow it.
        /// </summary>
        private void Notify(NotificationType type)
        {
            if (IoC.Get<ISettingsManager>().DisplayNotifications)
            {
                Notifier.Show(Video, type);
            }
        }

        private void HandleDownloadStateChanged(DownloadStateChanged mess)
        {
            // The poster is downloaded under the same id, so the uri tells the movie's download.
            if (Video != null && mess.Id == Video.Id && mess.DownloadUri == Video.DownloadUri)
            {
                // The records may have set the state of the same item already, so the state this view model
                // last knew tells whether the download was completed before.
                var wasCompleted = knownState == DownloadState.Completed;
                knownState = mess.State;
                Video.State = mess.State;
                this.RaisePropertyChanged(o => o.DownloadState);
                // For example, going from Downloading to Completed shows the toast; a second
                // Completed message finds wasCompleted true and shows nothing.
                if (mess.State == DownloadState.Completed && !wasCompleted)
                {
                    Notify(NotificationType.DownloadCompleted);
                }
            }
        }

        private void HandleDownloadProgressChanged(DownloadProgressChanged mess)
        {
            // Matches on id only, without the uri check used for state changes. The progress value
            // is taken from the download service rather than from the message.
            if (Video != null && mess.Id == Video.Id)
            {
                Video.ProgressValue = IoC.Get<IDownloadService>().GetDownloadProgress(Video.Id, Video.DownloadUri);
                // Once the video is ready to play it stays ready: a later message with false does
                // not clear it.
                Video.IsReadyToPlay |= mess.IsReadyToPlay;
                if (mess.IsReadyToPlay && !isReadyToPlayNotified)
                {
                    isReadyToPlayNotified = true;
                    Notify(NotificationType.VideoReadyToPlay);
                }
            }
        }

        /// <summary>
        /// A downloaded video's manifest names its key when the video had none.
        /// </summary>
        private void HandlePlayReadyHeader(PlayReadyHeaderMessage mess)
        {
            if (Video != null && mess.Id == Video.Id && !Video.KID.HasValue)
            {
                // ExtractKID may give no key; in that case no licence check is started.
                Video.KID = PlayReady.ExtractKID(mess.Header);
                if (Video.KID.HasValue)
                {
                    IoC.Get<ILicensesManager>().CheckLicense(Video.KID.Value);
                }
            }
        }

        private void HandleLicenseStateChanged(LicenseStateChangedMessage mess)
        {
            if (Video != null && Video.KID == mess.KeyId)
            {
                // An answer with a null or empty licence list counts as no valid licence.
                HasValidLicense = mess.Licenses != null && mess.Licenses.Length > 0;
            }
        }
    }
}
