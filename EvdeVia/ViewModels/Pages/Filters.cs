namespace EvdeVia.ViewModels.Pages
{
    /// <summary>
    /// A filter applied to result types of the Detection Results.
    /// </summary>
    public enum DetectionResultType
    {
        /// <summary>
        /// No filter applied.
        /// </summary>
        All = 0,

        /// <summary>
        /// Set of results for cleaned action.
        /// </summary>
        Cleaned = 1,

        /// <summary>
        /// Set of results for deleted action.
        /// </summary>
        Deleted = 2,

        /// <summary>
        /// Set of results for quarantined action.
        /// </summary>
        Quarantined = 3,

        /// <summary>
        /// Set of results for passed action.
        /// </summary>
        Passed = 4,

        /// <summary>
        /// Set of results for renamed action.
        /// </summary>
        Renamed = 5,

        /// <summary>
        /// Set of results for action_required action and manual action.
        /// </summary>
        ActionRequired = 6,

        /// <summary>
        /// Set of results for other cases.
        /// </summary>
        Other = 7
    }

    /// <summary>
    /// A filter applied to result categories of the Timeline tab.
    /// </summary>
    public enum AntiMalwareResultCategory
    {
        /// <summary>
        /// No filter applied.
        /// </summary>
        All = 0,

        /// <summary>
        /// Set of results for access_denied action.
        /// </summary>
        AccessDenied = 1,

        /// <summary>
        /// Set of results for action_required action.
        /// </summary>
        ActionRequired = 2,

        /// <summary>
        /// Set of results for blocked action.
        /// </summary>
        Blocked = 3,

        /// <summary>
        /// Set of results for cleaned action.
        /// </summary>
        Cleaned = 4,

        /// <summary>
        /// Set of results for logged action.
        /// </summary>
        Logged = 5,

        /// <summary>
        /// Set of results for quarantined action.
        /// </summary>
        Quarantined = 6,

        /// <summary>
        /// Set of results for terminated action.
        /// </summary>
        Terminated = 7,

        /// <summary>
        /// Catch-all for results that match none of the named categories; it is kept last, after
        /// the specific actions.
        /// </summary>
        Other = 8,
    }

    /// <summary>
    /// A filter applied when scanning manually.
    /// </summary>
    public enum ManualScanMode
    {
        /// <summary>
        /// As the first member with no explicit value, Unknown is zero and so is the default when
        /// no mode has been chosen.
        /// </summary>
        Unknown,

        /// <summary>
        /// Full scan.
        /// </summary>
        FullScan,

        /// <summary>
        /// Custom scan.
        /// </summary>
        CustomScan
    };

    /// <summary>
    /// TimeRange to filter anti-malware results.
    /// </summary>
    public enum TimeRange
    {
        /// <summary>
        /// These members have implicit values 0, 1 and 2 in declaration order, so Last15Days is the
        /// default and reordering them changes any stored or bound numeric value.
        /// </summary>
        Last15Days,
        /// <summary>
        /// Ordinal 1, whatever the span length suggests.
        /// </summary>
        Last24Hours,
        /// <summary>
        /// Ordinal 2, which is not ordered by duration.
        /// </summary>
        Last7Days
    }
}
