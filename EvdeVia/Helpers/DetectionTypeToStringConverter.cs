/*
 * Converts the kind of detection behind an event into its localized category name for display. Any
 * value it does not recognise becomes an empty string.
 */
using System.Globalization;
using System.Windows.Data;
using UiBridge;

namespace EvdeVia.Helpers
{
    [ValueConversion(typeof(DetectionType), typeof(string))]
    public class DetectionTypeToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or a value of another type never reaches the switch and yields an empty string.
            if (value is DetectionType detectionType)
            {
                // Only five detection kinds are mapped, and every other DetectionType value
                // renders as an empty string.
                return detectionType switch
                {
                    DetectionType.Amalware => L10N.Resources.DetectionTypeAntiMalware,
                    DetectionType.WebReputation => L10N.Resources.DetectionTypeWebReputation,
                    DetectionType.Firewall => L10N.Resources.DetectionTypeFirewall,
                    DetectionType.DeviceControl => L10N.Resources.DetectionTypeDeviceControl,
                    DetectionType.Applicationcontrol => L10N.Resources.DetectionTypeApplicationControl,
                    _ => string.Empty
                };
            }
            return string.Empty;
        }
        /// <summary>
        /// Binding back is unsupported and throws NotImplementedException.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}
