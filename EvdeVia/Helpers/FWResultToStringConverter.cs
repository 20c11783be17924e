/*
 * Renders the outcome of a firewall record (unknown, accepted or dropped) as localized text.
 * Anything else becomes an empty string.
 */
using System.Globalization;
using System.Windows.Data;
using UiBridge;

namespace EvdeVia.Helpers
{
    [ValueConversion(typeof(FirewallRecord.Types.Result), typeof(string))]
    public class FWResultToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is FirewallRecord.Types.Result fwResult)
            {
                // Unknown is a real member with its own label, so an empty string means only an
                // unmapped or out-of-range value.
                return fwResult switch
                {
                    FirewallRecord.Types.Result.Unknown => L10N.Resources.FwResultUnknown,
                    FirewallRecord.Types.Result.Accepted => L10N.Resources.FwResultAccepted,
                    FirewallRecord.Types.Result.Dropped => L10N.Resources.FwResultDropped,
                    _ => string.Empty
                };
            }
            return string.Empty;
        }
        /// <summary>
        /// No reverse conversion exists, and any write-back binding throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}
