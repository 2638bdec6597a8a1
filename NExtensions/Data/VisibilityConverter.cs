/*
 * Converts binding values to Visibility. A Visibility value passes through, or is inverted when
 * the parameter is "!". A VisibilityConverterParameter instead compares the value with its own
 * Value. Anything else goes through the base class's boolean conversion.
 */
using System;
using System.Globalization;
using System.Windows;


namespace NExtensions.Data
{
    public class VisibilityConverter : BoolConverter
    {
        public override object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // directly convert visibility
            var v = value as Visibility?;
            if (v != null)
            {
                if ("!".Equals(parameter))
                {
                    // Collapsed becomes Visible, and every other value becomes Collapsed.
                    return v.Value == Visibility.Collapsed ? Visibility.Visible : Visibility.Collapsed;
                }
                return v.Value;
            }


            // advanced conversion
            var advconv = parameter as VisibilityConverterParameter;
            if (advconv != null)
            {
                // The base converter turns the parameter's Value into a bool, and the source value
                // is compared with that bool. IfTrue shows the element on a match and hides it
                // otherwise; any other condition does the reverse.
                var converted = (bool)base.Convert(advconv.Value, targetType, null, culture);
                var itrue = advconv.Condition == VisibilityCondition.IfTrue ? Visibility.Visible : Visibility.Collapsed;
                var ifalse = advconv.Condition == VisibilityCondition.IfTrue ? Visibility.Collapsed : Visibility.Visible;
                return Equals(value, converted)
                    ?
                        itrue :
                        ifalse;
            }


            var result = (bool)base.Convert(value, targetType, parameter, culture);


            return result ? Visibility.Visible :
                    Visibility.Collapsed;

        }
    }
}
