/*
 * Shows one video on the details page. Load receives the VideoItem passed by navigation and wraps
 * it in a VideoViewModel, whose setter starts the licence check. Only when there is internet
 * access does Load then fetch the movie's recommendations. The three play commands open the player
 * page for the trailer or one of the two extra clips.
 */
using System;
using MelnoDex.Core.Model;
using MelnoDex.Core.Services;
using MelnoDex.Helpers;
using MelnoDex.ViewModels;
using MelnoDex.Views.Recommendations;
using NExtensions;
using NExtensions.Connectivity;
using NExtensions.Input;
using NExtensions.InversionOfControl;
using NExtensions.Navigation;
using NExtensions.ViewModel;

namespace MelnoDex.Views.Details
{
    /// <summary>
    /// The video the page was given, with its commands and its licence state (a VideoViewModel), its trailer, and the
    /// movie's recommendations.
    /// </summary>
    public class DetailsViewModel : CoreViewModel
    {
        private VideoViewModel video;
        private RecommendationsViewModel recommendations;

        public DetailsViewModel()
        {
            // The trailer is read through the VideoViewModel; the two other clips are read from
            // its VideoItem.
            PlayTrailerCommand = new Command(() => PlayClip(Video.TrailerUrl, VideoType.TrailerType));
            PlayOneMinuteBeforeCommand = new Command(() => PlayClip(Video.Video.OneMinuteBeforeUrl, VideoType.OneMinuteBeforeType));
            PlayTwoMinutesAfterCommand = new Command(() => PlayClip(Video.Video.TwoMinutesAfterUrl, VideoType.TwoMinutesAfterType));
        }

        private void PlayClip(Uri uri, VideoType type)
        {
            // A video without the requested clip leaves the command doing nothing. The clip's uri
            // goes into the query and the item goes into PlayerParameters, which
            // PlayerViewModel.Load reads back.
            if (uri != null)
                IoC.Get<NavigationService>().Navigate(new Uri(string.Format("/Player/PlayerView?contentUri={0}", uri), UriKind.Relative), new PlayerParameters(Video.Video, true, type));
        }

        public VideoViewModel Video
        {
            get { return video; }
            set
            {
                if (video != value)
                {
                    video = value;
                    this.RaisePropertyChanged(o => o.Video);
                }
            }
        }

        public RecommendationsViewModel Recommendations
        {
            get { return recommendations; }
            set
            {
                if (recommendations != value)
                {
                    recommendations = value;
                    this.RaisePropertyChanged(o => o.Recommendations);
                }
            }
        }

        public Command PlayTrailerCommand { get; private set; }

        public Command PlayOneMinuteBeforeCommand { get; private set; }

        public Command PlayTwoMinutesAfterCommand { get; private set; }

        public override async void Load(object context)
        {
            var item = context as VideoItem;
            // A context that is not a VideoItem leaves the page with its previous video.
            if (item == null)
                return;
            Video = new VideoViewModel { Video = item };
            // Offline, the page shows the video without recommendations, and Recommendations keeps
            // whatever value it had.
            if (!IoC.Get<INetworkConnectivity>().HasInternetAccess)
            {
                return;
            }
            try
            {
                var movies = await IoC.Get<IMelnoDexService>().GetRecommendationsForMovieAsync(item.Id);
                // An empty list still builds the view model, but keeps it hidden.
                Recommendations = new RecommendationsViewModel(movies) { IsVisible = movies.Count > 0 };
            }
            catch (Exception ex)
            {
                // A failed request leaves the video shown and reports the error.
                ExceptionManager.ShowError(ex).DoNotWait();
            }
        }
    }
}
