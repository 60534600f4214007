/*
 * Converts an NLog LogLevel to true when it equals the LogLevel given as the converter parameter;
 * any other level, or any value that is not a LogLevel, gives false.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using NLog;

namespace SensorTester.Converters;

public class LevelToBoolConverter : IValueConverter
{
    private static object GetBoolFromLevel(object value, object parameter)
    {
        if(value is not LogLevel state)
        {
            return false;
        }
        // The parameter is cast unchecked, so a parameter of another type throws
        // InvalidCastException.
        return state == (LogLevel) parameter;
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return GetBoolFromLevel(value, parameter);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
