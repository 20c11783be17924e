/*
 * Maps a device-control permission level to its localized label so permission fields in the UI
 * show translated text. Input that is not a permission, and permission values with no mapping,
 * both produce an empty string, and the mapping never runs in reverse.
 */
using System.Globalization;
using System.Windows.Data;
using UiBridge;

namespace EvdeVia.Helpers
{
    /// <summary>
    /// The attribute only declares the intended source and target types for tooling, and the type
    /// pattern in Convert does the actual check.
    /// </summary>
    [ValueConversion(typeof(DeviceControlRecord.Types.Permission), typeof(string))]
    public class DCPermissionToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or any non-permission value skips the switch and returns an empty string.
            if (value is DeviceControlRecord.Types.Permission permission)
            {
                // Each of the eleven listed permissions has its own resource string. Any other
                // value, such as an integer cast to Permission that matches no member, shows as an
                // empty string, unlike the device converter, which falls back to the member name.
                return permission switch
                {
                    DeviceControlRecord.Types.Permission.Unhandled => L10N.Resources.DcPermissionUnhandled,
                    DeviceControlRecord.Types.Permission.Fullaccess => L10N.Resources.DcPermissionFullaccess,
                    DeviceControlRecord.Types.Permission.Ask => L10N.Resources.DcPermissionAsk,
                    DeviceControlRecord.Types.Permission.ListOnly => L10N.Resources.DcPermissionListOnly,
                    DeviceControlRecord.Types.Permission.Read => L10N.Resources.DcPermissionRead,
                    DeviceControlRecord.Types.Permission.Modify => L10N.Resources.DcPermissionModify,
                    DeviceControlRecord.Types.Permission.ReadAndExecute => L10N.Resources.DcPermissionReadAndExecute,
                    DeviceControlRecord.Types.Permission.Block => L10N.Resources.DcPermissionBlock,
                    DeviceControlRecord.Types.Permission.ReadOnly => L10N.Resources.DcPermissionReadOnly,
                    DeviceControlRecord.Types.Permission.Logging => L10N.Resources.DcPermissionLogging,
                    DeviceControlRecord.Types.Permission.ReadOnlyLogging => L10N.Resources.DcPermissionReadOnlyLogging,
                    _ => string.Empty
                };
            }
            return string.Empty;
        }
        /// <summary>
        /// The conversion is one-way, so a two-way binding would throw here.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}
