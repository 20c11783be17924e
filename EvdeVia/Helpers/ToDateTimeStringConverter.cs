/*
 * Formats a boxed long holding Unix seconds as a local date string, using the converter parameter
 * as the format or the short date pattern "d" when none is given. A zero, a non-long value or a
 * failed conversion gives an empty string, and the latter two also log a warning.
 */
using System.Reflection;
using System.Windows.Data;
using log4net;

namespace EvdeVia.Helpers
{
    [ValueConversion(typeof(Int64), typeof(System.String))]
    public class ToDateTimeStringConverter : IValueConverter
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);

        public object Convert(object value, Type targetType, object parameter,
                              System.Globalization.CultureInfo culture)
        {
            if (value is long unixSeconds)
            {

                // Zero is treated as no value and shows blank without a warning.
                if(unixSeconds == 0) return string.Empty;

                try
                {
                    DateTimeOffset utcTime = DateTimeOffset.FromUnixTimeSeconds(unixSeconds);
                    DateTime localTime = utcTime.LocalDateTime;
                    // ToString uses the current thread culture, not the culture argument.
                    var format = parameter as string ?? "d";
                    return localTime.ToString(format);
                }
                catch (ArgumentOutOfRangeException )
                {
                    _logger.Warn($"Invalid input range: {unixSeconds}");
                    return string.Empty;
                }
                catch (Exception ex)
                {
                    _logger.Warn("ToDateTimeStringConverter exception: "+ex.Message);
                    return string.Empty;
                }
            }
            else
            {
                _logger.Warn($"Invalid input type: {value}");
                return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
