/*
 * Turns agent status and core-info callbacks into bindable text, icon paths and visibility flags
 * for a protection status page. The constructor subscribes to the receiver's two events, and each
 * handler runs its update on UiDispatcher, so that property must be set before updates can reach
 * the view. Status data drives three sections in turn: the overall status banner, a count summary
 * of at most three alert types, and a scheduled-scan line. Core info drives the policy name and
 * last check time. A null payload resets the matching sections through the public Clear methods to
 * their initial waiting state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using log4net;
using Microsoft.Win32;
using UiBridge;
using Utility;
using Utility.Models;
using EvdeVia.L10N;
using static UiBridge.AgentStatusData.Types;

namespace EvdeVia.ViewModels.Pages
{
    public partial class ProtectionStatusViewModel : ObservableObject
    {
        /// <summary>
        /// Marshals every update onto the UI thread. While it is null, the ?.Invoke calls in both
        /// handlers skip the update entirely, so received data is dropped rather than queued.
        /// </summary>
        public Dispatcher UiDispatcher { get; set; } = null!;

        // Protection status
        [ObservableProperty]
        private string _status = "";
        [ObservableProperty]
        private string _statusDescription = "";
        [ObservableProperty]
        private string _statusIconUri = "pack://application:,,,/Assets/protection_status_green.png";
        /// <summary>
        /// GetStatusResources keeps this flag and ShowStatusIconWaiting opposite: the icon shows
        /// for known statuses and the waiting indicator shows for UnavailableDueToInit or an
        /// unrecognised status.
        /// </summary>
        [ObservableProperty]
        private bool _showStatusIcon;
        /// <summary>
        /// Starts true so the page opens in the waiting state before the first status arrives.
        /// </summary>
        [ObservableProperty]
        private bool _showStatusIconWaiting = true;
        /// <summary>
        /// Has no ObservableProperty attribute, so assigning it raises no change notification;
        /// views only see the derived Status and icon properties.
        /// </summary>
        public Utility.Models.OverallProtectionStatus.Status OverallStatus { get; set; } = Utility.Models.OverallProtectionStatus.Status.UnavailableDueToInit;
        /// <summary>
        /// True only for RebootRequiredToFix and RebootRequiredToUpdate.
        /// </summary>
        [ObservableProperty]
        private bool _showRestartButton;

        // Policy
        [ObservableProperty]
        private string _policyName = "";
        /// <summary>
        /// Copied unchanged from CoreInfoData.LastPolicyUpdate, and reset to 0 when policy info is
        /// cleared.
        /// </summary>
        [ObservableProperty]
        private long _lastPolicyCheckTime = 0;
        /// <summary>
        /// Cleared only when a non-null CoreInfoData arrives, and set again by ClearPolicy.
        /// </summary>
        [ObservableProperty]
        private bool _isWaitingAssignedPolicyInfo = true;

        // Alert summary
        [ObservableProperty]
        private ObservableCollection<AlertSummaryContentViewModel> _alertSummaryContents = [];
        /// <summary>
        /// Stays true while no WP or SWP agent entry is present in the status data.
        /// </summary>
        [ObservableProperty]
        private bool _isWaitingAlertSummaryInfo = true;
        /// <summary>
        /// Caps the number of alert-type lines added to AlertSummaryContents, counted after sorting
        /// by count.
        /// </summary>
        private static readonly int _maxAlertSummaryToShow = 3;

        // Schedule scan
        [ObservableProperty]
        private bool _showScheduleScanInfo;
        /// <summary>
        /// Reset to the enabled icon by every branch except the disabled-setting branch.
        /// </summary>
        [ObservableProperty]
        private string _scheduleScanIconUri = "pack://application:,,,/Assets/schedule_scan_enabled.png";
        [ObservableProperty]
        private string _scheduleScanStatus = "";

        // Other
        public AgentStatusReceiver StatusReceiver { get; } = new AgentStatusReceiver(RequestBy.UserInterface);
        private static readonly ILog _logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);

        /// <summary>
        /// Each instance owns its own StatusReceiver created for RequestBy.UserInterface, and both
        /// handlers are attached here, so no data reaches this view model except through these two
        /// events.
        /// </summary>
        public ProtectionStatusViewModel()
        {
            StatusReceiver.AgentStatusDataReceived += OnAgentStatusDataReceived;
            StatusReceiver.CoreInfoDataReceived += OnCoreInfoDataReceived;
        }

        /// <summary>
        /// Reuses the UnavailableDueToInit mapping, so the banner shows the waiting text, hides the
        /// status icon and keeps the current icon path; the SWP flag is passed as false because
        /// only the Risk case reads it.
        /// </summary>
        public void ClearProtectionStatus()
        {
            this.OverallStatus = Utility.Models.OverallProtectionStatus.Status.UnavailableDueToInit;
            var (status, statusDescription, statusIconUri, showStatusIcon, showStatusIconWaiting, showRestartButton)
                = GetStatusResources(Utility.Models.OverallProtectionStatus.Status.UnavailableDueToInit, false);
            this.Status = status;
            this.StatusDescription = statusDescription;
            this.StatusIconUri = statusIconUri;
            this.ShowStatusIcon = showStatusIcon;
            this.ShowStatusIconWaiting = showStatusIconWaiting;
            this.ShowRestartButton = showRestartButton;
        }

        /// <summary>
        /// Replaces the collection instead of clearing it, so the view rebinds to an empty list
        /// through the property change notification.
        /// </summary>
        public void ClearAlertSummary()
        {
            this.AlertSummaryContents = [];
        }

        // Map internal status to UI-displayed status
        public void OnAgentStatusDataReceived(Dictionary<AgentId, AgentStatusData>? statusData)
        {
            // Invoke is synchronous, so the caller waits until all three sections have been
            // updated on the dispatcher thread.
            UiDispatcher?.Invoke(() =>
            {
                // A null dictionary resets all three sections at once, back to their waiting or
                // hidden state.
                if (statusData == null)
                {
                    ClearProtectionStatus();
                    ClearAlertSummary();
                    ClearScheduleScanStatus();
                    return;
                }

                // The presence of an SWP entry only changes the description text for the Risk
                // status.
                OverallStatus = Utility.Models.OverallProtectionStatus.GetOverallProtectionStatus(statusData);
                var (status, statusDescription, statusIconUri, showStatusIcon, showStatusIconWaiting, showRestartButton)
                    = GetStatusResources(OverallStatus, statusData.ContainsKey(AgentId.AgentIdSwp));
                this.Status = status;
                this.StatusDescription = statusDescription;
                this.StatusIconUri = statusIconUri;
                this.ShowStatusIcon = showStatusIcon;
                this.ShowStatusIconWaiting = showStatusIconWaiting;
                this.ShowRestartButton = showRestartButton;

                // Passes the current bound collection so it is cleared and refilled in place,
                // raising collection-change events instead of a property change.
                UpdateAlertSummaryContents(this.AlertSummaryContents, statusData);
                UpdateScheduleScanStatus(statusData);
            });
        }

        /// <summary>
        /// Maps one overall status to the banner text, description, icon path and three visibility
        /// flags. Every known status except UnavailableDueToInit shows the icon and hides the
        /// waiting indicator.
        /// </summary>
        private (string status, string statusDescription, string statusIconUri, bool showStatusIcon, bool showStatusIconWaiting, bool showRestartButton)
            GetStatusResources(Utility.Models.OverallProtectionStatus.Status status, bool isSWP)
        {
            switch (status)
            {
                case Utility.Models.OverallProtectionStatus.Status.FeatureOverallDisabled:
                    return (L10N.Resources.ProtectionStatusFeatureDisabled, L10N.Resources.ProtectionStatusFeatureDisabledDesc,
                    "pack://application:,,,/Assets/protection_status_red.png", true, false, false);

                case Utility.Models.OverallProtectionStatus.Status.Enabled:
                    return (L10N.Resources.ProtectionStatusEnable, L10N.Resources.ProtectionStatusEnableDesc,
                      "pack://application:,,,/Assets/protection_status_green.png", true, false, false);
                case Utility.Models.OverallProtectionStatus.Status.Isolation:
                    return (L10N.Resources.ProtectionStatusIsolated, L10N.Resources.ProtectionStatusIsolatedDesc,
                      "pack://application:,,,/Assets/protection_status_yellow.png", true, false, false);
                case Utility.Models.OverallProtectionStatus.Status.Offline:
                    return (L10N.Resources.ProtectionStatusOffline, L10N.Resources.ProtectionStatusOfflineDesc,
                      "pack://application:,,,/Assets/protection_status_yellow.png", true, false, false);

                // Both reboot statuses share the same title and show the restart button; only the
                // description and the icon colour differ, red to fix and yellow to update.
                case Utility.Models.OverallProtectionStatus.Status.RebootRequiredToFix:
                    return (L10N.Resources.ProtectionStatusRestartComputer, L10N.Resources.ProtectionStatusRestartComputerToFixDesc,
                      "pack://application:,,,/Assets/protection_status_red.png", true, false, true);
                case Utility.Models.OverallProtectionStatus.Status.RebootRequiredToUpdate:
                    return (L10N.Resources.ProtectionStatusRestartComputer, L10N.Resources.ProtectionStatusRestartComputerToUpdateDesc,
                      "pack://application:,,,/Assets/protection_status_yellow.png", true, false, true);

                // Example: Risk with an SWP entry present picks ProtectionStatusRiskDescSWP;
                // without it, ProtectionStatusRiskDesc.
                case Utility.Models.OverallProtectionStatus.Status.Risk:
                    return (L10N.Resources.ProtectionStatusRisk, isSWP ? L10N.Resources.ProtectionStatusRiskDescSWP : L10N.Resources.ProtectionStatusRiskDesc,
                      "pack://application:,,,/Assets/protection_status_red.png", true, false, false);
                case Utility.Models.OverallProtectionStatus.Status.Scanning:
                    return (L10N.Resources.ProtectionStatusScanning, L10N.Resources.ProtectionStatusScanningDesc,
                      "pack://application:,,,/Assets/protection_status_scanning.png", true, false, false);
                case Utility.Models.OverallProtectionStatus.Status.SmartScanUnavailable:
                    return (L10N.Resources.ProtectionStatusSmartScanUnavailable, L10N.Resources.ProtectionStatusSmartScanUnavailableDesc,
                      "pack://application:,,,/Assets/protection_status_yellow.png", true, false, false);
                case Utility.Models.OverallProtectionStatus.Status.Updating:
                    return (L10N.Resources.ProtectionStatusUpdating, L10N.Resources.ProtectionStatusUpdatingDesc,
                      "pack://application:,,,/Assets/protection_status_updating.png", true, false, false);
                // Returns the current StatusIconUri so the icon path is left unchanged while it is
                // hidden; the default case below does the same for any unlisted status.
                case Utility.Models.OverallProtectionStatus.Status.UnavailableDueToInit:
                    return (L10N.Resources.ProtectionStatusWaitingForInfo, L10N.Resources.ProtectionStatusWaitingForInfoDesc,
                      this.StatusIconUri, false, true, false);
                default:
                    return (L10N.Resources.ProtectionStatusWaitingForInfo, L10N.Resources.ProtectionStatusWaitingForInfoDesc,
                      this.StatusIconUri, false, true, false);
            }
        }

        /// <summary>
        /// Sums detection counts per type across the WP and SWP agent entries, then lists the
        /// largest non-zero totals, highest first. The results are written into the given
        /// collection in place.
        /// </summary>
        private void UpdateAlertSummaryContents(ObservableCollection<AlertSummaryContentViewModel> alertSummaryContents, Dictionary<AgentId, AgentStatusData> statusData)
        {
            // Fixes the five types that can appear in the summary; every one starts at zero so
            // each appears in the sort even when no agent reports it.
            var alertsTypeCountMap = new Dictionary<DetectionType, int>() {
                { DetectionType.TypeAntiMalware, 0 },
                { DetectionType.TypeWebReputation, 0 },
                { DetectionType.TypeFirewall, 0 },
                { DetectionType.TypeDataLossPrevention, 0 },
                { DetectionType.TypeAcReputation, 0 },
            };

            bool isAlertSourcePresent = false;
            // Get sum
            foreach (var kvp in statusData)
            {
                // Only WP and SWP entries count as alert sources; counts from any other agent are
                // ignored.
                if (kvp.Key == AgentId.AgentIdWp || kvp.Key == AgentId.AgentIdSwp)
                {
                    isAlertSourcePresent = true;
                    foreach (var detectionCount in kvp.Value.DetectionCounts)
                    {
                        // Detection types outside the five listed are skipped. Example: WP reports
                        // anti-malware 3 and SWP reports anti-malware 1, giving a total of 4.
                        if (alertsTypeCountMap.ContainsKey(detectionCount.Type))
                            alertsTypeCountMap[detectionCount.Type] += detectionCount.Count;
                    }
                }
            }

            // With no alert source, a single blank entry is shown and the summary stays in the
            // waiting state.
            if (!isAlertSourcePresent)
            {
                alertSummaryContents.Clear();
                alertSummaryContents.Add(new AlertSummaryContentViewModel(string.Empty, false));
                IsWaitingAlertSummaryInfo = true;
                return;
            }

            // OrderByDescending is a stable sort, so types with equal counts keep the order in
            // which the dictionary enumerates them.
            var sortedByCount = alertsTypeCountMap.OrderByDescending(kvp => kvp.Value).ToList();

            alertSummaryContents.Clear();
            IsWaitingAlertSummaryInfo = false;

            // Update alert summary contents
            if (sortedByCount[0].Value == 0)
            {
                // The largest total is zero, so every total is zero and one no-alert line is
                // added. It is the only entry built with true as the second argument.
                alertSummaryContents.Add(new AlertSummaryContentViewModel(L10N.Resources.ProtectionStatusAlertSummaryNoAlert, true));
                return;
            }

            // Example: totals AM 4, WRS 0, FW 7, DLP 2, AC 1 sort to FW, AM, DLP, AC, WRS. FW, AM
            // and DLP are added, and the cap then stops the loop before AC.
            foreach (var item in sortedByCount)
            {
                if (item.Value == 0) break;
                // Checked before adding, so the collection never holds more than
                // _maxAlertSummaryToShow entries.
                if (alertSummaryContents.Count == _maxAlertSummaryToShow) break;
                switch (item.Key)
                {
                    case DetectionType.TypeAntiMalware:
                        alertSummaryContents.Add(new AlertSummaryContentViewModel(string.Format(L10N.Resources.ProtectionStatusAlertSummaryAM, item.Value), false));
                        break;
                    case DetectionType.TypeWebReputation:
                        alertSummaryContents.Add(new AlertSummaryContentViewModel(string.Format(L10N.Resources.ProtectionStatusAlertSummaryWRS, item.Value), false));
                        break;
                    case DetectionType.TypeFirewall:
                        alertSummaryContents.Add(new AlertSummaryContentViewModel(string.Format(L10N.Resources.ProtectionStatusAlertSummaryFW, item.Value), false));
                        break;
                    case DetectionType.TypeDataLossPrevention:
                        alertSummaryContents.Add(new AlertSummaryContentViewModel(string.Format(L10N.Resources.ProtectionStatusAlertSummaryDC, item.Value), false));
                        break;
                    case DetectionType.TypeAcReputation:
                        alertSummaryContents.Add(new AlertSummaryContentViewModel(string.Format(L10N.Resources.ProtectionStatusAlertSummaryAC, item.Value), false));
                        break;
                }
            }
        }

        /// <summary>
        /// Builds the scheduled-scan line from the WP agent's setting. The checks run in order:
        /// registry gate, WP presence, enabled flag, validity, scanning state, then
        /// frequency-specific text.
        /// </summary>
        private void UpdateScheduleScanStatus(Dictionary<AgentId, AgentStatusData> statusData)
        {
            // The section is shown only when this 32-bit-view HKLM DWORD equals exactly 1; any
            // other result hides it.
            if (Utility.RegistryUtility.GetRegistryDwordData(RegistryHive.LocalMachine, RegistryView.Registry32, "SOFTWARE\\AlmeZo\\TMSecurityService\\VOM\\UiBridge", "V1ESAgent") !=
                1u)
            {
                this.ShowScheduleScanInfo = false;
                return;
            }

            this.ShowScheduleScanInfo = true;

            // With no WP entry, the section stays visible with the enabled icon and a bare "/" as
            // its text.
            if (!statusData.ContainsKey(AgentId.AgentIdWp))
            {
                this.ScheduleScanIconUri = "pack://application:,,,/Assets/schedule_scan_enabled.png";
                this.ScheduleScanStatus = "/";
                return;
            }

            var setting = statusData[AgentId.AgentIdWp].ScheduledScanSetting;
            if (!setting.IsEnabled)
            {
                this.ScheduleScanIconUri = "pack://application:,,,/Assets/schedule_scan_disabled.png";
                this.ScheduleScanStatus = L10N.Resources.ProtectionStatusScheduleScanDisabled;
                return;
            }

            // Client redesign : valid information of schedule scan
            if (!IsValidScheduleSetting(setting))
            {
                // An invalid setting hides the whole section through ClearScheduleScanStatus
                // rather than showing partial text.
                _logger.Error("Invalid schedule scan setting.");
                ClearScheduleScanStatus();
                return;
            }

            // Validation runs first, so an invalid setting hides the section even while a
            // scheduled scan is running.
            if (statusData[AgentId.AgentIdWp].ScheduledScanSetting.IsScheduledScanScanning)
            {
                this.ScheduleScanIconUri = "pack://application:,,,/Assets/schedule_scan_enabled.png";
                this.ScheduleScanStatus = L10N.Resources.ProtectionStatusScheduleScanScanning;
                return;
            }

            // The short time pattern of the current culture is used. Example: Hour 14 and Minute 5
            // give 14:05 today, which en-US formats as "2:05 PM".
            string time = DateTime.Today.AddHours(setting.Hour).AddMinutes(setting.Minute).ToString("t");
            if (setting.Frequency == ScheduleFrequency.TypeDaily)
            {
                this.ScheduleScanStatus = string.Format(L10N.Resources.ProtectionStatusScheduleScanDaily, time);
            }
            else if (setting.Frequency == ScheduleFrequency.TypeWeekly)
            {
                // day_of_week 7 means Sunday.
                int day = setting.DayOfWeek == 7 ? 0 : setting.DayOfWeek;
                // AbbreviatedDayNames starts at Sunday. Example: DayOfWeek 3 picks the Wednesday
                // name, and 7 is folded to 0, which picks Sunday.
                string weekday = System.Globalization.CultureInfo.CurrentUICulture.DateTimeFormat.AbbreviatedDayNames[day];

                this.ScheduleScanStatus = string.Format(L10N.Resources.ProtectionStatusScheduleScanWeekly, weekday, time);
            }
            else if (setting.Frequency == ScheduleFrequency.TypeMonthly)
            {
                // DayOfMonth is inserted as a plain number; validation has already limited it to 1
                // through 31.
                this.ScheduleScanStatus = string.Format(L10N.Resources.ProtectionStatusScheduleScanMonthly, setting.DayOfMonth, time);
            }
            else if (setting.Frequency == ScheduleFrequency.TypeMonthlyAlt)
            {
                string[] monthWeekOrder = [
                    "",
                    L10N.Resources.ProtectionStatusScheduleScanWeekFirst,
                    L10N.Resources.ProtectionStatusScheduleScanWeekSecond,
                    L10N.Resources.ProtectionStatusScheduleScanWeekThird,
                    L10N.Resources.ProtectionStatusScheduleScanWeekFourth,
                    L10N.Resources.ProtectionStatusScheduleScanWeekFifth];

                // week_day_of_month 7 means Sunday.
                int day = setting.WeekdayOfMonth == 7 ? 0 : setting.WeekdayOfMonth;
                string weekday = System.Globalization.CultureInfo.CurrentUICulture.DateTimeFormat.AbbreviatedDayNames[day];
                // Example: WeekOrdinalOfMonth 2 with WeekdayOfMonth 1 gives the "second" text and
                // the Monday name, followed by the time.
                string weekOrdinalText = monthWeekOrder[setting.WeekOrdinalOfMonth];
                this.ScheduleScanStatus = string.Format(L10N.Resources.ProtectionStatusScheduleScanDateMonthly, weekOrdinalText, weekday, time);
            }
            else
            {
                _logger.Error($"Unknown schedule scan frequency {setting.Frequency}");
            }

            // Every frequency branch that reaches this point, including the logged unknown one,
            // ends with the enabled icon.
            this.ScheduleScanIconUri = "pack://application:,,,/Assets/schedule_scan_enabled.png";
        }
        /// <summary>
        /// Checks the ranges that UpdateScheduleScanStatus relies on for its array lookups and time
        /// arithmetic. Each failure is logged with the offending value and returns false.
        /// </summary>
        private bool IsValidScheduleSetting(AgentStatusData.Types.ScheduledScanSetting setting)
        {
            if (setting.Hour < 0 || setting.Hour > 23)
            {
                _logger.Error($"Invalid hour for schedule scan setting: {setting.Hour}");
                return false;
            }

            if (setting.Minute < 0 || setting.Minute > 59)
            {
                _logger.Error($"Invalid minute for schedule scan setting: {setting.Minute}");
                return false;
            }

            // A daily schedule needs only the hour and minute, which are already checked above.
            if (setting.Frequency == ScheduleFrequency.TypeDaily)
            {
            }
            else if (setting.Frequency == ScheduleFrequency.TypeWeekly)
            {
                // Both 0 and 7 are accepted, and both later map to index 0 of AbbreviatedDayNames.
                if (setting.DayOfWeek < 0 || setting.DayOfWeek > 7) // 7 for Sunday
                {
                    _logger.Error($"Invalid day-of-week for schedule scan setting: {setting.DayOfWeek}");
                    return false;
                }
            }
            else if (setting.Frequency == ScheduleFrequency.TypeMonthly)
            {
                // This only checks 1 through 31; it does not check whether the day exists in a
                // given month.
                if (setting.DayOfMonth < 1 || setting.DayOfMonth > 31)
                {
                    _logger.Error($"Invalid day-of-month for schedule scan setting: {setting.DayOfMonth}");
                    return false;
                }
            }
            else if (setting.Frequency == ScheduleFrequency.TypeMonthlyAlt)
            {
                // Ordinals 1 to 5 match the words of the week-ordinal table; entry 0 names none.
                if (setting.WeekOrdinalOfMonth < 1 || setting.WeekOrdinalOfMonth > 5)
                {
                    _logger.Error($"Invalid week-ordinal-of-month for schedule scan setting: {setting.WeekOrdinalOfMonth}");
                    return false;
                }

                if (setting.WeekdayOfMonth < 0 || setting.WeekdayOfMonth > 7) // 7 for Sunday
                {
                    _logger.Error($"Invalid weekday-of-month for schedule scan setting: {setting.WeekdayOfMonth}");
                    return false;
                }
            }
            else
            {
                // Any frequency outside the four handled ones is rejected, so the status text is
                // never built for it.
                _logger.Error($"Invalid schedule scan frequency: {setting.Frequency}");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Hides the section and restores the enabled icon and empty text. It is used for null
        /// status data and for invalid settings.
        /// </summary>
        public void ClearScheduleScanStatus()
        {
            this.ShowScheduleScanInfo = false;
            this.ScheduleScanIconUri = "pack://application:,,,/Assets/schedule_scan_enabled.png";
            this.ScheduleScanStatus = "";
        }

        /// <summary>
        /// A null CoreInfoData resets the policy fields. Otherwise the policy name and update time
        /// are copied as-is and the waiting flag is cleared, all on the dispatcher thread.
        /// </summary>
        public void OnCoreInfoDataReceived(CoreInfoData data)
        {
            UiDispatcher?.Invoke(() =>
            {
                if (data == null) ClearPolicy();
                else
                {
                    this.PolicyName = data.Policy;
                    this.LastPolicyCheckTime = data.LastPolicyUpdate;
                    this.IsWaitingAssignedPolicyInfo = false;
                }
            });
        }

        /// <summary>
        /// Restores the initial field values, so the view shows the policy section as waiting
        /// again.
        /// </summary>
        public void ClearPolicy()
        {
            this.PolicyName = "";
            this.LastPolicyCheckTime = 0;
            this.IsWaitingAssignedPolicyInfo = true;
        }
    }
}
