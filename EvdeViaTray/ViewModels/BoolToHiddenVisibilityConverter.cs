/*
 * Maps a bool binding value to WPF Visibility, using Hidden rather than Collapsed for false so the
 * element keeps its layout space.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace EvdeViaTray.ViewModels;

public class BoolToHiddenVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value is bool boolValue)
        {
            return boolValue ? Visibility.Visible : Visibility.Hidden;
        }
        // Null or non-bool values hide the element just like false.
        return Visibility.Hidden;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
