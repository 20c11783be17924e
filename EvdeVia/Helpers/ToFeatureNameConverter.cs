/*
 * Maps a ModuleId enum value to its localized feature name from the L10N Resources class through a
 * single switch expression. MODULE_UNKNOWN and any value without an arm both give
 * Resources.FeatureUnknown, so unlike the component converter, an unmapped value shows text rather
 * than an empty string. ConvertBack always throws, so bindings must be one-way.
 */
using System.Globalization;
using System.Windows.Data;
using EvdeVia.L10N;
using UiBridge;

namespace EvdeVia.Helpers
{
    /// <summary>
    /// The attribute describes the intended types for design tools and does not check the value at
    /// run time.
    /// </summary>
    [ValueConversion(typeof(ModuleId), typeof(System.String))]
    public class ToFeatureNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This direct unboxing cast throws on null, or on a boxed value that cannot be unboxed
            // to ModuleId, before any arm is tested. The binding source must therefore supply a
            // ModuleId.
            var enumValue = (ModuleId)value;
            // Numeric values the enum does not name fall to the discard arm and show
            // FeatureUnknown, the same text as MODULE_UNKNOWN.
            return enumValue switch
            {
                ModuleId.MODULE_UNKNOWN => Resources.FeatureUnknown,
                ModuleId.MODULE_APP_CONTROL => Resources.FeatureApplicationControl,
                ModuleId.MODULE_BEHAVIOR_MONITORING => Resources.FeatureBehaviorMonitoring,
                ModuleId.MODULE_DLP_LITE => Resources.FeatureDataLossPrevention,
                ModuleId.MODULE_DEVICE_CONTROL => Resources.FeatureDeviceControl,
                ModuleId.MODULE_FIREWALL => Resources.FeatureFirewall,
                ModuleId.MODULE_OPP => Resources.FeatureOutbreakPreventionPolicy,
                ModuleId.MODULE_PREDICT_MACHINE => Resources.FeaturePredictiveMachineLearning,
                ModuleId.MODULE_REALTIME_SCAN => Resources.FeatureRealTimeScan,
                ModuleId.MODULE_SMART_SCAN => Resources.FeatureSmartScan,
                ModuleId.MODULE_SUSPICIOUS_CONNECTION => Resources.FeatureSuspiciousConnectionService,
                ModuleId.MODULE_VIRTUAL_PATCH => Resources.FeatureVulnerabilityProtection,
                ModuleId.MODULE_WEB_REPUTATION => Resources.FeatureWebReputation,
                ModuleId.MODULE_ANTI_MALWARE => Resources.FeatureAntiMalware,
                ModuleId.MODULE_INTRUSION_PREVENTION => Resources.FeatureIntrusionPrevention,
                ModuleId.MODULE_INTEGRITY_MONITORING => Resources.FeatureIntegrityMonitoring,
                ModuleId.MODULE_LOG_INSPECTION => Resources.FeatureLogInspection,
                ModuleId.MODULE_ACTIVITY_MONITORING => Resources.FeatureActivityMonitoring,
                ModuleId.MODULE_SAP => Resources.FeatureSap,
                ModuleId.MODULE_ICAP => Resources.FeatureIcap,
                ModuleId.MODULE_ENDPOINT_SENSOR => Resources.FeatureEndpointSensor,
                ModuleId.MODULE_ADVANCED_RISK_TELEMETRY => Resources.FeatureAdvancedRiskTelementry,
                ModuleId.MODULE_BEX => Resources.FeatureBrowserExtension,
                ModuleId.MODULE_DDR => Resources.FeatureDataDetectionAndResponse,
                ModuleId.MODULE_IDENTITY_SECURITY_SENSOR => Resources.FeatureIdentitySecuritySensor,
                _ => Resources.FeatureUnknown
            };
        }

        /// <summary>
        /// Any binding that writes back through this converter reaches the throw below, so it must
        /// be OneWay or OneTime.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter,
                                  CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
