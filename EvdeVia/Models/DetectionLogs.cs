using UiBridge;

namespace EvdeVia.Models
{
    // Rows of DetectionLogDbContext, as the Detection Logs grids show them. Time is in Unix
    // seconds (ToDateTimeStringConverter); the enums are stored as their numbers.

    public class AntiMalwareLog
    {
        public long Id { get; set; }
        /// <summary>
        /// The request id of the manual scan that found it; empty for other detections.
        /// </summary>
        public string TraceId { get; set; } = string.Empty;
        public long Time { get; set; }
        public string SecurityThreat { get; set; } = string.Empty;
        public string Path { get; set; } = string.Empty;
        public AntiMalwareRecord.Types.Result Result { get; set; }
    }

    public class WebReputationLog
    {
        public long Id { get; set; }
        public long Time { get; set; }
        /// <summary>
        /// The URL accessed.
        /// </summary>
        public string Target { get; set; } = string.Empty;
        public WebReputationRecord.Types.RiskLevel RiskLevel { get; set; }
        /// <summary>
        /// The program that accessed it (WRSPathColumn).
        /// </summary>
        public string Path { get; set; } = string.Empty;
        public WebReputationRecord.Types.Result Result { get; set; }
    }

    public class FirewallLog
    {
        public long Id { get; set; }
        public long Time { get; set; }
        public string RemoteHost { get; set; } = string.Empty;
        public FirewallRecord.Types.Direction Direction { get; set; }
        public FirewallRecord.Types.Rule Rule { get; set; }
        public FirewallRecord.Types.Result Result { get; set; }
    }

    public class DeviceControlLog
    {
        public long Id { get; set; }
        public long Time { get; set; }
        public DeviceControlRecord.Types.Device Device { get; set; }
        public string Target { get; set; } = string.Empty;
        public string AccessedBy { get; set; } = string.Empty;
        public DeviceControlRecord.Types.Permission Permission { get; set; }
    }
}
