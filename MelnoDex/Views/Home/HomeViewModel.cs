/*
 * Backs the home page: it loads the signed-in user's videos, favourites and recommendations,
 * derives bonus entries from the videos, and exposes filtered, sorted and searched views of them
 * with count labels for the tabs and filters. MyVideos is the shared source: FilteredVideos and
 * SearchedVideos are rebuilt from it whenever it changes, or when the filter, sort or search text
 * changes. Loading starts on the UI dispatcher after construction and first checks sign-in,
 * showing a login dialog if needed. A nested listener turns messenger messages into reloads,
 * in-place adds and removes, download pausing and filter changes. Reloads of MyVideos are
 * serialised with the isUserMovieLoading flag, which other paths poll before touching the
 * collection.
 */
namespace MelnoDex.Views.Home
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;

    using MelnoDex.Core;
    using MelnoDex.Core.Messaging;
    using MelnoDex.Core.Model;
    using MelnoDex.Core.Services;
    using MelnoDex.Helpers;
    using MelnoDex.Messaging;
    using Resources = MelnoDex.Resources;
    using MelnoDex.UserControls;
    using MelnoDex.Utils;
    using MelnoDex.ViewModels;

    using GalaSoft.MvvmLight.Messaging;

    using Microsoft.SilverlightMediaFramework.Utilities;

    using NExtensions;
    using NExtensions.Connectivity;
    using NExtensions.Input;
    using NExtensions.InversionOfControl;
    using NExtensions.Messaging;
    using NExtensions.Navigation;
    using NExtensions.ViewModel;

    using TELRENO.Common;

    public class HomeViewModel : CoreViewModel, IDisposable
    {
        #region Fields

        private ObservableCollection<VideoViewModel> bonuses;
        private VideosFilters currentFilter;
        private VideosSorters currentSort;
        /// <summary>
        /// Name of a HomeVisualStates member, kept as a string for the view's visual state binding.
        /// </summary>
        private string currentState;
        private ObservableCollection<VideoViewModel> favorites;
        private ObservableCollection<VideoViewModel> filteredVideos;
        private VideoViewModel highlightedRecommendation;
        private bool isDeeplinkLoading;
        /// <summary>
        /// True only while GoToSearchModeCommand clears SearchText, so the setter skips Search
        /// during that reset.
        /// </summary>
        private bool isInitializingSearch;
        private bool isLoaded;
        private bool isOnline;
        /// <summary>
        /// Set for the whole of LoadUserMovies, failures included; WaitLoadingAndLoadUserMovies and
        /// HandleRecordsChangedMessage poll it every second before acting.
        /// </summary>
        private bool isUserMovieLoading;
        /// <summary>
        /// Non-null only while a login dialog is on screen; ShowLogin uses it to avoid opening a
        /// second one.
        /// </summary>
        private LoginControl loginControl;
        /// <summary>
        /// Holds the messenger registrations; released by Dispose, and never created in the
        /// designer.
        /// </summary>
        private Listener messageListener;
        private ObservableCollection<VideoViewModel> myVideos;
        private ObservableCollection<VideoViewModel> recommendations;
        private ObservableCollection<VideoViewModel> searchedVideos;
        private string searchText;
        private int selectedTabIndex;
        private VideoViewModel videoToDownload;

        #endregion
        #region Constructors and Destructors

        public HomeViewModel()
        {
            // Starts in LoadingState; LoadVideos sets LoadedState only after a signed-in load
            // finishes.
            this.CurrentState = HomeVisualStates.LoadingState.ToString();
            this.UpdateNetworkStatus();

            // Leaves search mode without clearing SearchText or SearchedVideos.
            this.BackToHomeStateCommand = new Command(() => { this.CurrentState = HomeVisualStates.DefaultState.ToString(); });
            this.ViewHighlightedDetailsCommand = new Command(this.ViewHighlightedDetails);
            this.PlayHighlightedTrailerCommand = new Command(this.PlayHighlightedTrailer);
            this.isLoaded = false;
            this.GoToSearchModeCommand = new Command(
                () =>
                    {
                        // The flag stops the SearchText setter from running Search while the text
                        // is cleared. The 150 ms delayed task below has the UI thread fill
                        // SearchedVideos with every video in the current sort order.
                        this.isInitializingSearch = true;
                        this.SearchText = null;
                        this.isInitializingSearch = false;
                        this.CurrentState = HomeVisualStates.SearchState.ToString();
                        TaskEx.Run(
                            async () =>
                                {
                                    await TaskEx.Delay(150);
                                    Deployment.Current.Dispatcher.BeginInvoke(
                                        () =>
                                            {
                                                switch (this.CurrentSort)
                                                {
                                                    case VideosSorters.AToZ:
                                                        this.SearchedVideos =
                                                            new ObservableCollection<VideoViewModel>(
                                                                this.MyVideos.OrderBy(a => a.Title));
                                                        break;
                                                    case VideosSorters.Date:
                                                        this.SearchedVideos =
                                                            new ObservableCollection<VideoViewModel>(
                                                                this.MyVideos.OrderByDescending(
                                                                    a => a.Video.LicenseDetails != null ? a.Video.LicenseDetails.PurchasedDate : null).ThenBy(
                                                                        a => a.Title));
                                                        break;
                                                }
                                            });
                                });
                    });

            // The field starts as AToZ, the enum's first value, so this assignment goes through
            // the setter; ApplyCurrentSort returns at once because FilteredVideos is still null.
            this.CurrentSort = VideosSorters.Date;

            this.SearchCommand = new Command(this.Search);
            // Going through the setter also runs UpdateFilters, so FilteredVideos becomes an empty
            // collection rather than null.
            this.MyVideos = new ObservableCollection<VideoViewModel>();

            // In the designer the page keeps the LoadingState placeholder and registers no
            // messages and makes no service calls.
            if (DesignerProperties.IsInDesignTool)
            {
                return;
            }

            this.messageListener = new Listener(this);
            // Queued on the dispatcher so loading starts after construction returns; the returned
            // task is not awaited.
            Deployment.Current.Dispatcher.BeginInvoke(() => { this.LoadVideos().DoNotWait(); });
        }

        ~HomeViewModel()
        {
            // Dispose(bool) ignores its flag, so finalization also disposes the listener if it is
            // still held.
            this.Dispose(false);
        }

        #endregion

        #region Public Enums
        /// <summary>
        /// Member names are used as strings via ToString for CurrentState, so renaming one changes
        /// the state name the view sees.
        /// </summary>
        public enum HomeVisualStates
        {
            DefaultState,

            LoadedState,

            LoadingState,

            SearchState
        }

        /// <summary>
        /// Selects the predicate in ApplyCurrentFilter; Bonuses is the one filter that does not
        /// select from MyVideos and uses the Bonuses collection instead.
        /// </summary>
        public enum VideosFilters
        {
            All,

            Purchased,

            Rented,

            Downloaded,

            Bonuses
        }

        /// <summary>
        /// AToZ orders by Title; Date orders by licence PurchasedDate in ApplyCurrentSort and
        /// GoToSearchModeCommand, but by DateAdded in Search.
        /// </summary>
        public enum VideosSorters
        {
            AToZ,

            Date
        }

        #endregion

        #region Public Properties

        public Command BackToHomeStateCommand { get; private set; }

        public ObservableCollection<VideoViewModel> Bonuses
        {
            get
            {
                return this.bonuses;
            }

            private set
            {
                if (this.bonuses != value)
                {
                    this.bonuses = value;
                    this.RaisePropertyChanged(() => this.Bonuses);
                }
            }
        }

        /// <summary>
        /// Counts zero when Bonuses is null; LoadBonuses is the only place that raises change
        /// notification for this label.
        /// </summary>
        public string BonusesVideosFilterName
        {
            get
            {
                return string.Format(
                    Resources.Resources.Instance.HomeView_BonusesVideosFilterName, 
                    this.Bonuses != null ? this.Bonuses.Count() : 0);
            }
        }

        public VideosFilters CurrentFilter
        {
            get
            {
                return this.currentFilter;
            }

            // A new filter rebuilds FilteredVideos through UpdateFilters; setting the same value
            // does nothing.
            set
            {
                if (this.currentFilter != value)
                {
                    this.currentFilter = value;
                    this.RaisePropertyChanged(() => this.CurrentFilter);
                    this.UpdateFilters();
                }
            }
        }

        public VideosSorters CurrentSort
        {
            get
            {
                return this.currentSort;
            }

            // Only FilteredVideos is re-sorted here, synchronously on the caller's thread;
            // SearchedVideos keeps its order until the next Search.
            set
            {
                if (this.currentSort != value)
                {
                    this.currentSort = value;
                    this.RaisePropertyChanged(() => this.CurrentSort);
                    this.ApplyCurrentSort();
                }
            }
        }

        public string CurrentState
        {
            get
            {
                return this.currentState;
            }

            set
            {
                if (this.currentState != value)
                {
                    this.currentState = value;
                    this.RaisePropertyChanged(() => this.CurrentState);
                }
            }
        }

        public string DownloadedVideosFilterName
        {
            get
            {
                // A video counts as downloaded once its DownloadState is anything but Undefined or
                // NotStarted, the same test the Downloaded filter uses.
                return string.Format(
                    Resources.Resources.Instance.HomeView_DownloadedVideosFilterName, 
                    this.myVideos.Count(a => a.DownloadState != DownloadState.Undefined && a.DownloadState != DownloadState.NotStarted));
            }
        }

        public ObservableCollection<VideoViewModel> Favorites
        {
            get
            {
                return this.favorites;
            }

            // Also raises FavoritesLabel, since that label is computed from the count.
            private set
            {
                if (this.favorites != value)
                {
                    this.favorites = value;
                    this.RaisePropertyChanged(() => this.Favorites);
                    this.RaisePropertyChanged(() => this.FavoritesLabel);
                }
            }
        }

        /// <summary>
        /// Null and counts of 0 or 1 use the singular resource, 2 or more the plural one; with 3
        /// favourites the result is HomeView_Favorites_Tab formatted with 3.
        /// </summary>
        public string FavoritesLabel
        {
            get
            {
                if (this.Favorites == null)
                {
                    return string.Format(Resources.Resources.Instance.HomeView_Favorite_Tab, "0");
                }

                if (this.Favorites.Count <= 1)
                {
                    return string.Format(Resources.Resources.Instance.HomeView_Favorite_Tab, this.Favorites.Count);
                }

                return string.Format(Resources.Resources.Instance.HomeView_Favorites_Tab, this.Favorites.Count);
            }
        }

        public ObservableCollection<VideoViewModel> FilteredVideos
        {
            get
            {
                return this.filteredVideos;
            }

            private set
            {
                if (this.filteredVideos != value)
                {
                    this.filteredVideos = value;
                    this.RaisePropertyChanged(() => this.FilteredVideos);
                }
            }
        }

        public Command GoToSearchModeCommand { get; private set; }

        public VideoViewModel HighlightedRecommendation
        {
            get
            {
                return this.highlightedRecommendation;
            }

            set
            {
                if (this.highlightedRecommendation != value)
                {
                    this.highlightedRecommendation = value;
                    this.RaisePropertyChanged(() => this.HighlightedRecommendation);
                }
            }
        }

        public bool IsDeeplinkLoading
        {
            get
            {
                return this.isDeeplinkLoading;
            }

            set
            {
                if (this.isDeeplinkLoading != value)
                {
                    this.isDeeplinkLoading = value;
                    this.RaisePropertyChanged(() => this.IsDeeplinkLoading);
                }
            }
        }

        public bool IsOnline
        {
            get
            {
                return this.isOnline;
            }

            set
            {
                if (this.isOnline != value)
                {
                    this.isOnline = value;
                    this.RaisePropertyChanged(() => this.IsOnline);
                }
            }
        }

        /// <summary>
        /// Same singular and plural rule as FavoritesLabel, applied to MyVideos; AddVideo,
        /// RemoveVideo and UpdateFilters raise its change notification.
        /// </summary>
        public string MoviesLabel
        {
            get
            {
                if (this.MyVideos == null)
                {
                    return string.Format(Resources.Resources.Instance.HomeView_Movie_Tab, "0");
                }

                if (this.MyVideos.Count <= 1)
                {
                    return string.Format(Resources.Resources.Instance.HomeView_Movie_Tab, this.MyVideos.Count);
                }

                return string.Format(Resources.Resources.Instance.HomeView_Movies_Tab, this.MyVideos.Count);
            }
        }

        public ObservableCollection<VideoViewModel> MyVideos
        {
            get
            {
                return this.myVideos;
            }

            // Replacing the collection rebuilds the filtered view; adds and removes made in place
            // do not pass through here, so AddVideo and RemoveVideo call UpdateFilters themselves.
            private set
            {
                if (this.myVideos != value)
                {
                    this.myVideos = value;
                    this.UpdateFilters();
                    this.RaisePropertyChanged(() => this.MyVideos);
                }
            }
        }

        public Command PlayHighlightedTrailerCommand { get; private set; }

        /// <summary>
        /// Counts videos whose licence type is Def, the same test as the Purchased filter; videos
        /// with no licence details are not counted.
        /// </summary>
        public string PurchasedVideosFilterName
        {
            get
            {
                return string.Format(
                    Resources.Resources.Instance.HomeView_PurchasedVideosFilterName, 
                    this.myVideos.Count(
                        a =>
                        a.Video.LicenseDetails != null && a.Video.LicenseDetails.LicenseType == Core.Model.LicenseTypes.Def));
            }
        }

        public ObservableCollection<VideoViewModel> Recommendations
        {
            get
            {
                return this.recommendations;
            }

            private set
            {
                if (this.recommendations != value)
                {
                    this.recommendations = value;
                    this.RaisePropertyChanged(() => this.Recommendations);
                }
            }
        }

        /// <summary>
        /// Counts videos whose licence type is Vod, matching the Rented filter.
        /// </summary>
        public string RentedVideosFilterName
        {
            get
            {
                return string.Format(
                    Resources.Resources.Instance.HomeView_RentedVideosFilterName, 
                    this.myVideos.Count(
                        a =>
                        a.Video.LicenseDetails != null
                        && a.Video.LicenseDetails.LicenseType == Core.Model.LicenseTypes.Vod));
            }
        }

        public Command SearchCommand { get; private set; }

        public ObservableCollection<VideoViewModel> SearchedVideos
        {
            get
            {
                return this.searchedVideos;
            }

            // Also raises SearchResultCountLabel, which is derived from this collection's count.
            private set
            {
                if (this.searchedVideos != value)
                {
                    this.searchedVideos = value;
                    this.RaisePropertyChanged(() => this.SearchedVideos);
                    this.RaisePropertyChanged(() => this.SearchResultCountLabel);
                }
            }
        }

        /// <summary>
        /// Null and counts of 0 or 1 use the singular resource, 2 or more the plural.
        /// </summary>
        public string SearchResultCountLabel
        {
            get
            {
                if (this.SearchedVideos == null)
                {
                    return string.Format(Resources.Resources.Instance.HomeView_SearchResult_Singular, "0");
                }

                if (this.SearchedVideos.Count <= 1)
                {
                    return string.Format(Resources.Resources.Instance.HomeView_SearchResult_Singular, this.SearchedVideos.Count);
                }

                return string.Format(Resources.Resources.Instance.HomeView_SearchResult_Plural, this.SearchedVideos.Count);
            }
        }

        public string SearchText
        {
            get
            {
                return this.searchText;
            }

            // Every change of text runs Search at once, before the change notification, unless
            // GoToSearchModeCommand is resetting the text.
            set
            {
                if (this.searchText != value)
                {
                    this.searchText = value;
                    if (!this.isInitializingSearch)
                    {
                        this.Search();
                    }

                    this.RaisePropertyChanged(() => this.SearchText);
                }
            }
        }

        public int SelectedTabIndex
        {
            get
            {
                return this.selectedTabIndex;
            }

            set
            {
                if (this.selectedTabIndex != value)
                {
                    this.selectedTabIndex = value;
                    this.RaisePropertyChanged(() => this.SelectedTabIndex);
                }
            }
        }

        public VideoViewModel VideoToDownload
        {
            get
            {
                return this.videoToDownload;
            }

            // Set by HandleLicenseCheckingMessage and DownloadVideo; reference comparison, so the
            // same view model set twice raises no notification.
            set
            {
                if (this.videoToDownload != value)
                {
                    this.videoToDownload = value;
                    this.RaisePropertyChanged(() => this.VideoToDownload);
                }
            }
        }

        public Command ViewHighlightedDetailsCommand { get; private set; }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Standard dispose pattern: releases the message listener and suppresses the finalizer.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Sends the first recommendation again as the home background image on each arrival at the
        /// page, and recomputes the downloaded count.
        /// </summary>
        public override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            if (this.Recommendations != null && this.Recommendations.Any())
            {
                IoC.Get<IMessenger>().Send(new BackgroundImageChanged { Video = this.Recommendations.First().Video, IsHomePage = true });
            }

            this.RaisePropertyChanged(() => this.DownloadedVideosFilterName);

            base.OnNavigatedTo(e);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Matches on Video.Id; an existing entry is replaced in place by a new view model, keeping
        /// its position. With ids A, B, C, adding a new B gives A, new B, C; an unknown id is
        /// appended.
        /// </summary>
        private void AddVideo(VideoItem video)
        {
            var itemToRemove = this.MyVideos.FirstOrDefault(a => a.Video.Id == video.Id);

            if (itemToRemove != null)
            {
                var oldIndex = this.MyVideos.IndexOf(itemToRemove);
                this.MyVideos.Remove(itemToRemove);
                this.MyVideos.Insert(oldIndex, new VideoViewModel { Video = video });
            }
            else
            {
                this.MyVideos.Add(new VideoViewModel { Video = video });
            }

            this.RaisePropertyChanged(() => this.MoviesLabel);
            this.UpdateFilters();
        }

        /// <summary>
        /// Rebuilds FilteredVideos from MyVideos without sorting; UpdateFilters runs
        /// ApplyCurrentSort right after. An empty MyVideos gives an empty list even under the
        /// Bonuses filter.
        /// </summary>
        private void ApplyCurrentFilter()
        {
            if (this.myVideos == null || this.myVideos.Count <= 0)
            {
                this.FilteredVideos = new ObservableCollection<VideoViewModel>();
                return;
            }

            Func<VideoViewModel, bool> filter = null;
            switch (this.CurrentFilter)
            {
                case VideosFilters.All:
                    // A copy, so sorting FilteredVideos later does not reorder MyVideos.
                    this.FilteredVideos = new ObservableCollection<VideoViewModel>(this.MyVideos);
                    break;

                case VideosFilters.Purchased:
                    filter = video => video.Video.LicenseDetails != null && video.Video.LicenseDetails.LicenseType == Core.Model.LicenseTypes.Def;
                    break;

                case VideosFilters.Rented:
                    filter = video =>
                             video.Video.LicenseDetails != null && video.Video.LicenseDetails.LicenseType == Core.Model.LicenseTypes.Vod;
                    break;

                case VideosFilters.Downloaded:
                    filter = video =>
                             video.DownloadState != DownloadState.Undefined && video.DownloadState != DownloadState.NotStarted;
                    break;

                case VideosFilters.Bonuses:
                    // The Bonuses instance itself is assigned, and may be null; ApplyCurrentSort
                    // then replaces it with a sorted copy when it has items.
                    this.FilteredVideos = this.Bonuses;
                    break;
            }

            if (filter != null)
            {
                this.FilteredVideos = new ObservableCollection<VideoViewModel>(this.MyVideos.Where(filter));
            }
        }

        /// <summary>
        /// Always builds a new collection rather than reordering in place, so the view receives a
        /// property change for FilteredVideos. Null or empty lists are left as they are.
        /// </summary>
        private void ApplyCurrentSort()
        {
            if (this.FilteredVideos == null || this.FilteredVideos.Count <= 0)
            {
                return;
            }

            switch (this.CurrentSort)
            {
                case VideosSorters.AToZ:
                    this.FilteredVideos = new ObservableCollection<VideoViewModel>(this.FilteredVideos.OrderBy(a => a.Title));
                    break;

                // Newest PurchasedDate first, then by title. Two films bought on the same date
                // come out A to Z; a film with no licence details comes last.
                case VideosSorters.Date:
                    this.FilteredVideos = new ObservableCollection<VideoViewModel>(
                        this.FilteredVideos.OrderByDescending(a => a.Video.LicenseDetails != null ? a.Video.LicenseDetails.PurchasedDate : null).ThenBy(a => a.Title));
                    break;
            }
        }

        /// <summary>
        /// Shows the login dialog only when the user is not authenticated, the input parameter file
        /// has been checked, and no deeplink sign-in is running; it then returns false after the
        /// dialog closes. Every other case returns true, including an unauthenticated user while
        /// one of those two checks holds, so LoadVideos goes on to load.
        /// </summary>
        private async Task<bool> CheckUserAuthentication()
        {
            if (!IoC.Get<IUserInfoManager>().IsUserAuthenticated && InputParameterChecker.IsInputParameterFileChecked && !DeeplinkHandler.AuthenticationInProgress)
            {
                await this.ShowLogin();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sets the listener to null after disposing it, so repeated calls do nothing further.
        /// </summary>
        private void Dispose(bool isDisposing)
        {
            if (this.messageListener != null)
            {
                this.messageListener.Dispose();
                this.messageListener = null;
            }
        }

        private void DownloadVideo(VideoViewModel videoViewModel)
        {
            this.VideoToDownload = videoViewModel;
            // Uses the field just set; DoDownload is called on the given view model.
            this.videoToDownload.DoDownload();
        }

        /// <summary>
        /// A changed client id reloads everything for a signed-in user; otherwise pending downloads
        /// are paused before the login dialog opens. async void, so failures in LoadVideos are not
        /// observed by the sender.
        /// </summary>
        private async void HandleClientIdChangedMessage(ClientIdChangedMessage mess)
        {
            if (IoC.Get<IUserInfoManager>().IsUserAuthenticated)
            {
                this.HideLogin();
                await this.LoadVideos();
            }
            else
            {
                this.PausePendingDownloads();
                await this.ShowLogin();
            }
        }

        private void HandleDeeplinkParamsLoadedMessage(DeeplinkParamsLoadedMessage mess)
        {
            this.IsDeeplinkLoading = mess.IsLoading;
        }


        private void HandleLicenseCheckedMessage(LicenseCheckedMessage mess)
        {
        }

        private void HandleLicenseCheckingMessage(LicenseCheckingMessage mess)
        {
            this.VideoToDownload = mess.VideoViewModel;
        }

        /// <summary>
        /// Refreshes IsOnline, then for a signed-in user reloads recommendations and favourites
        /// without waiting, and reloads movies after any load already running before deriving
        /// bonuses from the new list.
        /// </summary>
        private async void HandleNetworkStatusChangedMessage()
        {
            this.UpdateNetworkStatus();

            if (IoC.Get<IUserInfoManager>().IsUserAuthenticated)
            {
                this.LoadRecommendations().DoNotWait();
                this.LoadFavorites().DoNotWait();
                await this.WaitLoadingAndLoadUserMovies();
                this.LoadBonuses();
            }
        }

        /// <summary>
        /// Waits for any running LoadUserMovies first: that method replaces MyVideos, so a video
        /// added to the old collection beforehand would be lost. The add itself runs on the UI
        /// thread.
        /// </summary>
        private async void HandleRecordsChangedMessage(RecordsChangedMessage mess)
        {
            while (this.isUserMovieLoading)
            {
                await TaskEx.Delay(1000);
            }

            Deployment.Current.Dispatcher.BeginInvoke(
                () =>
                    {
                        if (mess.AddedVideo != null)
                        {
                            this.AddVideo(mess.AddedVideo);
                        }
                    });
        }

        /// <summary>
        /// Reloads only MyVideos; Bonuses is not derived again here.
        /// </summary>
        private async void HandleRecordsRefreshedMessage()
        {
            await this.WaitLoadingAndLoadUserMovies();
        }

        private void HandleShowCurrentDownloadsMessage()
        {
            // Switching to tab index 0 with the Downloaded filter shows the current downloads.
            this.CurrentFilter = VideosFilters.Downloaded;
            this.SelectedTabIndex = 0;
        }

        /// <summary>
        /// A local delete keeps the video in MyVideos and only refreshes filters and counts; any
        /// other delete removes the entry by id. Both run on the UI thread.
        /// </summary>
        private void HandleVideoDeletedMessage(VideoDeleted mess)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    if (mess.LocalDelete)
                    {
                        this.UpdateFilters();
                        return;
                    }

                    if (mess.Video != null)
                    {
                        this.RemoveVideo(mess.Video);
                    }
                });
        }

        /// <summary>
        /// A played video is added or replaced in MyVideos through AddVideo, on the UI thread.
        /// </summary>
        private void HandleVideoPlayMessage(VideoPlayMessage mess)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    if (mess.PlayedVideo != null)
                    {
                        this.AddVideo(mess.PlayedVideo);
                    }
                });
        }

        private void HideLogin()
        {
            // The control is closed; ShowLogin drops it then, so a later sign-out shows a new one.
            if (this.loginControl != null)
            {
                this.loginControl.Hide();
            }
        }

        /// <summary>
        /// Produces one BonusViewModel per bonus, each pointing at its parent video; a video with
        /// two bonuses gives two entries sharing one Video. Videos with null Video or null Bonuses
        /// are skipped. FilteredVideos under the Bonuses filter picks up the new collection only on
        /// the next UpdateFilters.
        /// </summary>
        private void LoadBonuses()
        {
            var bonuses = this.MyVideos.Where(v => v.Video != null && v.Video.Bonuses != null).SelectMany(
                video => video.Video.Bonuses.Select(bonus => new BonusViewModel { Video = video.Video, Name = bonus.Name }));
            this.Bonuses = new ObservableCollection<VideoViewModel>(bonuses);

            this.RaisePropertyChanged(() => this.BonusesVideosFilterName);
        }

        /// <summary>
        /// Favourites are sorted by title; a null result leaves the previous list in place. Errors
        /// are shown without waiting, and nothing is thrown to the caller.
        /// </summary>
        private async Task LoadFavorites()
        {
            try
            {
                var userManager = IoC.Get<IUserInfoManager>();
                var favorites = await IoC.Get<IVideoRepositoryService>().GetFavoritesAsync(userManager.ClientId);
                if (favorites != null)
                {
                    this.Favorites =
                        new ObservableCollection<VideoViewModel>(
                            favorites.OrderBy(a => a.Title).Select(a => new VideoViewModel { Video = a }));
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.ShowError(ex).DoNotWait();
            }
        }

        /// <summary>
        /// Offline, nothing is fetched and the previous recommendations stay. An empty result also
        /// leaves them as they were; otherwise the first item becomes both the background image and
        /// the highlighted recommendation.
        /// </summary>
        private async Task LoadRecommendations()
        {
            if (!IoC.Get<INetworkConnectivity>().HasInternetAccess)
            {
                return;
            }

            try
            {
                var userManager = IoC.Get<IUserInfoManager>();
                var reco = await IoC.Get<IMelnoDexService>().GetRecommendationsAsync(userManager.ClientId);
                if (reco != null && reco.Count > 0)
                {
                    IoC.Get<IMessenger>().Send(new BackgroundImageChanged { Video = reco.First(), IsHomePage = true });
                    this.Recommendations = new ObservableCollection<VideoViewModel>(
                        reco.Select(a => new VideoViewModel { Video = a }));
                    this.HighlightedRecommendation = this.Recommendations.First();
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.ShowError(ex).DoNotWait();
            }
        }

        /// <summary>
        /// A null or empty result gives an empty MyVideos; on an exception MyVideos keeps its
        /// previous collection. The finally block clears the loading flag in all cases, so pollers
        /// never wait forever on a failed load.
        /// </summary>
        private async Task LoadUserMovies()
        {
            this.isUserMovieLoading = true;
            var userManager = IoC.Get<IUserInfoManager>();
            IList<VideoItem> movies = null;
            try
            {
                movies = await IoC.Get<IVideoRepositoryService>().GetUserVideosAsync(userManager.ClientId);
                if (movies != null && movies.Any())
                {
                    // Assigning through the setter triggers UpdateFilters, which rebuilds
                    // FilteredVideos on the dispatcher.
                    this.MyVideos = new ObservableCollection<VideoViewModel>(movies.Select(a => new VideoViewModel { Video = a }));
                }
                else
                {
                    this.MyVideos = new ObservableCollection<VideoViewModel>();
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.ShowError(ex).DoNotWait();
            }
            finally
            {
                this.isUserMovieLoading = false;
            }
        }

        /// <summary>
        /// Recommendations and favourites load alongside the movies; bonuses need the movies, so
        /// they run after that await. When the authentication check returns false the state stays
        /// LoadingState until another load succeeds.
        /// </summary>
        private async Task LoadVideos()
        {
            this.CurrentState = HomeVisualStates.LoadingState.ToString();
            var isUserHasLogged = await this.CheckUserAuthentication();

            if (isUserHasLogged)
            {
                this.LoadRecommendations().DoNotWait();
                this.LoadFavorites().DoNotWait();
                await this.LoadUserMovies();
                this.LoadBonuses();
                this.isLoaded = true;
                this.CurrentState = HomeVisualStates.LoadedState.ToString();
            }
        }
        
        /// <summary>
        /// Pauses the download of every recorded video by id and download URI, whatever its current
        /// state.
        /// </summary>
        private void PausePendingDownloads()
        {
            var downloadManager = IoC.Get<IDownloadService>();

            IoC.Get<IRecordedVideosManager>().RecordedVideos.ForEach(v => downloadManager.PauseDownload(v.Id, v.DownloadUri));
        }

        /// <summary>
        /// Does nothing without a highlighted recommendation or trailer; otherwise opens the player
        /// with the trailer URL in the query and the video passed as a trailer-type parameter.
        /// </summary>
        private void PlayHighlightedTrailer()
        {
            if (this.highlightedRecommendation == null || this.highlightedRecommendation.TrailerUrl == null)
            {
                return;
            }

            IoC.Get<NavigationService>()
                .Navigate(
                    new Uri(string.Format("/Player/PlayerView?contentUri={0}", this.HighlightedRecommendation.Video.TrailerUrl), UriKind.Relative), 
                    new PlayerParameters(this.HighlightedRecommendation.Video, true, VideoType.TrailerType));
        }

        /// <summary>
        /// Removes by Video.Id; an unknown id changes nothing, though MoviesLabel is still raised.
        /// </summary>
        private void RemoveVideo(VideoItem video)
        {
            var itemToRemove = this.MyVideos.FirstOrDefault(a => a.Video.Id == video.Id);

            if (itemToRemove != null)
            {
                this.MyVideos.Remove(itemToRemove);
                this.UpdateFilters();
            }

            this.RaisePropertyChanged(() => this.MoviesLabel);
        }

        /// <summary>
        /// Matching is a case-insensitive substring test on Title: text "ice" matches both "Ice
        /// Age" and "Nice Try". Null or empty text lists every video. Under the Date sort, results
        /// order by DateAdded, newest first, then by title.
        /// </summary>
        private void Search()
        {
            if (!string.IsNullOrEmpty(this.SearchText))
            {
                var selectedItems = this.myVideos.Where(a => a.Title.ToLower().Contains(this.SearchText.ToLower()));

                switch (this.CurrentSort)
                {
                    case VideosSorters.AToZ:
                        this.SearchedVideos = new ObservableCollection<VideoViewModel>(selectedItems.OrderBy(a => a.Title));
                        break;

                    case VideosSorters.Date:
                        this.SearchedVideos =
                            new ObservableCollection<VideoViewModel>(
                                selectedItems.OrderByDescending(a => a.DateAdded).ThenBy(a => a.Title));
                        break;
                }
            }
            else
            {
                switch (this.CurrentSort)
                {
                    case VideosSorters.AToZ:
                        this.SearchedVideos = new ObservableCollection<VideoViewModel>(this.myVideos.OrderBy(a => a.Title));
                        break;

                    case VideosSorters.Date:
                        this.SearchedVideos =
                            new ObservableCollection<VideoViewModel>(
                                this.myVideos.OrderByDescending(a => a.DateAdded).ThenBy(a => a.Title));
                        break;
                }
            }
        }

        /// <summary>
        /// Opens the dialog only when online and none is already open, so a second call during an
        /// open dialog returns at once. The field is cleared after Show completes, so the next
        /// sign-out builds a new control.
        /// </summary>
        private async Task ShowLogin()
        {
            if (IoC.Get<INetworkConnectivity>().HasInternetAccess && this.loginControl == null)
            {
                if (this.loginControl == null)
                {
                    this.loginControl = new LoginControl();
                }

                await this.loginControl.Show();
                this.loginControl = null;
            }
        }

        /// <summary>
        /// Filtering and sorting are queued on the dispatcher in that order, because the sort works
        /// on the list the filter produced. The count labels are raised at once on the calling
        /// thread, before the lists are rebuilt.
        /// </summary>
        private void UpdateFilters()
        {
            Deployment.Current.Dispatcher.InvokeAsync(
                () =>
                    {
                        this.ApplyCurrentFilter();
                        this.ApplyCurrentSort();
                    });
            this.RaisePropertyChanged(() => this.MoviesLabel);
            this.RaisePropertyChanged(() => this.PurchasedVideosFilterName);
            this.RaisePropertyChanged(() => this.RentedVideosFilterName);
            this.RaisePropertyChanged(() => this.DownloadedVideosFilterName);
        }

        private void UpdateNetworkStatus()
        {
            this.IsOnline = IoC.Get<INetworkConnectivity>().HasInternetAccess;
        }

        /// <summary>
        /// Does nothing without a highlighted recommendation; otherwise opens the details page for
        /// its video id, passing the video along.
        /// </summary>
        private void ViewHighlightedDetails()
        {
            if (this.HighlightedRecommendation == null)
            {
                return;
            }

            IoC.Get<NavigationService>()
                    .Navigate(new Uri("/Details/DetailsView?contentId=" + this.HighlightedRecommendation.Video.Id, UriKind.Relative), this.HighlightedRecommendation.Video);
        }

        /// <summary>
        /// Polls once a second until the running load ends, then starts a fresh load of the user's
        /// videos.
        /// </summary>
        private async Task WaitLoadingAndLoadUserMovies()
        {
            while (this.isUserMovieLoading)
            {
                await TaskEx.Delay(1000);
            }

            await this.LoadUserMovies();
        }

        #endregion

        /// <summary>
        /// Registers a handler with the messenger for each message type the page reacts to, and
        /// forwards it through HandleMessage to the matching private method of the target view
        /// model.
        /// </summary>
        protected class Listener : MessageListenerBase<HomeViewModel>
        {
            #region Constructors and Destructors

            public Listener(HomeViewModel target)
                : base(target)
            {
                // ShowCurrentDownloads, InternetConnectivityChanged and RecordsRefreshed go
                // through named methods below because their target handlers take no message
                // argument.
                this.Messenger.Register<ShowCurrentDownloads>(this, this.HandleShowCurrentDownloadsMessage);
                this.Messenger.Register<InternetConnectivityChanged>(this, this.HandleNetworkStatusChangedMessage);
                this.Messenger.Register<VideoDeleted>(this, mess => this.HandleMessage(o => o.HandleVideoDeletedMessage(mess)));
                this.Messenger.Register<RecordsChangedMessage>(this, mess => this.HandleMessage(o => o.HandleRecordsChangedMessage(mess)));
                this.Messenger.Register<VideoPlayMessage>(this, mess => this.HandleMessage(o => o.HandleVideoPlayMessage(mess)));
                this.Messenger.Register<RecordsRefreshed>(this, this.HandleRecordsRefreshedMessage);
                this.Messenger.Register<LicenseCheckingMessage>(this, mess => this.HandleMessage(o => o.HandleLicenseCheckingMessage(mess)));
                // Forwards to HandleLicenseCheckedMessage on the target.
                this.Messenger.Register<LicenseCheckedMessage>(this, mess => this.HandleMessage(o => o.HandleLicenseCheckedMessage(mess)));
                this.Messenger.Register<ClientIdChangedMessage>(this, mess => this.HandleMessage(o => o.HandleClientIdChangedMessage(mess)));
                // Keeps IsDeeplinkLoading in step with the deeplink loading flag carried by the
                // message.
                this.Messenger.Register<DeeplinkParamsLoadedMessage>(this, mess => this.HandleMessage(o => o.HandleDeeplinkParamsLoadedMessage(mess)));
            }

            #endregion

            #region Methods

            private void HandleShowCurrentDownloadsMessage(ShowCurrentDownloads mess)
            {
                // Forwards to the target, which selects the Downloaded filter on the first tab.
                this.HandleMessage(o => o.HandleShowCurrentDownloadsMessage());
            }

            private void HandleNetworkStatusChangedMessage(InternetConnectivityChanged mess)
            {
                // The message content is not used; the target reads connectivity again itself.
                this.HandleMessage(o => o.HandleNetworkStatusChangedMessage());
            }

            private void HandleRecordsRefreshedMessage(RecordsRefreshed mess)
            {
                // Forwards to the target, which waits for any running load and then reloads the
                // user's videos.
                this.HandleMessage(o => o.HandleRecordsRefreshedMessage());
            }

            #endregion
        }
    }
}
