/*
 * Base page that passes navigation and load calls on to its CoreViewModel data context, and does
 * nothing when the data context is missing or of another type.
 */
using System.Windows.Controls;
using System.Windows.Navigation;
using NExtensions.Navigation;

namespace MelnoDex.Views
{
    public class CorePage : Page, IPageWithParameters
    {
        protected CoreViewModel ViewModel
        {
            get { return DataContext as CoreViewModel; }
        }

        /// <summary>
        /// The view model is told before the base page does its own handling, both on arrival and
        /// on departure.
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            if (ViewModel != null)
                ViewModel.OnNavigatedTo(e);
            base.OnNavigatedTo(e);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            if (ViewModel != null)
                ViewModel.OnNavigatedFrom(e);
            base.OnNavigatedFrom(e);
        }

        public void Load(object o)
        {
            if(ViewModel!=null)
                ViewModel.Load(o);
        }
    }
}
