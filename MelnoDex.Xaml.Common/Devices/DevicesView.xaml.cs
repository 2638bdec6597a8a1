/*
 * Code-behind that drives the view's visual states from a DevicesViewModel's CurrentState. It also
 * places the remove-device confirmation overlay beside the clicked button. Clicking remove sets
 * the state to ConfirmDeleteState, and releasing the mouse on the overlay returns it to
 * NormalState.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MelnoDex.Core.Model.MelnoDexApi;
using MelnoDex.Core.Services;
using MelnoDex.Xaml.Common.Resources;
using Microsoft;
using NExtensions.InversionOfControl;

namespace MelnoDex.Xaml.Common.Devices
{
  public partial class DevicesView : UserControl
  {
    public DevicesView()
    {
      InitializeComponent();
      // The view model's CurrentState is the visual state shown.
      DataContextChanged += (s, e) =>
      {
        var vm = e.NewValue as DevicesViewModel;
        if (vm == null) return;
        // The first state is applied without transitions, and later changes made through the
        // handler below are animated.
        if (vm.CurrentState != null) VisualStateManager.GoToState(this, vm.CurrentState, false);
        vm.PropertyChanged += (o, a) =>
        {
          if (a.PropertyName == "CurrentState" && vm.CurrentState != null) VisualStateManager.GoToState(this, vm.CurrentState, true);
        };
      };
    }

    private void OnRemoveDeviceClick(object sender,
                                     RoutedEventArgs e)
    {
      var btn = sender as Button;
      double controlHeight = ActualHeight;
      // Top-left corner of the button, in this view's coordinates.
      Point containerTransform = btn.TransformToVisual(this)
                                    .Transform(new Point(0,
                                                         0));
      double containerTop = containerTransform.Y;
      double containerRight = containerTransform.X;

      // Keeps the overlay inside the view. With ActualHeight 400, an overlay height of 150 and a
      // button top of 300, 450 exceeds 400, so the top becomes 400 - 150 - 20 = 230.
      if ((confirmRemoveDevice.Height + containerTop) > controlHeight)
      {
        containerTop = controlHeight - confirmRemoveDevice.Height - 20;
      }
      // The confirm button's bindings now resolve against the clicked row's item.
      confirmRemoveButton.DataContext = btn.DataContext;

      // The left margin is X minus the overlay width, so the overlay's right edge lines up with
      // the button's left edge.
      confirmRemoveDevice.Margin = new Thickness(containerRight - confirmRemoveDevice.Width,
                                                 containerTop,
                                                 0,
                                                 0);

      var vm = DataContext as DevicesViewModel;
      if (vm == null) return;
      vm.CurrentState = "ConfirmDeleteState";
    }

    private void OnConfirmOverlayMouseLeftButtonUp(object sender,
                                                   MouseButtonEventArgs e)
    {
      var vm = DataContext as DevicesViewModel;
      if (vm == null) return;
      vm.CurrentState = "NormalState";
    }
  }
}
