namespace Utility.Models
{
    /// <summary>
    /// State of one row of the console's policy page.
    /// </summary>
    public enum FeatureStatus
    {
        NoData,
        Enabled,
        Disabled,
        PartialEnabled,
    }
}
