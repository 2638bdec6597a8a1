using System;
using System.Globalization;
using System.Windows.Data;

namespace NExtensions.Data
{
    /// <summary>
    /// Turns a value into a bool: a bool stays itself, a string is parsed, a number is true when
    /// not zero, anything else is true when not null. A parameter other than "!" is what gets
    /// converted; "!" negates the result.
    /// </summary>
    public class BoolConverter : IValueConverter
    {
        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter != null && !"!".Equals(parameter))
            {
                value = parameter;
            }
            bool result;
            if (value is bool)
            {
                result = (bool)value;
            }
            else if (value is string)
            {
                bool.TryParse((string)value, out result);
            }
            else if (value is IConvertible)
            {
                result = System.Convert.ToDouble(value, culture) != 0;
            }
            else
            {
                result = value != null;
            }
            return "!".Equals(parameter) ? !result : result;
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
