using UiBridge;
using static UiBridge.WebReputationRecord.Types;
using System.Globalization;
using System.Windows.Data;
using EvdeVia.L10N;

namespace EvdeVia.Helpers
{

    /// <summary>
    /// This class converts WRResult (UiBridge.WebReputationRecord) to string, which is used by WebReputationPage.xaml displaying a result of a web access.
    /// </summary>
    [ValueConversion(typeof(Result), typeof(string))]
    public class WRResultToStringConverter : IValueConverter
    {
        /// <summary>
        /// Convert WRResult to corresponding string.
        /// </summary>
        /// <param name="value">WRResult</param>
        /// <param name="targetType"/>
        /// <param name="parameter"/>
        /// <param name="culture"/>
        /// <returns>A corresponding string</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a Result, including null, falls through to the else branch, so
            // the binding never throws on an unexpected source value.
            if (value is Result wrResult)
            {
                // Values with no case here, such as a default or a number outside the known set,
                // map to an empty string, so a new result value shows as blank text until a
                // resource and a case are added.
                return wrResult switch
                {
                    Result.Allow => Resources.WrResultAllow,
                    Result.Block => Resources.WrResultBlock,
                    Result.Continue => Resources.WrResultContinue,
                    Result.Assess => Resources.WrResultAssess,
                    Result.Log => Resources.WrResultLog,
                    _ => string.Empty
                };
            }
            else
            {
                // An empty string keeps the cell blank instead of showing a type name or "null".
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
            // The binding is one-way only, so this is never reached unless a TwoWay binding is
            // declared on this converter.
            throw new NotImplementedException();
        }
    }
}
