using UiBridge;
using static UiBridge.WebReputationRecord.Types;
using System.Globalization;
using System.Windows.Data;
using EvdeVia.L10N;

namespace EvdeVia.Helpers
{
    /// <summary>
    /// This class converts WRRiskLevel (UiBridge.WebReputationRecord) to string, which is used by WebReputationPage.xaml displaying a risk of web reputation for an accessed web page.
    /// </summary>
    [ValueConversion(typeof(RiskLevel), typeof(string))]
    public class WRRiskLevelToStringConverter : IValueConverter
    {
        /// <summary>
        /// Convert WRRiskLevel to corresponding string.
        /// </summary>
        /// <param name="value">WRRiskLevel</param>
        /// <param name="targetType"/>
        /// <param name="parameter"/>
        /// <param name="culture"/>
        /// <returns>A corresponding string</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Non-RiskLevel input, including null, returns an empty string, so the page shows
            // nothing rather than failing the binding.
            if (value is RiskLevel wrRiskLevel)
            {
                // Each known risk level maps to its localized resource string, read at call time
                // so it follows the current UI culture. Any other value, such as a default or a
                // level added later, yields an empty string and shows blank until a case and
                // resource are added.
                return wrRiskLevel switch
                {
                    RiskLevel.Safe => Resources.WrRiskLevelSafe,
                    RiskLevel.Suspicious => Resources.WrRiskLevelSuspicious,
                    RiskLevel.HighlySuspicious => Resources.WrRiskLevelHighlySuspicious,
                    RiskLevel.Dangerous => Resources.WrRiskLevelDangerous,
                    RiskLevel.Untested => Resources.WrRiskLevelUntested,
                    RiskLevel.BlockedByAdmin => Resources.WrRiskLevelBlockedByAdmin,
                    _ => string.Empty
                };
            }
            else
            {
                // An empty string is returned for anything that is not a risk level, matching the
                // fallback in the switch above.
                return string.Empty;
            }
        }

        /// <summary>
        /// This method does not have to be implemented.
        /// </summary>
        /// <param name="value"/>
        /// <param name="targetType"/>
        /// <param name="parameter"/>
        /// <param name="culture"/>
        /// <returns/>
        /// <exception cref="NotImplementedException"/>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only display is supported, so a TwoWay or OneWayToSource binding that uses this
            // converter would throw here.
            throw new NotImplementedException();
        }
    }
}
