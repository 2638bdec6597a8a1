/*
 * Code-behind for the player page: it loads the XAML, gives it a PlayerViewModel, switches visual
 * state when the content's data context changes, and clears a deeplink flag when the page is left.
 */
using System.Windows;
using System.Windows.Controls;
using MelnoDex.Utils;

namespace MelnoDex.Views.Player
{
    /// <summary>
    /// Player view.
    /// </summary>
    public partial class PlayerView : CorePage
    {
        public PlayerView()
        {
            InitializeComponent();
            // InitializeComponent runs first because it loads the XAML that player is declared in.
            DataContext = new PlayerViewModel(player);
        }

        /// <summary>
        /// A non-null data context shows the overlay state and a null one returns to the normal
        /// state.
        /// </summary>
        private void OnContentDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null)
            {
                VisualStateManager.GoToState(this, "OverlayState", true);
            }
            else
            {
                VisualStateManager.GoToState(this, "NormalState", true);
            }
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            // The flag is cleared before the base handler runs on every navigation away.
            DeeplinkHandler.IsSkipHomeView = false;
            base.OnNavigatedFrom(e);
        }

    }
}
