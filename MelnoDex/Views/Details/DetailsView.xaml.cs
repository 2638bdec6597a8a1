/*
 * Switches the details page between a normal and a minimum visual state around a 912-pixel width,
 * re-evaluating only when a resize crosses that width.
 */
using MelnoDex.Utils;
using System;
using System.Windows;
using System.Windows.Navigation;

namespace MelnoDex.Views.Details
{
	public partial class DetailsView
	{
		//seuil
		const int MIN_SIZE_THRESHOLD = 912;

		public DetailsView()
		{
			InitializeComponent();
			this.SizeChanged += OnDetailsViewSizeChanged;
		}

		private void ComputeSizeState()
		{
			if (ActualWidth > MIN_SIZE_THRESHOLD)
				VisualStateManager.GoToState(this, NormalSize.Name, true);
			else
				VisualStateManager.GoToState(this, MinimumSize.Name, true);
		}

		private void OnDetailsViewSizeChanged(object sender, SizeChangedEventArgs e)
		{
			double prev = e.PreviousSize.Width - MIN_SIZE_THRESHOLD;
			double actual = e.NewSize.Width - MIN_SIZE_THRESHOLD;
			// Example: going from 900 to 950 wide gives signs -1 and 1, so the state is
			// recomputed; 950 to 1000 does not. A width of exactly 912 gives sign 0 and selects
			// the minimum state.
			if (System.Math.Sign(prev) != System.Math.Sign(actual))
			{
				ComputeSizeState();
			}
		}
		
		protected override void OnNavigatedFrom(NavigationEventArgs e)
		{
			DeeplinkHandler.IsSkipHomeView = false;
			base.OnNavigatedFrom(e);
		}
	}
}
