/*
 * Binding converter that scales an integer by a percentage given as the converter parameter;
 * converting back returns the value unchanged.
 */
using System;
using System.Windows.Data;

namespace MelnoDex.Views
{
    public class PercentageToWidthConverter : IValueConverter
    {
        #region Public Methods

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((value == null) || (parameter == null))
            {
                return value;
            }

            int percentage = 0;

            if (!int.TryParse(parameter.ToString(), out percentage))
            {
                return value;
            }

            // Integer arithmetic truncates: 250 with parameter "40" gives 10000 / 100 = 100, and
            // 33 with "50" gives 16.
            return (int)value * percentage / 100;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }

        #endregion
    }
}
