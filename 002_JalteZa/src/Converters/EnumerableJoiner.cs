/*
 * WPF value converter that shows a string array or List<string> as one string separated by comma
 * and space, and splits such text back into a string array.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace JalteZa.Converters
{
    public class EnumerableJoiner : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string passingItems = string.Empty;

            // Any other input, null included, gives an empty string instead of failing.
            if (!(value is string[]) && !(value is List<string>))
                return passingItems;

            if (value is string[])
                passingItems = string.Join(", ", (string[])value);

            if (value is List<string>)
                passingItems = string.Join(", ", (List<string>)value);

            return passingItems;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is string))
                return new string[] { };

            // Splitting on the same ", " separator used for joining turns "a, b" into ["a", "b"].
            // A List source therefore comes back as an array.
            return ((string)value).Split(", ");
        }
    }
}
