/*
 * Makes an element visible only when the bound ScanMode equals the mode given as the converter
 * parameter; any other value, including one that is not a ScanMode, collapses it.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using SensorTester.Models;

namespace SensorTester.Converters;

public class ModeToVisibilityConverter : IValueConverter
{
    private static object GetVisibilityFromMode(object value, object parameter)
    {
        if(value is not ScanMode state)
        {
            return Visibility.Collapsed;
        }
        // The parameter must be a boxed ScanMode; null or any other type makes the unboxing cast
        // throw.
        return state == (ScanMode) parameter ? Visibility.Visible : Visibility.Collapsed;
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return GetVisibilityFromMode(value, parameter);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
