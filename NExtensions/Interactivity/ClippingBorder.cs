/*
 * A behavior that clips the attached element to a rounded rectangle inset by Padding, with corner
 * radii RadiusX and RadiusY. One RectangleGeometry is created on the first Clip() call and
 * assigned to the element's Clip. Later calls only update its Rect and radii. Clip() runs on
 * attach, on Loaded, on SizeChanged, and whenever any of the three dependency properties changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Media;
using System.Windows.Controls.Primitives;

namespace NExtensions.Interactivity
{
    public class ClippingBorder : Behavior<FrameworkElement>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            // These handlers keep the clip in step with layout. Before the first layout pass,
            // ActualWidth and ActualHeight are still zero.
            this.AssociatedObject.Loaded += new RoutedEventHandler(AssociatedObject_Loaded);
            this.AssociatedObject.SizeChanged += new SizeChangedEventHandler(AssociatedObject_SizeChanged);
            Clip();
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            // A fresh delegate still removes the handler, because delegate equality compares
            // target and method, not instance identity.
            this.AssociatedObject.Loaded -= new RoutedEventHandler(AssociatedObject_Loaded);
            this.AssociatedObject.SizeChanged -= new SizeChangedEventHandler(AssociatedObject_SizeChanged);

        }

        void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            Clip();
        }
        void AssociatedObject_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Clip();
        }
        private RectangleGeometry clipping;

        private void Clip()
        {
            // Property-changed callbacks can fire before the behavior is attached, while
            // AssociatedObject is still null.
            if (this.AssociatedObject == null)
                return;

            // The geometry is created once and kept. The element holds a reference to it, so later
            // changes to Rect and radii take effect without reassigning Clip.
            if (clipping == null)
            {
                clipping = new RectangleGeometry();
                this.AssociatedObject.Clip = clipping;
            }

            // Rect and radii are updated only when both actual sizes pass IsRational. A radius or
            // padding change made while that check fails shows up at the next successful Clip.
            if(AssociatedObject.ActualWidth.IsRational() && AssociatedObject.ActualHeight.IsRational())
            {
                // For a 100x50 element with Padding 10 on every side, this gives Rect(10, 10, 80,
                // 30). If the padding exceeds the size, Math.Max clamps the width or height to 0
                // rather than going negative.
                this.clipping.Rect = new Rect(Padding.Left, Padding.Top, Math.Max(0.0, AssociatedObject.ActualWidth - (Padding.Left + Padding.Right)), Math.Max(0.0, AssociatedObject.ActualHeight - (Padding.Top + Padding.Bottom)));

                this.clipping.RadiusX = this.RadiusX;
                this.clipping.RadiusY = this.RadiusY;
            }
        }

        public static readonly DependencyProperty RadiusXProperty =
            DependencyProperty.Register(
                "RadiusX", 
                typeof(double),
                typeof(ClippingBorder), 
                new PropertyMetadata(
                    (d, e) => { ((ClippingBorder)d).OnRadiusXChanged((double)e.OldValue, (double)e.NewValue); }));

        public double RadiusX
        {
            get { return (double)GetValue(RadiusXProperty); }
            set { SetValue(RadiusXProperty, value); }
        }

        void OnRadiusXChanged(double oldValue, double newValue)
        {
            Clip();
        }

        public static readonly DependencyProperty RadiusYProperty =
            DependencyProperty.Register(
                "RadiusY",
                typeof(double),
                typeof(ClippingBorder),
                new PropertyMetadata(
                    (d, e) => { ((ClippingBorder)d).OnRadiusYChanged((double)e.OldValue, (double)e.NewValue); }));

        public double RadiusY
        {
            get { return (double)GetValue(RadiusYProperty); }
            set { SetValue(RadiusYProperty, value); }
        }
        void OnRadiusYChanged(double oldValue, double newValue)
        {
            Clip();
        }



        public static readonly DependencyProperty PaddingProperty =
            DependencyProperty.Register(
                "Padding",
                typeof(Thickness),
                typeof(ClippingBorder),
                new PropertyMetadata(
                    (d,e)=>{ ((ClippingBorder)d).OnPaddingChanged((Thickness)e.OldValue, (Thickness)e.NewValue);}));

        public Thickness Padding
        {
            get { return (Thickness)GetValue(PaddingProperty); }
            set { SetValue(PaddingProperty, value); }
        }
        void OnPaddingChanged(Thickness oldValue, Thickness newValue)
        {
            Clip();
        }

    }
}
