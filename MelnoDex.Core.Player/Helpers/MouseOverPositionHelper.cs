/*
 * Tracks the mouse over an attached FrameworkElement and publishes its position as dependency
 * properties in three forms: raw element coordinates, a fraction of the element's actual size, and
 * a value mapped into caller-set horizontal and vertical bounds. Setting Element hooks its
 * MouseMove and MouseLeave events, and each move stores the raw point and recomputes the derived
 * points. Changing a Min or Max recomputes the matching Range, and a Range change recomputes the
 * derived points, so bindings follow both pointer movement and bound edits.
 */
using System.Windows;
using System.Windows.Input;

namespace MelnoDex.Core.Player.Helpers
{
	public class MouseOverPositionHelper : DependencyObject
	{
		public FrameworkElement Element
		{
			get { return GetValue(ElementProperty) as FrameworkElement; }
			set { SetValue(ElementProperty, value); }
		}

		public double HorizontalMax
		{
			get { return (double)GetValue(HorizontalMaxProperty); }
			set { SetValue(HorizontalMaxProperty, value); }
		}

		public double HorizontalMin
		{
			get { return (double)GetValue(HorizontalMinProperty); }
			set { SetValue(HorizontalMinProperty, value); }
		}

		public double HorizontalRange
		{
			get { return (double)GetValue(HorizontalRangeProperty); }
			set { SetValue(HorizontalRangeProperty, value); }
		}

		public Point MouseOverPosition
		{
			get { return (Point)GetValue(MouseOverPositionProperty); }
			set { SetValue(MouseOverPositionProperty, value); }
		}

		public Point MouseOverPositionCustom
		{
			get { return (Point)GetValue(MouseOverPositionCustomProperty); }
			set { SetValue(MouseOverPositionCustomProperty, value); }
		}

		public Point MouseOverPositionPercent
		{
			get { return (Point)GetValue(MouseOverPositionPercentProperty); }
			set { SetValue(MouseOverPositionPercentProperty, value); }
		}

		public double VerticalMax
		{
			get { return (double)GetValue(VerticalMaxProperty); }
			set { SetValue(VerticalMaxProperty, value); }
		}

		public double VerticalMin
		{
			get { return (double)GetValue(VerticalMinProperty); }
			set { SetValue(VerticalMinProperty, value); }
		}

		public double VerticalRange
		{
			get { return (double)GetValue(VerticalRangeProperty); }
			set { SetValue(VerticalRangeProperty, value); }
		}

		/// <summary>
		/// Leaving the element resets the raw position to its default Point and recomputes the
		/// derived values from it.
		/// </summary>
		private void newValue_MouseLeave(object sender, MouseEventArgs e)
		{
			ClearValue(MouseOverPositionProperty);
			UpdateMouseOverPosition();
		}

		/// <summary>
		/// GetPosition is relative to Element, so the origin is the element's top-left corner.
		/// </summary>
		private void newValue_MouseMove(object sender, MouseEventArgs e)
		{
			MouseOverPosition = e.GetPosition(Element);
			UpdateMouseOverPosition();
		}

		/// <summary>
		/// The old element is unhooked first so a replaced element stops driving this helper; a
		/// null new value leaves nothing attached.
		/// </summary>
		private void OnElementChanged(FrameworkElement oldValue, FrameworkElement newValue)
		{
			if (oldValue != null)
			{
				oldValue.MouseMove -= newValue_MouseMove;
				oldValue.MouseLeave -= newValue_MouseLeave;
			}

			if (newValue != null)
			{
				newValue.MouseMove += newValue_MouseMove;
				newValue.MouseLeave += newValue_MouseLeave;
			}
		}

		/// <summary>
		/// Keeps Range equal to Max minus Min whenever either bound changes; a Max below Min gives
		/// a negative range, which maps in reverse.
		/// </summary>
		private void OnHorizontalMaxChanged(double oldValue, double newValue)
		{
			HorizontalRange = HorizontalMax - HorizontalMin;
		}

		private void OnHorizontalMinChanged(double oldValue, double newValue)
		{
			HorizontalRange = HorizontalMax - HorizontalMin;
		}

		/// <summary>
		/// Re-maps the current position so MouseOverPositionCustom reflects new bounds without
		/// waiting for the next mouse move.
		/// </summary>
		private void OnHorizontalRangeChanged(double oldValue, double newValue)
		{
			UpdateMouseOverPosition();
		}

		private void OnMouseOverPositionChanged(Point oldValue, Point newValue)
		{
		}

		private void OnMouseOverPositionCustomChanged(Point oldValue, Point newValue)
		{
		}

		private void OnMouseOverPositionPercentChanged(Point oldValue, Point newValue)
		{
		}

		private void OnVerticalMaxChanged(double oldValue, double newValue)
		{
			VerticalRange = VerticalMax - VerticalMin;
		}

		private void OnVerticalMinChanged(double oldValue, double newValue)
		{
			VerticalRange = VerticalMax - VerticalMin;
		}

		private void OnVerticalRangeChanged(double oldValue, double newValue)
		{
			UpdateMouseOverPosition();
		}

		private void UpdateMouseOverPosition()
		{
			object oValue = GetValue(MouseOverPositionProperty);
			// A missing element, or one with zero actual width or height, would divide by zero
			// below, so both outputs are cleared to their defaults instead.
			if (oValue == null || Element == null || Element.ActualWidth == 0 || Element.ActualHeight == 0)
			{
				ClearValue(MouseOverPositionCustomProperty);
				ClearValue(MouseOverPositionPercentProperty);
				return;
			}
			var point = (Point)oValue;
			// Example: for a 200x100 element with the mouse at (50, 25), the fraction is (0.25,
			// 0.25).
			MouseOverPositionPercent = new Point(point.X / Element.ActualWidth, point.Y / Element.ActualHeight);
			// Continuing: with HorizontalMin 10 and HorizontalMax 30 the range is 20, so X maps to
			// 0.25 * 20 + 10 = 15; with VerticalMin 0 and VerticalMax 100, Y maps to 25. This
			// reads MouseOverPositionPercent back, so the percent must be assigned first.
			MouseOverPositionCustom = new Point((MouseOverPositionPercent.X * HorizontalRange) + HorizontalMin, (MouseOverPositionPercent.Y * VerticalRange) + VerticalMin);
		}

		/// <summary>
		/// Each registration wires a change callback that casts the sender back to this helper and
		/// forwards typed old and new values, driving the hook, range and update chain. No defaults
		/// are given, so doubles start at 0 and points at (0, 0).
		/// </summary>
		public static readonly DependencyProperty ElementProperty = DependencyProperty.Register("Element", typeof(FrameworkElement), typeof(MouseOverPositionHelper), new PropertyMetadata((d, e) => ((MouseOverPositionHelper)d).OnElementChanged((FrameworkElement)e.OldValue, (FrameworkElement)e.NewValue)));
		public static readonly DependencyProperty HorizontalMaxProperty = DependencyProperty.Register("HorizontalMax", typeof(double), typeof(MouseOverPositionHelper), new PropertyMetadata((d, e) => ((MouseOverPositionHelper)d).OnHorizontalMaxChanged((double)e.OldValue, (double)e.NewValue)));
		public static readonly DependencyProperty HorizontalMinProperty = DependencyProperty.Register("HorizontalMin", typeof(double), typeof(MouseOverPositionHelper), new PropertyMetadata((d, e) => ((MouseOverPositionHelper)d).OnHorizontalMinChanged((double)e.OldValue, (double)e.NewValue)));
		public static readonly DependencyProperty HorizontalRangeProperty = DependencyProperty.Register("HorizontalRange", typeof(double), typeof(MouseOverPositionHelper), new PropertyMetadata((d, e) => ((MouseOverPositionHelper)d).OnHorizontalRangeChanged((double)e.OldValue, (double)e.NewValue)));
		public static readonly DependencyProperty MouseOverPositionCustomProperty = DependencyProperty.Register("MouseOverPositionCustom", typeof(Point), typeof(MouseOverPositionHelper), new PropertyMetadata((d, e) => ((MouseOverPositionHelper)d).OnMouseOverPositionCustomChanged((Point)e.OldValue, (Point)e.NewValue)));
		public static readonly DependencyProperty MouseOverPositionPercentProperty = DependencyProperty.Register("MouseOverPositionPercent", typeof(Point), typeof(MouseOverPositionHelper), new PropertyMetadata((d, e) => ((MouseOverPositionHelper)d).OnMouseOverPositionPercentChanged((Point)e.OldValue, (Point)e.NewValue)));
		public static readonly DependencyProperty MouseOverPositionProperty = DependencyProperty.Register("MouseOverPosition", typeof(Point), typeof(MouseOverPositionHelper), new PropertyMetadata((d, e) => ((MouseOverPositionHelper)d).OnMouseOverPositionChanged((Point)e.OldValue, (Point)e.NewValue)));
		public static readonly DependencyProperty VerticalMaxProperty = DependencyProperty.Register("VerticalMax", typeof(double), typeof(MouseOverPositionHelper), new PropertyMetadata((d, e) => ((MouseOverPositionHelper)d).OnVerticalMaxChanged((double)e.OldValue, (double)e.NewValue)));
		public static readonly DependencyProperty VerticalMinProperty = DependencyProperty.Register("VerticalMin", typeof(double), typeof(MouseOverPositionHelper), new PropertyMetadata((d, e) => ((MouseOverPositionHelper)d).OnVerticalMinChanged((double)e.OldValue, (double)e.NewValue)));
		public static readonly DependencyProperty VerticalRangeProperty = DependencyProperty.Register("VerticalRange", typeof(double), typeof(MouseOverPositionHelper), new PropertyMetadata((d, e) => ((MouseOverPositionHelper)d).OnVerticalRangeChanged((double)e.OldValue, (double)e.NewValue)));
	}
}
