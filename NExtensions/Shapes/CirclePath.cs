/*
 * Draws a clockwise elliptical arc filling the arranged area, from StartAngle to EndAngle in
 * degrees measured clockwise from the top. The constructor builds one geometry holding a single
 * ArcSegment, which Draw updates in place on every arrange and on each angle change.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace NExtensions.Shapes
{
    public class CirclePath : Path
    {

        ArcSegment arc;

        PathFigure figure;

        /// <summary>
        /// Empty until the first arrange, which keeps Draw from running before layout; angle
        /// changes made earlier are drawn then.
        /// </summary>
        Size arrangedSize = Size.Empty;

        #region public double EndAngle

        public static readonly DependencyProperty EndAngleProperty =
            DependencyProperty.Register(
                "EndAngle",
                typeof(double),
                typeof(CirclePath),
                new PropertyMetadata((d, e) => ((CirclePath)d).OnEndAngleChanged((double)e.OldValue, (double)e.NewValue)));

        public double EndAngle
        {
            get { return (double)GetValue(EndAngleProperty); }
            set { SetValue(EndAngleProperty, value); }
        }

        #endregion

        #region public double StartAngle

        public static readonly DependencyProperty StartAngleProperty =
            DependencyProperty.Register(
                "StartAngle",
                typeof(double),
                typeof(CirclePath),
                new PropertyMetadata((d, e) => ((CirclePath)d).OnStartAngleChanged((double)e.OldValue, (double)e.NewValue)));

        public double StartAngle
        {
            get { return (double)GetValue(StartAngleProperty); }
            set { SetValue(StartAngleProperty, value); }
        }

        #endregion

        public CirclePath()
        {
            arc = new ArcSegment();
            arc.SweepDirection = SweepDirection.Clockwise;

            figure = new PathFigure();
            figure.Segments.Add(arc);

            PathGeometry geom = new PathGeometry();
            geom.Figures.Add(figure);

            Data = geom;

            // Insets by half the stroke as it is at construction; later StrokeThickness changes
            // don't update it.
            Margin = new Thickness(StrokeThickness / 2);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // The arc takes the arranged size, which holds an explicit Width or Height, so Draw
            // has real dimensions to work with on every layout.
            arrangedSize = finalSize;
            Draw();

            return base.ArrangeOverride(finalSize);
        }

        private static double PositiveModulo(double value, double modulus)
        {
            // C# % keeps the dividend's sign, so -90 gives -90 + 360 = 270.
            return (value < 0) ? value % modulus + modulus : value % modulus;
        }

        private void Draw()
        {
            if (figure == null || arc == null || arrangedSize.IsEmpty)
            {
                return;
            }

            // Subtracting the stroke keeps it inside the bounds: a 100 x 100 area with stroke 10
            // gives radius 45, centred at 50.
            var radiusX = (arrangedSize.Width - StrokeThickness) / 2;
            var radiusY = (arrangedSize.Height - StrokeThickness) / 2;

            // A stroke wider than the area leaves the previous geometry unchanged.
            if (radiusX < 0 || radiusY < 0)
            {
                return;
            }

            arc.Size = new Size(radiusX, radiusY);

            var posStartAngle = PositiveModulo(StartAngle, 360);
            // EndAngle 360 normalizes to 0, so with a start of 0 both points coincide and no arc
            // is drawn.
            var posEndAngle = PositiveModulo(EndAngle, 360);

            // The clockwise sweep is winkelDiff mod 360 and is large above 180: start 90, end 30
            // gives -60, a 300-degree sweep, so IsLargeArc is true; start 300, end 60 gives -240,
            // a 120-degree sweep, so false.
            var winkelDiff = posEndAngle - posStartAngle;
            arc.IsLargeArc = winkelDiff > 180 || (winkelDiff < 0 && winkelDiff > -180);
            // Subtracting 90 moves angle 0 to the top; with y growing downward, rising angles run
            // clockwise, so 90 maps to the right edge.
            figure.StartPoint = new Point(
                Math.Cos(ToRadians(posStartAngle - 90)) * radiusX + radiusX + StrokeThickness / 2,
                Math.Sin(ToRadians(posStartAngle - 90)) * radiusY + radiusY + StrokeThickness / 2);
            arc.Point = new Point(
                Math.Cos(ToRadians(posEndAngle - 90)) * radiusX + radiusX + StrokeThickness / 2,
                Math.Sin(ToRadians(posEndAngle - 90)) * radiusY + radiusY + StrokeThickness / 2);
        }

        private void OnEndAngleChanged(double oldValue, double newValue)
        {
            Draw();
        }

        private void OnStartAngleChanged(double oldValue, double newValue)
        {
            Draw();
        }

        private double ToRadians(double degreeAngle)
        {
            return (degreeAngle / 180) * Math.PI;
        }
    }
}
