/*
 * View model for a detection-logs page. The user picks a detection type and a time range, and for
 * two of the types also a result category or a traffic direction; the matching log rows are shown
 * through CollectionViewSource filters. Loading happens in two steps. RequestLogAsync records a
 * trace ID and asks UiBridgeClient to produce logs. Later OnNotify receives a DetectionLog
 * notification, and only when its trace ID matches the pending one does OnDetectionLogNotify read
 * the selected type's rows from the database path it carries and bind them on the UI dispatcher.
 * Each Set...ViewFilter method detaches its group's handlers and then attaches at most one, and
 * every handler returns early on an item that is already rejected, so the attached filters combine
 * as a logical AND. A ShowDetectionLog notification for this Windows session selects a type,
 * navigates to the page and brings the window to the front.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using log4net;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using Utility;
using Utility.Views.Windows;
using UiBridge;
using EvdeVia.Models;
using EvdeVia.Views.Pages;
using EvdeVia.Views.Windows;
using System.ComponentModel;
using System.Collections.Generic;
using EvdeVia.L10N;

namespace EvdeVia.ViewModels.Pages
{
    public partial class DetectionLogsViewModel : ObservableObject
    {
        /// <summary>
        /// Logger named after the declaring type, found through reflection on the running method.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(
            MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The options are added in a fixed order: AntiMalware, WebReputation, Firewall when the
        /// registry check passes, then DeviceControl. Index 0 is therefore always AntiMalware.
        /// </summary>
        public DetectionLogsViewModel()
        {
            DetectionTypeOptions =
            [
                new() { Type = UiBridge.DetectionType.AntiMalware },
                new() { Type = UiBridge.DetectionType.WebReputation },
            ];
            // The Firewall option is added only when the DWORD read from the 32-bit view of the
            // local-machine hive equals this value; any other result leaves Firewall out, and
            // SetSelectedType then rejects requests for that type.
            const uint registryValueOfTordeToAgentInstalled = 1;
            if (Utility.RegistryUtility.GetRegistryDwordData(
                Microsoft.Win32.RegistryHive.LocalMachine,
                Microsoft.Win32.RegistryView.Registry32,
                @"SOFTWARE\AlmeZo\CalsaRo\VOM\UiBridge",
                "V1ESAgent") == registryValueOfTordeToAgentInstalled)
            {
                // Added before DeviceControl so the option order stays the same whether or not
                // Firewall is present.
                DetectionTypeOptions.Add(new() { Type = UiBridge.DetectionType.Firewall });
            }
            DetectionTypeOptions.Add(new() { Type = UiBridge.DetectionType.DeviceControl });
            // The selection must be one of the options for the combo box to show it and raise the
            // initial selection change that fetches the first load.
            SelectedTypeComboBoxOption = DetectionTypeOptions[0];

            // The log lists are still empty here, so every category count starts at 0. The counts
            // are refreshed after each AntiMalware load through
            // ReconstructAntiMalwareResultOptions.
            AntiMalwareResultOptions = ConstructAntiMalwareResultOptions(TimeRange.Last15Days);
            SelectedAntiMalwareResultComboBoxOption = AntiMalwareResultOptions[0];

            // Same as above for the firewall directions: all counts are 0 until
            // ReconstructFirewallDirectionOptions runs after a Firewall load.
            TrafficDirectionOptions = ConstructTrafficDirectionOptions(TimeRange.Last15Days);
            SelectedTrafficDirectionComboBoxOption = TrafficDirectionOptions[0];
        }
        /// <summary>
        /// Dispatcher that OnDetectionLogNotify uses to bind loaded data and show its error dialog.
        /// When it is null, those UI updates are skipped by the null-conditional Invoke, but the
        /// lists are still replaced.
        /// </summary>
        public Dispatcher UiDispatcher { get; set; }
        /// <summary>
        /// Set after each load from the count of the list just loaded, so it reflects only the
        /// currently selected type.
        /// </summary>
        [ObservableProperty]
        private bool _isLogEmpty;
        /// <summary>
        /// Within this class the flag is only cleared: when a request fails and at the end of every
        /// load attempt, whether or not it succeeded.
        /// </summary>
        [ObservableProperty]
        private bool _logFetchInProgress;
        /// <summary>
        /// Retention window in days. A load skips rows whose Time is older than now minus this many
        /// days.
        /// </summary>
        [ObservableProperty]
        private long _keepLogDuration = 15;
        [ObservableProperty]
        private ObservableCollection<DetectionTypeComboBoxOption> _detectionTypeOptions;
        /// <summary>
        /// Placeholder only; the constructor replaces it with an item from DetectionTypeOptions.
        /// </summary>
        [ObservableProperty]
        private DetectionTypeComboBoxOption _selectedTypeComboBoxOption = new(UiBridge.DetectionType.AntiMalware);
        /// <summary>
        /// Its Range is read when the category and direction counts are rebuilt after a load, so
        /// the counts match the time filter that is shown.
        /// </summary>
        [ObservableProperty]
        private TimeRangeComboBoxOption _selectedTimeRangeComboBoxOption = new(TimeRange.Last15Days);
        [ObservableProperty]
        private ObservableCollection<AntiMalwareResultComboBoxOption> _antiMalwareResultOptions;
        [ObservableProperty]
        private AntiMalwareResultComboBoxOption _selectedAntiMalwareResultComboBoxOption = new(AntiMalwareResultCategory.All);
        [ObservableProperty]
        private ObservableCollection<TrafficDirectionComboBoxOption> _trafficDirectionOptions;
        [ObservableProperty]
        private TrafficDirectionComboBoxOption _selectedTrafficDirectionComboBoxOption = new(UiBridge.FirewallRecord.Types.Direction.Bidirectional);
        /// <summary>
        /// The view sources the page binds to. Source is reassigned after each load, and the filter
        /// handlers below are attached and detached on them.
        /// </summary>
        [ObservableProperty]
        private CollectionViewSource _antiMalwareLogViewSource = new();
        [ObservableProperty]
        private CollectionViewSource _webReputationLogViewSource = new();
        [ObservableProperty]
        private CollectionViewSource _firewallLogViewSource = new();
        [ObservableProperty]
        private CollectionViewSource _deviceControlLogViewSource = new();
        /// <summary>
        /// Each load replaces this list with a new collection instead of filling it in place, which
        /// is why the view source's Source is set again after every load.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<AntiMalwareLog> _antiMalwareLogList = [];
        [ObservableProperty]
        private ObservableCollection<WebReputationLog> _webReputationLogList = [];
        [ObservableProperty]
        private ObservableCollection<FirewallLog> _firewallLogList = [];
        [ObservableProperty]
        private ObservableCollection<DeviceControlLog> _deviceControlLogList = [];
        [ObservableProperty]
        private string _errorDescription = string.Empty;
        /// <summary>
        /// Upper bound on the rows loaded per type. The query sorts by Time descending before Take,
        /// so the newest 300,000 rows are kept.
        /// </summary>
        private const int MaxLogNum = 300000;
        /// <summary>
        /// Trace ID of the request that is waiting for its DetectionLog notification. OnNotify
        /// ignores notifications with any other ID and clears this on a match, so each request is
        /// answered once.
        /// </summary>
        private string _traceIdInProgress = string.Empty;

        /// <summary>
        /// Selects the option for the given type. It returns false when that type is not among the
        /// options, for example Firewall when the registry check left it out, or when the option
        /// already carries the same traceId, so a repeated request is not handled twice.
        /// selectionChanged is written only on success, so callers must initialise it.
        /// </summary>
        public bool SetSelectedType(UiBridge.DetectionType type, string traceId, ref bool selectionChanged)
        {
            var item = DetectionTypeOptions.FirstOrDefault(item => item.Type == type);
            if (item == null)
            {
                _logger.Error($"Failed to find DetectionTypeComboBoxOption. type: [{type}]");
                return false;
            }
            if (item.TraceId == traceId)
            {
                _logger.Info($"Already triggered by same traceId. type: [{item.Type}], traceId: [{traceId}]");
                return false;
            }
            // Computed before the assignment below; after it, the two types would always be equal.
            selectionChanged = item.Type != SelectedTypeComboBoxOption.Type;
            // Marks the option as selected by an external request. The TraceId stored with it is
            // what the duplicate check above compares on later calls.
            item.IsTriggeredByExternalProcess = true;
            item.TraceId = traceId;
            SelectedTypeComboBoxOption = item;
            return true;
        }

        /// <summary>
        /// Stores the trace ID before sending, so a notification that arrives before the await
        /// returns still matches in OnNotify. On success nothing more happens here, because the
        /// data arrives later through OnNotify. The request is cancelled after one minute.
        /// </summary>
        public async Task RequestLogAsync(UiBridge.DetectionType type, string traceId)
        {
            _traceIdInProgress = traceId;

            // Defaults to Failure, so a timeout or any other exception falls through to the error
            // branch below.
            var requestResult = DetectionLogRequestResult.Failure;
            using (var timeoutToken = new CancellationTokenSource(TimeSpan.FromMinutes(1)))
            {
                try
                {
                    requestResult = await UiBridgeClient.RequestDetectionLogsAsync(
                        traceId,
                        type,
                        timeoutToken.Token);
                }
                catch (OperationCanceledException e)
                {
                    _logger.Error($"Timeout in RequestDetectionLogsAsync: [{e.Message}]");
                }
                catch (Exception e)
                {
                    _logger.Error($"Exception in RequestDetectionLogsAsync: [{e.Message}]");
                }
            }

            // On failure the pending trace ID is cleared, so a late notification for this request
            // is ignored, the progress flag is reset, and a modal error dialog owned by the main
            // window blocks until it is closed.
            if (requestResult != DetectionLogRequestResult.Success)
            {
                _logger.Error($"Failed to RequestDetectionLogsAsync: [{requestResult}]");
                _traceIdInProgress = string.Empty;
                LogFetchInProgress = false;

                new SimpleErrorDialog
                {
                    Owner = Application.Current.MainWindow,
                    ErrorMessage = Resources.DetectionLogFetchError,
                    ErrorMessageDetail = Resources.DetectionLogFetchErrorDetail,
                    CloseButtonText = Resources.Close,
                }.ShowDialog();
            }
        }

        /// <summary>
        /// Empties the four lists in place, so views bound to them see the removals without their
        /// Source being reassigned.
        /// </summary>
        public void ClearLog()
        {
            AntiMalwareLogList.Clear();
            WebReputationLogList.Clear();
            FirewallLogList.Clear();
            DeviceControlLogList.Clear();
        }

        /// <summary>
        /// ConstructAntiMalwareResultOptions returns new option objects, so the old selection
        /// cannot be kept by reference. Matching on Result restores the same category with fresh
        /// counts, and index 0 (All) is the fallback.
        /// </summary>
        public void ReconstructAntiMalwareResultOptions(TimeRange range)
        {
            var oldSelectedCategory = SelectedAntiMalwareResultComboBoxOption.Result;
            AntiMalwareResultOptions = ConstructAntiMalwareResultOptions(range);
            SelectedAntiMalwareResultComboBoxOption = AntiMalwareResultOptions.FirstOrDefault(x => x.Result == oldSelectedCategory) ?? AntiMalwareResultOptions[0];
        }

        /// <summary>
        /// Sends each notification to a handler by its Id. Any exception is logged and swallowed,
        /// so one bad notification does not escape to the caller.
        /// </summary>
        public void OnNotify(UiBridge.Notification notification)
        {
            try
            {
                if (notification.Id == UiBridge.NotificationId.DetectionLog)
                {
                    // The Id and the set oneof case are checked separately, so the DetectionLog
                    // payload is read only when it is the case that is actually set.
                    if (notification.Event.EventTypesCase != UiBridge.Notification.Types.Event.EventTypesOneofCase.DetectionLog)
                    {
                        _logger.Error($"Unexpected notification event type: {notification.Event.EventTypesCase}");
                        return;
                    }
                    if (notification.Event.DetectionLog.TraceId != _traceIdInProgress)
                    {
                        _logger.Debug($"Notification trace ID does not match. Ignore it: [{notification.Event.DetectionLog.TraceId}][{_traceIdInProgress}]");
                        return;
                    }
                    // Cleared before loading, so a second notification with the same trace ID is
                    // ignored.
                    _traceIdInProgress = string.Empty;

                    OnDetectionLogNotify(notification.Event.DetectionLog);
                }
                else if (notification.Id == UiBridge.NotificationId.ShowDetectionLog)
                {
                    if (notification.Event.EventTypesCase != UiBridge.Notification.Types.Event.EventTypesOneofCase.ShowDetectionLog)
                    {
                        _logger.Error($"Unexpected notification event type: {notification.Event.EventTypesCase}");
                        return;
                    }
                    OnShowDetectionLogNotify(notification.Event.ShowDetectionLog);
                }
                else
                {
                    _logger.Debug($"Notification of non-interest. Ignore it: {notification.Id}");
                }
            }
            catch (Exception e)
            {
                _logger.Error($"An exception occurred while processing the response: {e.Message}");
            }
        }

        /// <summary>
        /// Counts the loaded AntiMalware rows for each result category within the range. For
        /// example, with now = 1,700,000,000 and Last7Days, the threshold is 1,700,000,000 -
        /// 604,800 = 1,699,395,200. The category groupings match the AntiMalware filter handlers
        /// below, so each count equals what that filter would show.
        /// </summary>
        private ObservableCollection<AntiMalwareResultComboBoxOption> ConstructAntiMalwareResultOptions(TimeRange range)
        {
            // Calculate threshold points
            var currentTimePoint = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // A range other than the three handled leaves the threshold at 0, so every row with a
            // non-negative Time is counted.
            long thresholdTimePoint = 0;
            if (range == TimeRange.Last24Hours)
            {
                long secondsInDay = 1 * 24 * 60 * 60;
                thresholdTimePoint = currentTimePoint - secondsInDay;
            }
            else if (range == TimeRange.Last7Days)
            {
                long secondsInWeek = 7 * 24 * 60 * 60;
                thresholdTimePoint = currentTimePoint - secondsInWeek;
            }
            else if (range == TimeRange.Last15Days)
            {
                long secondsIn15Days = 15 * 24 * 60 * 60;
                thresholdTimePoint = currentTimePoint - secondsIn15Days;
            }

            // Get filtered items
            var filteredLogs = AntiMalwareLogList.Where(x => x.Time >= thresholdTimePoint).ToList();
            // filteredLogs was made into a list once, so the nine counts below each scan that list
            // instead of running the Where again.
            return
            [
                new AntiMalwareResultComboBoxOption
                {
                    // All counts every row in range. Each result falls into exactly one of the
                    // other eight categories, with Other as the complement of the ten listed
                    // results, so those eight counts add up to this one.
                    Result = AntiMalwareResultCategory.All,
                    ItemCount = filteredLogs.Count,
                },
                new AntiMalwareResultComboBoxOption
                {
                    Result = AntiMalwareResultCategory.AccessDenied,
                    ItemCount = filteredLogs.Count(x => x.Result == AntiMalwareRecord.Types.Result.AccessDenied || x.Result == AntiMalwareRecord.Types.Result.DcsdReplicateFail),
                },
                new AntiMalwareResultComboBoxOption
                {
                    Result = AntiMalwareResultCategory.ActionRequired,
                    ItemCount = filteredLogs.Count(x => x.Result == AntiMalwareRecord.Types.Result.WaitingManual),
                },
                new AntiMalwareResultComboBoxOption
                {
                    Result = AntiMalwareResultCategory.Blocked,
                    ItemCount = filteredLogs.Count(x => x.Result == AntiMalwareRecord.Types.Result.Blocked),
                },
                new AntiMalwareResultComboBoxOption
                {
                    Result = AntiMalwareResultCategory.Cleaned,
                    ItemCount = filteredLogs.Count(x => x.Result == AntiMalwareRecord.Types.Result.Clean || x.Result == AntiMalwareRecord.Types.Result.CleanFail),
                },
                new AntiMalwareResultComboBoxOption
                {
                    Result = AntiMalwareResultCategory.Logged,
                    ItemCount = filteredLogs.Count(x => x.Result == AntiMalwareRecord.Types.Result.Logged),
                },
                new AntiMalwareResultComboBoxOption
                {
                    Result = AntiMalwareResultCategory.Quarantined,
                    ItemCount = filteredLogs.Count(x => x.Result == AntiMalwareRecord.Types.Result.Quarantined || x.Result == AntiMalwareRecord.Types.Result.QuarantineFail),
                },
                new AntiMalwareResultComboBoxOption
                {
                    Result = AntiMalwareResultCategory.Terminated,
                    ItemCount = filteredLogs.Count(x => x.Result == AntiMalwareRecord.Types.Result.Terminated),
                },
                new AntiMalwareResultComboBoxOption
                {
                    Result = AntiMalwareResultCategory.Other,
                    ItemCount = filteredLogs.Count(x => x.Result != AntiMalwareRecord.Types.Result.AccessDenied &&
                                                   x.Result != AntiMalwareRecord.Types.Result.DcsdReplicateFail &&
                                                   x.Result != AntiMalwareRecord.Types.Result.WaitingManual &&
                                                   x.Result != AntiMalwareRecord.Types.Result.Blocked &&
                                                   x.Result != AntiMalwareRecord.Types.Result.Clean &&
                                                   x.Result != AntiMalwareRecord.Types.Result.CleanFail &&
                                                   x.Result != AntiMalwareRecord.Types.Result.Logged &&
                                                   x.Result != AntiMalwareRecord.Types.Result.Quarantined &&
                                                   x.Result != AntiMalwareRecord.Types.Result.QuarantineFail &&
                                                   x.Result != AntiMalwareRecord.Types.Result.Terminated),
                },
            ];
        }

        /// <summary>
        /// Same as ReconstructAntiMalwareResultOptions, but for directions: it matches the previous
        /// Direction against the new options and falls back to index 0 (Bidirectional).
        /// </summary>
        public void ReconstructFirewallDirectionOptions(TimeRange range)
        {
            var oldSelectedDirection = SelectedTrafficDirectionComboBoxOption.Direction;
            TrafficDirectionOptions = ConstructTrafficDirectionOptions(range);
            SelectedTrafficDirectionComboBoxOption = TrafficDirectionOptions.FirstOrDefault(x => x.Direction == oldSelectedDirection) ?? TrafficDirectionOptions[0];
        }

        /// <summary>
        /// Counts the loaded firewall rows within the range, using the same thresholds as
        /// ConstructAntiMalwareResultOptions. Bidirectional is used as the all option, so a row
        /// whose direction is neither Incoming nor Outgoing counts only toward it.
        /// </summary>
        private ObservableCollection<TrafficDirectionComboBoxOption> ConstructTrafficDirectionOptions(TimeRange range)
        {
            // Calculate threshold points
            var currentTimePoint = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            long thresholdTimePoint = 0;
            if (range == TimeRange.Last24Hours)
            {
                long secondsInDay = 1 * 24 * 60 * 60;
                thresholdTimePoint = currentTimePoint - secondsInDay;
            }
            else if (range == TimeRange.Last7Days)
            {
                long secondsInWeek = 7 * 24 * 60 * 60;
                thresholdTimePoint = currentTimePoint - secondsInWeek;
            }
            else if (range == TimeRange.Last15Days)
            {
                long secondsIn15Days = 15 * 24 * 60 * 60;
                thresholdTimePoint = currentTimePoint - secondsIn15Days;
            }

            // Get filtered items
            var filteredLogs = FirewallLogList.Where(x => x.Time >= thresholdTimePoint).ToList();
            return
            [
                new TrafficDirectionComboBoxOption
                {
                    // SetTrafficDirectionViewFilter attaches no handler for Bidirectional, which
                    // matches this count of every row in range.
                    Direction = FirewallRecord.Types.Direction.Bidirectional,
                    ItemCount = filteredLogs.Count,
                },
                new TrafficDirectionComboBoxOption
                {
                    Direction = FirewallRecord.Types.Direction.Incoming,
                    ItemCount = filteredLogs.Count(x => x.Direction == FirewallRecord.Types.Direction.Incoming),
                },
                new TrafficDirectionComboBoxOption
                {
                    Direction = FirewallRecord.Types.Direction.Outgoing,
                    ItemCount = filteredLogs.Count(x => x.Direction == FirewallRecord.Types.Direction.Outgoing),
                },
            ];
        }

        /// <summary>
        /// Removes all three time handlers from all four sources before adding one; removing a
        /// handler that is not attached does nothing. Without the removal, handlers would pile up
        /// and the shortest attached range would decide. A range outside the three leaves no time
        /// filter.
        /// </summary>
        public void SetTimeRangeViewFilter(TimeRange range)
        {
            AntiMalwareLogViewSource.Filter -= ShowLast24HoursFilter;
            AntiMalwareLogViewSource.Filter -= ShowLast7DaysFilter;
            AntiMalwareLogViewSource.Filter -= ShowLast15DaysFilter;
            WebReputationLogViewSource.Filter -= ShowLast24HoursFilter;
            WebReputationLogViewSource.Filter -= ShowLast7DaysFilter;
            WebReputationLogViewSource.Filter -= ShowLast15DaysFilter;
            FirewallLogViewSource.Filter -= ShowLast24HoursFilter;
            FirewallLogViewSource.Filter -= ShowLast7DaysFilter;
            FirewallLogViewSource.Filter -= ShowLast15DaysFilter;
            DeviceControlLogViewSource.Filter -= ShowLast24HoursFilter;
            DeviceControlLogViewSource.Filter -= ShowLast7DaysFilter;
            DeviceControlLogViewSource.Filter -= ShowLast15DaysFilter;
            if (range == TimeRange.Last24Hours)
            {
                AntiMalwareLogViewSource.Filter += ShowLast24HoursFilter;
                WebReputationLogViewSource.Filter += ShowLast24HoursFilter;
                FirewallLogViewSource.Filter += ShowLast24HoursFilter;
                DeviceControlLogViewSource.Filter += ShowLast24HoursFilter;
            }
            else if (range == TimeRange.Last7Days)
            {
                AntiMalwareLogViewSource.Filter += ShowLast7DaysFilter;
                WebReputationLogViewSource.Filter += ShowLast7DaysFilter;
                FirewallLogViewSource.Filter += ShowLast7DaysFilter;
                DeviceControlLogViewSource.Filter += ShowLast7DaysFilter;
            }
            else if (range == TimeRange.Last15Days)
            {
                AntiMalwareLogViewSource.Filter += ShowLast15DaysFilter;
                WebReputationLogViewSource.Filter += ShowLast15DaysFilter;
                FirewallLogViewSource.Filter += ShowLast15DaysFilter;
                DeviceControlLogViewSource.Filter += ShowLast15DaysFilter;
            }
        }

        /// <summary>
        /// Returns early when an earlier handler has already rejected the item, so chained handlers
        /// act as a logical AND whatever their order. The boundary is inclusive: a row exactly
        /// 86,400 seconds old is kept. Items of other types are left as they are.
        /// </summary>
        private void ShowLast24HoursFilter(object sender, FilterEventArgs e)
        {
            if (!e.Accepted)
            {
                return;
            }

            // This int value is widened to long when it is subtracted from the Unix-seconds value
            // below.
            var secondsInDay = 1 * 24 * 60 * 60;
            var currentTimePoint = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            if (e.Item is AntiMalwareLog antiMalwareItem)
            {
                e.Accepted = (currentTimePoint - secondsInDay) <= antiMalwareItem.Time;
            }
            else if (e.Item is WebReputationLog webReputationItem)
            {
                e.Accepted = (currentTimePoint - secondsInDay) <= webReputationItem.Time;
            }
            else if (e.Item is FirewallLog firewallItem)
            {
                e.Accepted = (currentTimePoint - secondsInDay) <= firewallItem.Time;
            }
            else if (e.Item is DeviceControlLog deviceControlItem)
            {
                e.Accepted = (currentTimePoint - secondsInDay) <= deviceControlItem.Time;
            }
        }

        /// <summary>
        /// Same as the 24-hour filter, with a window of 604,800 seconds.
        /// </summary>
        private void ShowLast7DaysFilter(object sender, FilterEventArgs e)
        {
            if (!e.Accepted)
            {
                return;
            }

            var secondsInWeek = 7 * 24 * 60 * 60;
            var currentTimePoint = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            if (e.Item is AntiMalwareLog antiMalwareItem)
            {
                e.Accepted = (currentTimePoint - secondsInWeek) <= antiMalwareItem.Time;
            }
            else if (e.Item is WebReputationLog webReputationItem)
            {
                e.Accepted = (currentTimePoint - secondsInWeek) <= webReputationItem.Time;
            }
            else if (e.Item is FirewallLog firewallItem)
            {
                e.Accepted = (currentTimePoint - secondsInWeek) <= firewallItem.Time;
            }
            else if (e.Item is DeviceControlLog deviceControlItem)
            {
                e.Accepted = (currentTimePoint - secondsInWeek) <= deviceControlItem.Time;
            }
        }

        /// <summary>
        /// Same as the 24-hour filter, with a window of 1,296,000 seconds, which matches the
        /// default KeepLogDuration.
        /// </summary>
        private void ShowLast15DaysFilter(object sender, FilterEventArgs e)
        {
            if (!e.Accepted)
            {
                return;
            }

            var secondsIn15Days = 15 * 24 * 60 * 60;
            var currentTimePoint = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            if (e.Item is AntiMalwareLog antiMalwareItem)
            {
                e.Accepted = (currentTimePoint - secondsIn15Days) <= antiMalwareItem.Time;
            }
            else if (e.Item is WebReputationLog webReputationItem)
            {
                e.Accepted = (currentTimePoint - secondsIn15Days) <= webReputationItem.Time;
            }
            else if (e.Item is FirewallLog firewallItem)
            {
                e.Accepted = (currentTimePoint - secondsIn15Days) <= firewallItem.Time;
            }
            else if (e.Item is DeviceControlLog deviceControlItem)
            {
                e.Accepted = (currentTimePoint - secondsIn15Days) <= deviceControlItem.Time;
            }
        }

        /// <summary>
        /// Detaches all eight category handlers, then attaches the one for the category. All
        /// matches none of the branches, so it leaves only the time filter on the AntiMalware
        /// source.
        /// </summary>
        public void SetAntiMalwareResultViewFilter(AntiMalwareResultCategory category)
        {
            AntiMalwareLogViewSource.Filter -= ShowAntiMalwareResultAccessDeniedFilter;
            AntiMalwareLogViewSource.Filter -= ShowAntiMalwareResultActionRequiredFilter;
            AntiMalwareLogViewSource.Filter -= ShowAntiMalwareResultBlockedFilter;
            AntiMalwareLogViewSource.Filter -= ShowAntiMalwareResultCleanedFilter;
            AntiMalwareLogViewSource.Filter -= ShowAntiMalwareResultLoggedFilter;
            AntiMalwareLogViewSource.Filter -= ShowAntiMalwareResultQuarantinedFilter;
            AntiMalwareLogViewSource.Filter -= ShowAntiMalwareResultTerminatedFilter;
            AntiMalwareLogViewSource.Filter -= ShowAntiMalwareResultOtherFilter;
            if (category == AntiMalwareResultCategory.AccessDenied)
            {
                AntiMalwareLogViewSource.Filter += ShowAntiMalwareResultAccessDeniedFilter;
            }
            else if (category == AntiMalwareResultCategory.ActionRequired)
            {
                AntiMalwareLogViewSource.Filter += ShowAntiMalwareResultActionRequiredFilter;
            }
            else if (category == AntiMalwareResultCategory.Blocked)
            {
                AntiMalwareLogViewSource.Filter += ShowAntiMalwareResultBlockedFilter;
            }
            else if (category == AntiMalwareResultCategory.Cleaned)
            {
                AntiMalwareLogViewSource.Filter += ShowAntiMalwareResultCleanedFilter;
            }
            else if (category == AntiMalwareResultCategory.Logged)
            {
                AntiMalwareLogViewSource.Filter += ShowAntiMalwareResultLoggedFilter;
            }
            else if (category == AntiMalwareResultCategory.Quarantined)
            {
                AntiMalwareLogViewSource.Filter += ShowAntiMalwareResultQuarantinedFilter;
            }
            else if (category == AntiMalwareResultCategory.Terminated)
            {
                AntiMalwareLogViewSource.Filter += ShowAntiMalwareResultTerminatedFilter;
            }
            else if (category == AntiMalwareResultCategory.Other)
            {
                AntiMalwareLogViewSource.Filter += ShowAntiMalwareResultOtherFilter;
            }
        }

        /// <summary>
        /// DcsdReplicateFail is grouped with AccessDenied, as in the AccessDenied count.
        /// </summary>
        private void ShowAntiMalwareResultAccessDeniedFilter(object sender, FilterEventArgs e)
        {
            if (!e.Accepted)
            {
                return;
            }
            if (e.Item is AntiMalwareLog antiMalwareItem)
            {
                e.Accepted = antiMalwareItem.Result == AntiMalwareRecord.Types.Result.AccessDenied ||
                             antiMalwareItem.Result == AntiMalwareRecord.Types.Result.DcsdReplicateFail;
            }
        }

        /// <summary>
        /// Only WaitingManual counts as ActionRequired.
        /// </summary>
        private void ShowAntiMalwareResultActionRequiredFilter(object sender, FilterEventArgs e)
        {
            if (!e.Accepted)
            {
                return;
            }
            if (e.Item is AntiMalwareLog antiMalwareItem)
            {
                e.Accepted = antiMalwareItem.Result == AntiMalwareRecord.Types.Result.WaitingManual;
            }
        }

        /// <summary>
        /// Keeps only rows whose result is Blocked.
        /// </summary>
        private void ShowAntiMalwareResultBlockedFilter(object sender, FilterEventArgs e)
        {
            if (!e.Accepted)
            {
                return;
            }
            if (e.Item is AntiMalwareLog antiMalwareItem)
            {
                e.Accepted = antiMalwareItem.Result == AntiMalwareRecord.Types.Result.Blocked;
            }
        }

        /// <summary>
        /// CleanFail is grouped with Clean, as in the Cleaned count.
        /// </summary>
        private void ShowAntiMalwareResultCleanedFilter(object sender, FilterEventArgs e)
        {
            if (!e.Accepted)
            {
                return;
            }
            if (e.Item is AntiMalwareLog antiMalwareItem)
            {
                e.Accepted = antiMalwareItem.Result == AntiMalwareRecord.Types.Result.Clean ||
                             antiMalwareItem.Result == AntiMalwareRecord.Types.Result.CleanFail;
            }
        }

        /// <summary>
        /// Keeps only rows whose result is Logged.
        /// </summary>
        private void ShowAntiMalwareResultLoggedFilter(object sender, FilterEventArgs e)
        {
            if (!e.Accepted)
            {
                return;
            }
            if (e.Item is AntiMalwareLog antiMalwareItem)
            {
                e.Accepted = antiMalwareItem.Result == AntiMalwareRecord.Types.Result.Logged;
            }
        }

        /// <summary>
        /// QuarantineFail is grouped with Quarantined, as in the Quarantined count.
        /// </summary>
        private void ShowAntiMalwareResultQuarantinedFilter(object sender, FilterEventArgs e)
        {
            if (!e.Accepted)
            {
                return;
            }
            if (e.Item is AntiMalwareLog antiMalwareItem)
            {
                e.Accepted = antiMalwareItem.Result == AntiMalwareRecord.Types.Result.Quarantined ||
                             antiMalwareItem.Result == AntiMalwareRecord.Types.Result.QuarantineFail;
            }
        }

        /// <summary>
        /// Keeps only rows whose result is Terminated.
        /// </summary>
        private void ShowAntiMalwareResultTerminatedFilter(object sender, FilterEventArgs e)
        {
            if (!e.Accepted)
            {
                return;
            }
            if (e.Item is AntiMalwareLog antiMalwareItem)
            {
                e.Accepted = antiMalwareItem.Result == AntiMalwareRecord.Types.Result.Terminated;
            }
        }

        /// <summary>
        /// The complement of every result that the other seven handlers accept. A result value
        /// added to AntiMalwareRecord lands here unless it is also added to a specific handler and
        /// count.
        /// </summary>
        private void ShowAntiMalwareResultOtherFilter(object sender, FilterEventArgs e)
        {
            if (!e.Accepted)
            {
                return;
            }
            if (e.Item is AntiMalwareLog antiMalwareItem)
            {
                e.Accepted = antiMalwareItem.Result != AntiMalwareRecord.Types.Result.AccessDenied &&
                             antiMalwareItem.Result != AntiMalwareRecord.Types.Result.DcsdReplicateFail &&
                             antiMalwareItem.Result != AntiMalwareRecord.Types.Result.WaitingManual &&
                             antiMalwareItem.Result != AntiMalwareRecord.Types.Result.Blocked &&
                             antiMalwareItem.Result != AntiMalwareRecord.Types.Result.Clean &&
                             antiMalwareItem.Result != AntiMalwareRecord.Types.Result.CleanFail &&
                             antiMalwareItem.Result != AntiMalwareRecord.Types.Result.Logged &&
                             antiMalwareItem.Result != AntiMalwareRecord.Types.Result.Quarantined &&
                             antiMalwareItem.Result != AntiMalwareRecord.Types.Result.QuarantineFail &&
                             antiMalwareItem.Result != AntiMalwareRecord.Types.Result.Terminated;
            }
        }

        /// <summary>
        /// Bidirectional, or any other direction, leaves no direction handler attached, so every
        /// firewall row passes this step.
        /// </summary>
        public void SetTrafficDirectionViewFilter(UiBridge.FirewallRecord.Types.Direction direction)
        {
            FirewallLogViewSource.Filter -= ShowTrafficDirectionIncomingFilter;
            FirewallLogViewSource.Filter -= ShowTrafficDirectionOutgoingFilter;
            if (direction == FirewallRecord.Types.Direction.Incoming)
            {
                FirewallLogViewSource.Filter += ShowTrafficDirectionIncomingFilter;
            }
            else if (direction == FirewallRecord.Types.Direction.Outgoing)
            {
                FirewallLogViewSource.Filter += ShowTrafficDirectionOutgoingFilter;
            }
        }

        /// <summary>
        /// Keeps only rows whose direction is Incoming.
        /// </summary>
        private void ShowTrafficDirectionIncomingFilter(object sender, FilterEventArgs e)
        {
            if (!e.Accepted)
            {
                return;
            }
            if (e.Item is FirewallLog firewallItem)
            {
                e.Accepted = firewallItem.Direction == FirewallRecord.Types.Direction.Incoming;
            }
        }

        /// <summary>
        /// Keeps only rows whose direction is Outgoing.
        /// </summary>
        private void ShowTrafficDirectionOutgoingFilter(object sender, FilterEventArgs e)
        {
            if (!e.Accepted)
            {
                return;
            }
            if (e.Item is FirewallLog firewallItem)
            {
                e.Accepted = firewallItem.Direction == FirewallRecord.Types.Direction.Outgoing;
            }
        }

        /// <summary>
        /// Opens the database at the path in the notification and loads only the currently selected
        /// type; the other lists keep their earlier contents. The query runs on the calling thread,
        /// while binding and count updates run synchronously on UiDispatcher. The context is
        /// disposed before the progress flag is cleared.
        /// </summary>
        private void OnDetectionLogNotify(UiBridge.DetectionLogEvent notification)
        {
            try
            {
                using (var dbContext = new DetectionLogDbContext(notification.LogDbPath))
                {
                    var currentTimePoint = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                    // The cutoff uses KeepLogDuration in days. With the default of 15, it is now
                    // minus 1,296,000 seconds (24 * 60 * 60 * 15). KeepLogDuration is a long, so
                    // the product cannot overflow int.
                    var keepLogCutoffTime = currentTimePoint - (24 * 60 * 60 * KeepLogDuration);
                    // The type is read when the notification arrives, not when the request was
                    // made, so the rows loaded follow the current selection.
                    if (SelectedTypeComboBoxOption.Type == UiBridge.DetectionType.AntiMalware)
                    {
                        var logList = new ObservableCollection<AntiMalwareLog>();
                        // Applies the retention cutoff, sorts newest first and keeps at most
                        // MaxLogNum rows, then copies them into a new collection.
                        foreach (var item in dbContext.AntiMalwareLogSet.Where(x => x.Time >= keepLogCutoffTime).OrderByDescending(x => x.Time).Take(MaxLogNum))
                        {
                            logList.Add(item);
                        }
                        // Assigning through the generated property raises a change notification
                        // for AntiMalwareLogList.
                        AntiMalwareLogList = logList;
                        UiDispatcher?.Invoke(() =>
                        {
                            AntiMalwareLogViewSource.Source = AntiMalwareLogList;
                            // Sorts the view newest first by the Time property, matching the order
                            // of the query.
                            AntiMalwareLogViewSource.SortDescriptions.Add(new SortDescription("Time", ListSortDirection.Descending));
                            // The counts are rebuilt only after the list has been replaced,
                            // because ConstructAntiMalwareResultOptions reads AntiMalwareLogList.
                            ReconstructAntiMalwareResultOptions(SelectedTimeRangeComboBoxOption.Range);
                            IsLogEmpty = AntiMalwareLogList.Count == 0;
                        });
                    }
                    else if (SelectedTypeComboBoxOption.Type == UiBridge.DetectionType.WebReputation)
                    {
                        var logList = new ObservableCollection<WebReputationLog>();
                        foreach (var item in dbContext.WebReputationLogSet.Where(x => x.Time >= keepLogCutoffTime).OrderByDescending(x => x.Time).Take(MaxLogNum))
                        {
                            logList.Add(item);
                        }
                        WebReputationLogList = logList;
                        // WebReputation has no category options, so only the source, sort and
                        // empty flag are updated.
                        UiDispatcher?.Invoke(() =>
                        {
                            WebReputationLogViewSource.Source = WebReputationLogList;
                            WebReputationLogViewSource.SortDescriptions.Add(new SortDescription("Time", ListSortDirection.Descending));
                            IsLogEmpty = WebReputationLogList.Count == 0;
                        });
                    }
                    else if (SelectedTypeComboBoxOption.Type == UiBridge.DetectionType.Firewall)
                    {
                        var logList = new ObservableCollection<FirewallLog>();
                        foreach (var item in dbContext.FirewallLogSet.Where(x => x.Time >= keepLogCutoffTime).OrderByDescending(x => x.Time).Take(MaxLogNum))
                        {
                            logList.Add(item);
                        }
                        FirewallLogList = logList;
                        UiDispatcher?.Invoke(() =>
                        {
                            FirewallLogViewSource.Source = FirewallLogList;
                            FirewallLogViewSource.SortDescriptions.Add(new SortDescription("Time", ListSortDirection.Descending));
                            // Rebuilt after FirewallLogList is replaced, because
                            // ConstructTrafficDirectionOptions reads that list.
                            ReconstructFirewallDirectionOptions(SelectedTimeRangeComboBoxOption.Range);
                            IsLogEmpty = FirewallLogList.Count == 0;
                        });
                    }
                    else if (SelectedTypeComboBoxOption.Type == UiBridge.DetectionType.DeviceControl)
                    {
                        var logList = new ObservableCollection<DeviceControlLog>();
                        foreach (var item in dbContext.DeviceControlLogSet.Where(x => x.Time >= keepLogCutoffTime).OrderByDescending(x => x.Time).Take(MaxLogNum))
                        {
                            logList.Add(item);
                        }
                        DeviceControlLogList = logList;
                        // DeviceControl, like WebReputation, has no per-category counts to
                        // rebuild.
                        UiDispatcher?.Invoke(() =>
                        {
                            DeviceControlLogViewSource.Source = DeviceControlLogList;
                            DeviceControlLogViewSource.SortDescriptions.Add(new SortDescription("Time", ListSortDirection.Descending));
                            IsLogEmpty = DeviceControlLogList.Count == 0;
                        });
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, including opening the database or running the query, ends up here.
                // The dialog is shown on UiDispatcher, so it is skipped when that is null.
                _logger.Error($"Excption in OnDetectionLogNotify: [{e.Message}]");
                UiDispatcher?.Invoke(() =>
                {
                    new SimpleErrorDialog
                    {
                        Owner = Application.Current.MainWindow,
                        ErrorMessage = Resources.DetectionLogFetchError,
                        ErrorMessageDetail = Resources.DetectionLogFetchErrorDetail,
                        CloseButtonText = Resources.Close,
                    }.ShowDialog();
                });
            }
            // Reached after both success and a caught exception, so the flag is always reset once
            // a matching notification has been handled.
            LogFetchInProgress = false;
        }

        /// <summary>
        /// Responds only when the request's logon session ID equals this process's session, so
        /// other sessions' instances ignore it. The rest runs synchronously on the application
        /// dispatcher, because it changes the selection and navigates the UI.
        /// </summary>
        private void OnShowDetectionLogNotify(UiBridge.ShowDetectionLogRequest request)
        {
            var sessionId = Process.GetCurrentProcess().SessionId;
            if (sessionId != request.LogonSessionId)
            {
                _logger.Debug($"Session ID mismatch. Current: {sessionId}, Request: {request.LogonSessionId}");
                return;
            }
            Application.Current.Dispatcher?.Invoke(() =>
            {
                bool selectionChanged = false;
                // A false result, an unavailable type or an already handled trace ID, leaves the
                // UI as it is.
                if (SetSelectedType(request.LogFilter.DetectionType, request.TraceId, ref selectionChanged))
                {
                    // Assigning an option that is already selected raises no change from the combo
                    // box, so the page handler is called directly with empty added and removed
                    // lists.
                    if (!selectionChanged)
                    {
                        // Fetch the latest detection logs even when the selected type has not changed.
                        App.GetService<DetectionLogsPage>()
                            .TypeComboBox_SelectionChanged(
                                this,
                                new System.Windows.Controls.SelectionChangedEventArgs(
                                    System.Windows.Controls.Primitives.Selector.SelectionChangedEvent,
                                    new List<object>(),
                                    new List<object>()));
                    }

                    ((MainWindow)Application.Current.MainWindow).Navigate(typeof(DetectionLogsPage));
                    // The window is brought forward only after navigating, so it appears already
                    // showing the logs page.
                    WindowManipulation.BringWindowToFront(Process.GetCurrentProcess().MainWindowHandle, true);
                }
            });
        }
    }
}
