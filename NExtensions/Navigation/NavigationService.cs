/*
 * Wraps a platform navigation service, keeping a history list in step with its navigation events
 * and exposing bindable CurrentUri, transition settings and Back and NavigateTo commands.
 * Navigating adds or removes the history entry for the navigation, NavigationStopped undoes that
 * change, and Navigated refreshes the commands and CurrentUri. Every Navigate overload ends in
 * NavigateAndExecute, which applies UriMapper and, once the page arrives, passes it the parameters
 * through IPageWithParameters. The NavigateIfOnline variants first check connectivity and
 * otherwise run an optional fallback.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows.Navigation;
using NExtensions.Connectivity;
using NExtensions.Input;
using NExtensions.InversionOfControl;
using NExtensions.ViewModel;

namespace NExtensions.Navigation
{
    public class NavigationService : NotifyingObject
    {

        private string transitionName;
        private object transitionParameter;
        /// <summary>
        /// Mode of the navigation in progress, recorded in Navigating so NavigationStopped knows
        /// which history change to undo.
        /// </summary>
        private NavigationMode mode;
        /// <summary>
        /// The last entry is the newest destination; the list starts empty, so the page shown at
        /// construction is not in it.
        /// </summary>
        private readonly ObservableCollection<Uri> history = new ObservableCollection<Uri>();

        private System.Windows.Navigation.NavigationService baseNavigationService;
        public System.Windows.Navigation.NavigationService BaseNavigationService
        {
            get { return baseNavigationService; }
            private set
            {
                if (baseNavigationService != null)
                {
                    baseNavigationService.Navigated -= BaseNavigationServiceNavigated;
                }
                baseNavigationService = value;
                if (baseNavigationService != null)
                {
                    baseNavigationService.Navigated += BaseNavigationServiceNavigated;
                    baseNavigationService.Navigating += BaseNavigationServiceNavigating;
                    baseNavigationService.NavigationStopped += BaseNavigationServiceNavigationStopped;
                }
                // The commands must already exist here, because the constructor creates them
                // before assigning this property.
                NavigateTo.RaiseCanExecuteChanged();
                Back.RaiseCanExecuteChanged();
            }
        }
        public ObservableCollection<Uri> History
        {
            get { return history; }
        }
        /// <summary>
        /// Maps a uri given to Navigate to the uri of its page, as Silverlight's Frame.UriMapper did; null keeps it.
        /// </summary>
        public Func<Uri, Uri> UriMapper { get; set; }
        private Uri currentUri;
        public Uri CurrentUri
        {
            get { return currentUri; }
            private set
            {
                if (currentUri != value)
                {
                    currentUri = value;
                    this.RaisePropertyChanged(n => n.CurrentUri);
                }
            }
        }
        public string TransitionName
        {
            get { return transitionName; }
            set
            {
                if (transitionName != value)
                {
                    transitionName = value;
                    this.RaisePropertyChanged(n => n.TransitionName);
                }
            }
        }
        public object TransitionParameter
        {
            get { return transitionParameter; }
            set
            {
                if (transitionParameter != value)
                {
                    transitionParameter = value;
                    this.RaisePropertyChanged(n => n.TransitionParameter);
                }
            }
        }

        public Command Back { get; private set; }

        public NavigationService(System.Windows.Navigation.NavigationService navigationService)
        {
            // Both commands are built before BaseNavigationService is set, since its setter raises
            // CanExecuteChanged on them.
            Back = new Command(
                () => GoBack(), 
                () => BaseNavigationService != null && BaseNavigationService.CanGoBack);
            NavigateTo = new Command<string>(uri => Navigate(new Uri(uri, UriKind.RelativeOrAbsolute)));
            BaseNavigationService = navigationService;
        }

        public NavigationService(System.Windows.Navigation.NavigationService navigationService, Uri currentUri)
            : this(navigationService)
        {
            // Gives CurrentUri a value before the first Navigated event, for a page already shown
            // when this is built.
            CurrentUri = currentUri;
        }

        void BaseNavigationServiceNavigationStopped(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            // Undoes the Navigating change. Example: with history [A, B], going back removes B and
            // stores it in oldUri; if the navigation is stopped, B is added again, giving [A, B].
            if (mode == NavigationMode.Back)
            {
                history.Add(oldUri);
            }
            else if (mode == NavigationMode.New || mode == NavigationMode.Forward)
            {
                // A stopped new navigation to C turns [A, B, C] back into [A, B].
                if (history.Count > 0)
                    history.RemoveAt(history.Count - 1);
            }
        }

        private Uri oldUri;
        private Uri newUri;

        void BaseNavigationServiceNavigating(object sender, NavigatingCancelEventArgs e)
        {
            // oldUri is read before the list changes, so it holds the current page's entry; other
            // modes such as Refresh leave history alone.
            mode = e.NavigationMode;
            oldUri = history.LastOrDefault();
            newUri = e.Uri;
            if (mode == NavigationMode.Back)
            {
                if (history.Count > 0)
                {
                    history.RemoveAt(history.Count - 1);
                }
            }
            else if (mode == NavigationMode.Forward || mode == NavigationMode.New)
            {
                history.Add(e.Uri);
            }
        }

        private void BaseNavigationServiceNavigated(object sender, NavigationEventArgs e)
        {
            Back.RaiseCanExecuteChanged();
            NavigateTo.RaiseCanExecuteChanged();
            // CurrentUri takes the uri reported by the base service, not the one passed to
            // Navigate.
            CurrentUri = e.Uri;
        }

        public void GoBack(string transitionName = null, object transitionParameter = null)
        {
            // The transition values are set even when there is nothing to go back to; omitted
            // arguments reset them to null.
            TransitionName = transitionName;
            TransitionParameter = transitionParameter;
            if (BaseNavigationService.CanGoBack)
            {
                BaseNavigationService.GoBack();
            }
        }

        public void Navigate<T>(Uri uri, T parameters, string transitionName = null, object transitionParameter = null)
        {
            // The transition values are set before navigating, so they already hold this call's
            // values when the navigation's events fire.
            TransitionParameter = transitionParameter;
            TransitionName = transitionName;
            NavigateAndExecute(uri, content =>
                {
                    // Dispatch prefers the typed IPageWithParameters<T> and falls back to the
                    // untyped interface; a page implementing neither gets no parameters.
                    var contentWithParameters = content as IPageWithParameters<T>;
                    if (contentWithParameters != null)
                    {
                        contentWithParameters.Load(parameters);
                    }
                    else {
                        var untypedContentWithParameters = content as IPageWithParameters;
                        if (untypedContentWithParameters != null) {
                            untypedContentWithParameters.Load(parameters);
                        }
                    }
                });
        }

        public void Navigate(Uri uri, object parameter = null, string transitionName = null, object transitionParameter = null)
        {
            // This goes through T = object, so only pages implementing IPageWithParameters<object>
            // get the typed Load; others get it only if they implement the untyped interface.
            Navigate<object>(uri, parameter, transitionName, transitionParameter);
        }

        public void Navigate(string url, UriKind uriKind = UriKind.Relative)
        {
            // With one argument this resolves to the object overload, so a page with parameters
            // still has Load called, with null.
            Navigate(new Uri(url, uriKind));
        }

        public void NavigateIfOnline(string url, Action fallback)
        {
            // A registered INetworkConnectivity takes precedence; without one, only the presence
            // of any network is checked, not internet access.
            if (IoC.IsRegistered<INetworkConnectivity>())
            {
                if (IoC.Get<INetworkConnectivity>().HasInternetAccess)
                {
                    // The url is always treated as relative here; when offline with a null
                    // fallback, the call does nothing.
                    Navigate(new Uri(url, UriKind.Relative));
                }
                else if (fallback != null)
                {
                    fallback();
                }
            } else
            {
                if (NetworkInterface.GetIsNetworkAvailable()) {
                    Navigate(new Uri(url, UriKind.Relative));
                }
                else if (fallback != null)
                {
                    fallback();
                }
            }
        }

        public void Navigate<T>(string url, T parameters, UriKind uriKind = UriKind.Relative)
        {
            Navigate(new Uri(url, uriKind), parameters);
        }

        public void NavigateIfOnline<T>(string url, T parameters, Action fallback)
        {
            // Same check as the non-generic NavigateIfOnline, with the parameters passed on to the
            // page.
            if (IoC.IsRegistered<INetworkConnectivity>())
            {
                if (IoC.Get<INetworkConnectivity>().HasInternetAccess)
                {
                    Navigate(new Uri(url, UriKind.Relative), parameters);
                }
                else if (fallback != null)
                {
                    fallback();
                }
            } else
            {
                if (NetworkInterface.GetIsNetworkAvailable()) {
                    Navigate(new Uri(url, UriKind.Relative), parameters);
                }
                else if (fallback != null)
                {
                    fallback();
                }
            }
        }

        private void NavigateAndExecute(Uri uri, Action<object> action)
        {
            // One-shot handler that detaches itself, so the action runs only for the next
            // Navigated event. That event may also belong to a different navigation completing
            // first. A navigation cancelled or stopped raises none, so the handler goes with it.
            NavigatedEventHandler h = null;
            NavigationStoppedEventHandler s = null;
            h = (o, e) => 
                { 
                    BaseNavigationService.Navigated -= h;
                    BaseNavigationService.NavigationStopped -= s;
                    // Clearing h is how the check after Navigate sees that the navigation already
                    // completed inside the call.
                    h = null;
                    action(e.Content);
                };
            s = (o, e) =>
                {
                    BaseNavigationService.Navigated -= h;
                    BaseNavigationService.NavigationStopped -= s;
                };
            BaseNavigationService.Navigated += h;
            // The stop of a navigation this one replaces is raised within Navigate, so s is
            // attached after it, unless this navigation has already completed.
            if (!BaseNavigationService.Navigate(UriMapper != null ? UriMapper(uri) : uri))
                s(this, null);
            else if (h != null)
                BaseNavigationService.NavigationStopped += s;
        }
        /// <summary>
        /// Parses its string argument as relative or absolute; a string that is not a valid uri
        /// throws from the Uri constructor.
        /// </summary>
        public Command<string> NavigateTo { get; private set; }
    }
}
