/*
 * An ItemsControl that alternates item templates by position. Each container that is a
 * ContentPresenter gets its template from the item's index in Items: even positions use
 * ItemTemplate and odd positions use AlternatingItemTemplate.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MelnoDex.Xaml.Common.Controls
{
  public class AlternateItemsControl : ItemsControl
  {
    /// <summary>
    /// Registered with null metadata, so the value is null until it is set.
    /// </summary>
    public static readonly DependencyProperty PrimaryBackgroundBrushProperty
      = DependencyProperty.Register("PrimaryBackgroundBrush",
                                    typeof(Brush),
                                    typeof(AlternateItemsControl),
                                    null);

    public static readonly DependencyProperty SecondaryBackgroundBrushProperty
      = DependencyProperty.Register("SecondaryBackgroundBrush",
                                    typeof(Brush),
                                    typeof(AlternateItemsControl),
                                    null);

    public Brush PrimaryBackgroundBrush
    {
      get
      {
        return (Brush)GetValue(PrimaryBackgroundBrushProperty);
      }
      set
      {
        SetValue(PrimaryBackgroundBrushProperty,
                 value);
      }
    }

    /// <summary>
    /// This is a plain CLR property, not a dependency property, so XAML can set it but a binding
    /// cannot target it, and changing it does not re-template containers that are already prepared.
    /// </summary>
    public DataTemplate AlternatingItemTemplate
    {
      get; set;
    }

    public Brush SecondaryBackgroundBrush
    {
      get
      {
        return (Brush)GetValue(SecondaryBackgroundBrushProperty);
      }
      set
      {
        SetValue(SecondaryBackgroundBrushProperty,
                 value);
      }
    }

    protected override void PrepareContainerForItemOverride(DependencyObject element,
                                                            object item)
    {
      base.PrepareContainerForItemOverride(element,
                                           item);

      var presenter = element as ContentPresenter;
      if (presenter == null) return;
      // IndexOf returns the first match, so a duplicate item takes the template of its first
      // position. For example, index 3 gives 3 % 2 = 1, which picks AlternatingItemTemplate.
      presenter.ContentTemplate = Items.IndexOf(item) % 2 == 0 ? ItemTemplate : AlternatingItemTemplate;
    }
  }
}
