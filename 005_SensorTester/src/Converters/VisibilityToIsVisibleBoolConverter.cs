/*
 * Maps Visibility to a bool and back: only Visible gives true, and only a boxed true gives
 * Visible.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace SensorTester.Converters;

public class VisibilityToIsVisibleBoolConverter : IValueConverter
{
    private static object GetBoolFromState(object value)
    {
        // Hidden, Collapsed and values that are not a Visibility all give false.
        return value is not Visibility state ? false : state == Visibility.Visible;
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return GetBoolFromState(value);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value == null)
        {
            throw new ArgumentNullException(nameof(value));
        }

        // Anything but a boxed true, such as false or the string "True", gives Collapsed, so
        // Hidden comes back as Collapsed.
        return value.Equals(true) ? Visibility.Visible : Visibility.Collapsed;
    }
}
