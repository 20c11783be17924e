using UiBridge;
using static UiBridge.AgentStatusData.Types;

namespace Utility.Models
{
    /// <summary>
    /// Folds the status of every agent into the one status that the console's status page and the
    /// tray icon show.
    /// </summary>
    public class OverallProtectionStatus
    {
        /// <summary>
        /// The console and the tray name the same states differently; each state is one value that
        /// carries every name.
        /// </summary>
        public enum Status
        {
            // Nothing known yet, or the agent cannot be reached.
            UnavailableDueToInit = 0,
            NoData = UnavailableDueToInit,
            Unknown = UnavailableDueToInit,

            Enabled = 1,
            Normal = Enabled,
            FullProtection = Enabled,

            Isolation = 2,
            Isolating = Isolation,

            // The tray shows this state with its offline tooltip.
            Offline = 3,
            Restarting = Offline,

            // The restart button shows for the two reboot states only; the red one sends the
            // driver-error reason (Error), the yellow one the buffer-overflow reason (Warning).
            RebootRequiredToFix = 4,
            RestartFix = RebootRequiredToFix,
            Error = RebootRequiredToFix,

            RebootRequiredToUpdate = 5,
            RestartUpdate = RebootRequiredToUpdate,
            Warning = RebootRequiredToUpdate,

            Risk = 6,

            SmartScanUnavailable = 7,

            Updating = 8,

            Scanning = 9,

            FeatureOverallDisabled = 10,
            Disabled = FeatureOverallDisabled,
        }

        // Highest first. Isolation cuts the machine off, so it would also read as offline; offline
        // leaves the other flags stale and the Smart Scan server out of reach. The two reboot states
        // come next, as the user can clear them with the restart button, then the faults by weight
        // (red risk before yellow Smart Scan), then the running update and scan, and last the
        // features that the administrator's policy has turned off.
        private static readonly (Func<StatusInfo, bool> IsSet, Status Status)[] _precedence =
        [
            (s => s.IsIsolated, Status.Isolation),
            (s => s.IsOffline, Status.Offline),
            (s => s.IsRebootRequiredToFix, Status.RebootRequiredToFix),
            (s => s.IsRebootRequiredToUpdate, Status.RebootRequiredToUpdate),
            (s => s.IsAtRisk, Status.Risk),
            (s => s.IsSmartScanUnavailable, Status.SmartScanUnavailable),
            (s => s.IsUpdating, Status.Updating),
            (s => s.IsScanning, Status.Scanning),
            (s => s.IsFeatureDisabled, Status.FeatureOverallDisabled),
        ];

        /// <summary>
        /// A flag raised by any agent counts. No data when no agent reports a status.
        /// </summary>
        public static Status GetOverallProtectionStatus(Dictionary<AgentId, AgentStatusData> statusDataMap)
        {
            // Entries that carry only detection counts or the schedule say nothing about protection.
            var statuses = statusDataMap?.Values.Select(data => data.Status).Where(status => status != null).ToList();
            if (statuses == null || statuses.Count == 0)
            {
                return Status.UnavailableDueToInit;
            }

            foreach (var (isSet, status) in _precedence)
            {
                if (statuses.Any(isSet))
                {
                    return status;
                }
            }
            return Status.Enabled;
        }
    }
}
