/*
 * Formats a bound DateTime as text, taking the binding's ConverterParameter as the format string
 * and falling back to "d", the short date pattern.
 */
using System;
using System.Windows.Data;

namespace EvdeViaTray.ViewModels;

[ValueConversion(typeof(DateTime), typeof(String))]
public class DateTimeConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // The unboxing cast throws for null or any non-DateTime value.
        DateTime date = (DateTime)value;
        String format = parameter is string p ? p : "d";
        // ToString(format) formats with the current thread culture, not with the culture argument.
        return date.ToString(format);
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
