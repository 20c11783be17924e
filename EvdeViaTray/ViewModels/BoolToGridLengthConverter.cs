/*
 * Maps a bool binding value to a WPF GridLength, so true gives one star share of the free space
 * and false gives zero.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace EvdeViaTray.ViewModels;

public class BoolToGridLengthConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value is bool boolValue)
        {
            return boolValue ? new GridLength(1, GridUnitType.Star) : new GridLength(0);
        }
        // Null or non-bool values collapse the row or column just like false.
        return new GridLength(0);
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
