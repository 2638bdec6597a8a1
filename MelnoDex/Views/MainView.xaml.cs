/*
 * Hosts the app's navigation frame and wires up shared navigation and full-screen behaviour. The
 * constructor ties the view model's visual state to the view, registers a navigation service with
 * IoC for view models, may navigate home, and hooks root-level mouse, keyboard and full-screen
 * events. After each frame navigation, OnFrameNavigated switches between the player and default
 * content states and shows or hides the settings button and the full-screen message.
 * Content_FullScreenChanged keeps that message in step whenever full screen changes. A
 * double-click toggles full screen outside the player, and Escape leaves it.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using NExtensions;
using NExtensions.InversionOfControl;
using NExtensions.ViewModel;
using MelnoDex.Core.Services;
using Microsoft.SilverlightMediaFramework.Plugins.Primitives;
using MelnoDex.Core.Messaging;
using MelnoDex.Utils;
using MelnoDex.Views.Player;
using GalaSoft.MvvmLight.Messaging;

namespace MelnoDex.Views
{
    public partial class MainView
    {
        public MainView()
        {
            InitializeComponent();
            // The view model's CurrentVisualState is the WindowStates state shown (Normal or SettingsPane)
            var viewModel = (MainViewModel)DataContext;
            viewModel.PropertyChanged += (s, e) => { if (e.PropertyName == "CurrentVisualState") VisualStateManager.GoToState(this, viewModel.CurrentVisualState, true); };
            // The host's NavigationState follows the frame's page as /{path}, as Silverlight's frame kept it
            frame.Navigating += (s, e) => Application.Current.Host.NavigationState = Regex.Match("" + e.Uri, "/Views(/[^.?]*)").Groups[1].Value;
            // The view models' navigation service, over the frame's, mapping /{path} to /Views/{path}.xaml
            IoC.Register(new NExtensions.Navigation.NavigationService(frame.NavigationService) { UriMapper = uri => new Uri("/Views" + uri.OriginalString.Split('?')[0] + ".xaml", UriKind.Relative) });

            // Registration must come first, because IoC.Get resolves the service just registered.
            // Example: "/Home/HomeView" maps to "/Views/Home/HomeView.xaml", and the Navigating
            // handler sets NavigationState back to "/Home/HomeView". When IsSkipHomeView is set,
            // no page is loaded here.
            if (!DeeplinkHandler.IsSkipHomeView)
            {
                IoC.Get<NExtensions.Navigation.NavigationService>().Navigate("/Home/HomeView");
            }

            // With handledEventsToo false, these handlers run only for events no element below has
            // already handled, so a click a control consumes never toggles full screen.
            Application.Current.RootVisual.AddHandler(MouseLeftButtonDownEvent, new MouseButtonEventHandler(this.OnMouseLeftButtonDown), handledEventsToo: false);
            Application.Current.RootVisual.AddHandler(KeyDownEvent, new KeyEventHandler(this.OnKeyDown), handledEventsToo: false);
            Application.Current.Host.Content.FullScreenChanged += new EventHandler(Content_FullScreenChanged);
        }

        private void OnFrameNavigated(object sender, NavigationEventArgs e)
        {
            // The settings button is hidden only while the player page is shown.
            SettingsButton.Visibility = e.Content is PlayerView ? Visibility.Collapsed : Visibility.Visible;
            var fullScreenMessageVisibility = Visibility.Collapsed;
            if (e.Content is PlayerView)
            {
                fullScreenMessageVisibility = Visibility.Collapsed;
                VisualStateManager.GoToState(this, PlayerContentState.Name, true);
            }
            else
            {
                // Uses the same rule as Content_FullScreenChanged, so navigating and changing full
                // screen leave the message in the same state.
                fullScreenMessageVisibility = Application.Current.Host.Content.IsFullScreen ? Visibility.Visible : Visibility.Collapsed;
                VisualStateManager.GoToState(this, DefaultContentState.Name, true);
            }
            this.FullScreenMessage.Visibility = fullScreenMessageVisibility;
        }

        private void Content_FullScreenChanged(object sender, EventArgs e)
        {
            if (Application.Current.Host.Content.IsFullScreen && !(frame.Content is PlayerView))
            {
                FullScreenMessage.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                FullScreenMessage.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Marking the key as handled stops it routing further once full screen has been left.
            if (e.Key == Key.Escape && Application.Current.Host.Content.IsFullScreen)
            {
                Application.Current.Host.Content.IsFullScreen = false;
                e.Handled = true;
            }
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // On the player page, clicks never toggle full screen here.
            if (frame.Content is PlayerView)
                return;

            // Only a double-click toggles full screen; single clicks are ignored.
            if (e.ClickCount == 2)
                Application.Current.Host.Content.IsFullScreen = !Application.Current.Host.Content.IsFullScreen;
        }
    }
}
