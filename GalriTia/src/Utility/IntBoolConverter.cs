/*
 * Converts between values for WPF bindings: an int becomes true when positive and false otherwise,
 * and a bool becomes 1 or 0.
 */
using System;
using System.Windows.Data;

namespace GalriTia.Utility
{
    public class IntBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Example: 3 gives true, while 0 and -2 give false. A value that is not a boxed int
            // throws on the cast.
            return ((int)value) > 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return ((bool)value) ? 1 : 0;
        }
    }
}
