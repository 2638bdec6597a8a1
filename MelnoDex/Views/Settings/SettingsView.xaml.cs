/*
 * Code-behind for a settings user control that loads its XAML content when constructed and raises
 * Canceled from a click handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using MelnoDex.Core.Player;

namespace MelnoDex.Views.Settings
{
    public partial class SettingsView : UserControl
    {
        public event EventHandler Canceled;
        
        public SettingsView()
        {
            InitializeComponent();
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            // With no subscribers the event is null, and invoking it would throw, so raising is
            // skipped.
            if (Canceled != null)
            {
                Canceled(this, new EventArgs());
            }
        }
    }
}
