/*
 * Shows a firewall record's traffic direction as localized "outgoing" or "incoming" text. Any
 * other input, or a direction outside those two, becomes an empty string.
 */
using System.Globalization;
using System.Windows.Data;
using UiBridge;

namespace EvdeVia.Helpers
{
    [ValueConversion(typeof(FirewallRecord.Types.Direction), typeof(string))]
    public class FWDirectionToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is FirewallRecord.Types.Direction direction)
            {
                // Only Outbound and Inbound have labels. Any other direction value leaves the
                // switch without returning and falls through to the empty string below.
                switch (direction)
                {
                    case FirewallRecord.Types.Direction.Outbound:
                        {
                            return L10N.Resources.TrafficDirectionOutgoing;
                        }
                    case FirewallRecord.Types.Direction.Inbound:
                        {
                            return L10N.Resources.TrafficDirectionIncoming;
                        }
                }
            }
            // Also reached for null or for a value that is not a Direction at all.
            return string.Empty;
        }
        /// <summary>
        /// The conversion is one-way, and writing back through the binding throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}
