/*
 * Maps a bool to Visible or Collapsed for binding and back again. A converter parameter of the
 * string "1" inverts the mapping both ways.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace VoiceReminder
{
    public class BooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value is unboxed directly, so a null or non-bool value throws.
            bool val = (bool)value;
            if ((parameter != null) && (parameter is string) && (parameter as string == "1"))
            {
                val = !val;
            }
            return val ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((parameter != null) && (parameter is string) && (parameter as string == "1"))
            {
                // In the inverted case, any value other than Visible converts back to true.
                return ((Visibility)value) != Visibility.Visible;
            }
            return ((Visibility)value) == Visibility.Visible;
        }
    }
}
