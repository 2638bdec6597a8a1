/*
 * Backs a view that lists recommended videos: the constructor copies the given items into an
 * observable collection, and two commands let the view open a video's details page or mask the
 * list. Each bindable property raises a change notification only when the new value differs, so
 * assigning the same value again triggers no UI update.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight.Command;
using NExtensions.InversionOfControl;
using NExtensions.Navigation;
using NExtensions.ViewModel;
using MelnoDex.Core.Model;

namespace MelnoDex.Views.Recommendations
{
    public class RecommendationsViewModel : NotifyingObject
    {
        private bool isVisible;
        private bool isMasked;
        private ObservableCollection<VideoItem> recommendations;

        public RecommendationsViewModel(IEnumerable<VideoItem> recommendations)
        {
            ViewDetailsCommand = new RelayCommand<VideoItem>(ViewDetails);
            HideCommand = new RelayCommand(Hide);
            this.Recommendations = new ObservableCollection<VideoItem>(recommendations);
        }


        public bool IsVisible
        {
            get { return isVisible; }
            set
            {
                if (isVisible != value)
                {
                    isVisible = value;
                    this.RaisePropertyChanged(x => x.IsVisible);
                }
            }
        }

        public bool IsMasked
        {
            get { return isMasked; }
            set
            {
                if (isMasked != value)
                {
                    isMasked = value;
                    this.RaisePropertyChanged(x => x.IsMasked);
                }
            }
        }

        public ObservableCollection<VideoItem> Recommendations
        {
            get { return recommendations; }
            set
            {
                if (recommendations != value)
                {
                    recommendations = value;
                    this.RaisePropertyChanged(x => x.Recommendations);
                }
            }
        }
        
        public RelayCommand<VideoItem> ViewDetailsCommand { get; private set; }
        public RelayCommand HideCommand { get; private set; }

        private void ViewDetails(VideoItem video)
        {
            // The navigation service is resolved from the container on every call. It navigates to
            // the details page with the video's Id in the query string and passes the video itself
            // as an extra argument, so an Id of 42 gives /Details/DetailsView?contentId=42.
            NavigationService navigationService = IoC.Get<NavigationService>();
            navigationService.Navigate(new Uri("/Details/DetailsView?contentId=" + video.Id, UriKind.Relative), video, null, null);
        }

        private void Hide()
        {
            // Hiding only sets IsMasked and leaves IsVisible untouched; nothing in this class sets
            // IsMasked back to false.
            IsMasked = true;
        }
    }
}
