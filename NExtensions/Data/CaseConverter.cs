/*
 * Changes the case of string values for data binding according to the converter parameter. Values
 * that are not strings pass through unchanged, and ConvertBack returns its input as is.
 */
using System;
using System.Globalization;
using System.Windows.Data;


namespace NExtensions.Data
{
    public class CaseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var theString = value as String;
            if (theString == null)
                return value;

            // With no culture given, the current UI culture drives the case rules.
            if (culture == null)
                culture = CultureInfo.CurrentUICulture;


            // lower case
            if (StringComparer.OrdinalIgnoreCase.Compare("lower", parameter) == 0)
            {
                return theString.ToLower(culture);
            }
            // capitalize
            if (StringComparer.OrdinalIgnoreCase.Compare("capitalize", parameter) == 0 &&
                theString.Length > 1)
            {
                return Char.ToUpper(theString[0], culture) + theString.Substring(1);
            }
            // uppercase
            return theString.ToUpper(culture);
        }


        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
