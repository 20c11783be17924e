/*
 * Turns a device-control device category into a localized display string for one-way WPF bindings.
 * Categories without a resource fall back to the enum member's own name, so the UI always shows
 * some text for a real device value.
 */
using System.Globalization;
using System.Windows.Data;
using UiBridge;

namespace EvdeVia.Helpers
{
    [ValueConversion(typeof(DeviceControlRecord.Types.Device), typeof(string))]
    public class DCDeviceToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any input that is not a Device, including null, yields an empty string rather than
            // throwing.
            if (value is DeviceControlRecord.Types.Device device)
            {
                // Unlisted categories return device.ToString(), so a newly added enum member still
                // appears under its raw member name instead of a blank cell.
                return device switch
                {
                    DeviceControlRecord.Types.Device.StorageUsb => L10N.Resources.DcDeviceUsbStorage,
                    DeviceControlRecord.Types.Device.StorageCdDvd => L10N.Resources.DcDeviceCdDvd,
                    DeviceControlRecord.Types.Device.StorageFloppyDisk => L10N.Resources.DcDeviceFloppyDisk,
                    DeviceControlRecord.Types.Device.StorageNetworkDrive => L10N.Resources.DcDeviceNetworkDrive,
                    DeviceControlRecord.Types.Device.Mobile => L10N.Resources.DcDeviceMobile,
                    DeviceControlRecord.Types.Device.PersonalHotspot => L10N.Resources.DcDevicePersonalHotspot,
                    _ => device.ToString()
                };
            }
            return string.Empty;
        }
        /// <summary>
        /// The conversion is one-way, and any binding that writes back through this method gets a
        /// NotImplementedException.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}
