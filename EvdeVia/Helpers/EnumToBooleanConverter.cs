/*
 * Lets radio-style controls bind to the application theme. Convert reports whether the bound
 * ApplicationTheme equals the theme named by the converter parameter, and ConvertBack returns that
 * named theme.
 */
using System.Globalization;
using System.Windows.Data;

namespace EvdeVia.Helpers
{
    class EnumToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter must be the member name as a string, taken from the XAML
            // ConverterParameter text, and anything else throws.
            if (parameter is not string enumString)
                throw new ArgumentException("ExceptionEnumToBooleanConverterParameterMustBeAnEnumName");

            // The value is checked against ApplicationTheme whatever enum the binding uses, so
            // this converter only serves theme bindings.
            if (!Enum.IsDefined(typeof(Wpf.Ui.Appearance.ApplicationTheme), value))
                throw new ArgumentException("ExceptionEnumToBooleanConverterValueMustBeAnEnum");

            var enumValue = Enum.Parse(typeof(Wpf.Ui.Appearance.ApplicationTheme), enumString);

            // The result is true only when the parsed parameter equals the bound value.
            return enumValue.Equals(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter is not string enumString)
                throw new ArgumentException("ExceptionEnumToBooleanConverterParameterMustBeAnEnumName");

            // The incoming value is ignored, so the parameter's theme is returned whether the
            // control was checked or unchecked.
            return Enum.Parse(typeof(Wpf.Ui.Appearance.ApplicationTheme), enumString);
        }
    }
}
