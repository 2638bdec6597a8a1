/*
 * Code-behind for the splash screen. It sets an opaque solid background when the application runs
 * out of browser and exposes a Progress dependency property for binding.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace MelnoDex.Views
{
    public partial class Splashscreen
    {
        #region Static Fields

        /// <summary>
        /// The metadata callback casts the changed object to Splashscreen and forwards the old and
        /// new values, cast to double, to OnProgressChanged.
        /// </summary>
        public static readonly DependencyProperty ProgressProperty =
            DependencyProperty.Register("Progress", typeof(double), typeof(Splashscreen),
                new PropertyMetadata((d, e) => ((Splashscreen)d).OnProgressChanged((double)e.OldValue, (double)e.NewValue)));

        #endregion

        #region Constructors

        public Splashscreen()
        {
            InitializeComponent();

            if (Application.Current.IsRunningOutOfBrowser)
                LayoutRoot.Background = new SolidColorBrush(Color.FromArgb(255, 6, 31, 49));
        }

        #endregion

        #region Properties

        public double Progress
        {
            get
            {
                return (double)GetValue(ProgressProperty);
            }
            set
            {
                SetValue(ProgressProperty, value);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The body is empty, so setting Progress only stores the value.
        /// </summary>
        void OnProgressChanged(double oldValue, double newValue)
        {
        }

        #endregion
    }
}
