/*
 * Drives one manual scan from a scanning page. It sends start, stop, pause and resume requests to
 * the scan bridge, tracks a UI state machine, and turns bridge notifications into a ScanFinished
 * event. StartScan must come first: it starts the notification receiver, a one-second timer and
 * agent status polling, and a Completed or Unspecified notification stops them again. Every
 * CurrentState change rewrites the bound button and status properties through
 * UpdateViewProperties. Notifications and timer ticks reach the bound properties through
 * UiDispatcher, and ScanStatusService is kept in step with whether a scan is running or paused.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using UiBridge;
using Utility;
using Utility.Models;
using EvdeVia.L10N;
using EvdeVia.Models;
using EvdeVia.Services;

namespace EvdeVia.ViewModels.Pages
{
    /// <summary>
    /// Carries the outcome of a finished scan to ScanFinished subscribers. It is raised both for
    /// real completions and for synthesized errors.
    /// </summary>
    public class ScanFinishedEventArgs : EventArgs
    {
        public ScanFinishedEventArgs(ManualScanResult scanResult, int filesScannedCount, string logDbPath, TimeSpan timeElapsed)
        {
            ScanResult = scanResult;
            // True for any log path other than the empty string, so a null path also counts as a
            // detection.
            HasDetection = (logDbPath != "");
            FilesScannedCount = filesScannedCount;
            LogDbPath = logDbPath;
            TimeElapsed = timeElapsed;
        }

        public ManualScanResult ScanResult { get; }
        public bool HasDetection { get; }

        public int FilesScannedCount { get; }

        public string LogDbPath { get; }

        public TimeSpan TimeElapsed { get; }
    }

    public partial class ScanningViewModel : ObservableObject
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Raised from OnScanNotification inside the UiDispatcher call, before the
        /// ScanStatusService flags are cleared.
        /// </summary>
        public event EventHandler<ScanFinishedEventArgs>? ScanFinished;

        /// <summary>
        /// Timeout in minutes for each single bridge request (start, stop, pause, resume).
        /// </summary>
        private const int _timeoutMin = 1;
        /// <summary>
        /// Minutes without an agent status report after which an active scan is treated as failed.
        /// </summary>
        private const double _scanTimeoutMin = 5;

        /// <summary>
        /// Must be set before notifications or ticks arrive. While it is null, notifications are
        /// dropped and TimeElapsed is never updated.
        /// </summary>
        public Dispatcher? UiDispatcher { get; set; }
        /// <summary>
        /// Identifies this scan in every bridge request, and notifications whose TraceId differs
        /// from its string form are ignored.
        /// </summary>
        public Guid RequestId { get; private set; }

        private ManualScanState _currentState;
        /// <summary>
        /// The setter refreshes all view properties, so each transition below shows on the bound
        /// page at once.
        /// </summary>
        private ManualScanState CurrentState
        {
            get => _currentState;
            set
            {
                _currentState = value;
                UpdateViewProperties();
            }
        }
        private ScanNotificationReceiver ScanNotificationReceiver { get; } = new ScanNotificationReceiver();
        private AgentStatusReceiver StatusReceiver { get; } = new AgentStatusReceiver(RequestBy.Customer);
        [ObservableProperty] private bool _isPauseAvailable;

        /// <summary>
        /// Counted up by Timer_Tick one second per tick. The timer is stopped while paused, so
        /// paused time is not counted.
        /// </summary>
        private TimeSpan ElapsedTime { get; set; } = TimeSpan.Zero;
        private ManualScanMode ScanMode { get; }
        private List<String> ScanTargetPaths { get; }
        /// <summary>
        /// Set at construction and refreshed by agent status reports and by ResumeScan. It is
        /// compared against _scanTimeoutMin.
        /// </summary>
        private DateTime LastAgentStatusReportedTime = DateTime.Now;

        // View update propertyes.
        [ObservableProperty] private bool _isScanSpinnerIndeterminate = true;
        [ObservableProperty] private string _scanStatusContent = "";
        [ObservableProperty] private string _scanningFolder = "";
        [ObservableProperty] private string _timeElapsed = "";
        [ObservableProperty] private bool _isStopBtnEnabled = true;
        [ObservableProperty] private string _pauseBtnContent = "";
        [ObservableProperty] private bool _isPauseBtnEnabled = true;

        /// <summary>
        /// DispatcherTimer raises Tick on the dispatcher of the thread that created it.
        /// </summary>
        private DispatcherTimer Timer { get; } = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };

        /// <summary>
        /// Pausing and Resuming last while a request is in flight. The two Stopping states last
        /// until the bridge reports completion and record which state the stop began from. Unknown
        /// means no scan is active.
        /// </summary>
        private enum ManualScanState
        {
            Unknown = 0,
            Scanning,
            Pausing,
            Pause,
            Resuming,
            StoppingOnScanning,
            StoppingOnPause
        }

        public ScanningViewModel(ManualScanMode scanMode, List<String> scanTargetPaths, Guid requestId)
        {
            ScanMode = scanMode;
            ScanTargetPaths = scanTargetPaths;
            RequestId = requestId;

            ScanNotificationReceiver.ScanNotificationReceived += OnScanNotification;
            StatusReceiver.AgentStatusDataReceived += OnAgentStatusDataReceived;
            Timer.Tick += Timer_Tick;
            // Pause is offered only when this DWORD from the 32-bit LocalMachine registry view
            // equals 1. Any other value leaves IsPauseAvailable false.
            var v1esOption = RegistryUtility.GetRegistryDwordData(
                    Microsoft.Win32.RegistryHive.LocalMachine,
                    Microsoft.Win32.RegistryView.Registry32,
                    @"SOFTWARE\AlmeZo\TMSecurityService\VOM\UiBridge",
                    "V1ESAgent");
            IsPauseAvailable = v1esOption == 1;
        }

        public async Task<bool> StartScan()
        {
            // The receiver doubles as the in-progress flag, so a second call on the same instance
            // returns false without sending a request.
            if (ScanNotificationReceiver.IsStarted())
            {
                _logger.Debug($"Scanning page has already started manual scan.");
                return false;
            }

            // The state is set before the receivers start, so the page shows the scanning layout
            // while the request is pending.
            CurrentState = ManualScanState.Scanning;

            ScanNotificationReceiver.Start();
            Timer.Start();
            StatusReceiver.StartPolling();

            using CancellationTokenSource cts = new CancellationTokenSource(TimeSpan.FromMinutes(_timeoutMin));

            var result = ManualScanRequestResult.Unspecified;
            try
            {
                // Only the start request carries the target paths; stop, pause and resume send an
                // empty list.
                result = await UiBridgeClient.IssueManualScanRequestAsync(ManualScanAction.StartScan, this.RequestId, ScanTargetPaths, cts.Token);
            }
            catch (Exception ex)
            {
                _logger.Error($"Failed to IssueManualScanRequestAsync [{ex.Message}]");

                // The request failed, so everything started above is stopped again and the page
                // goes back to idle.
                CurrentState = ManualScanState.Unknown;
                ScanNotificationReceiver.Stop();
                Timer.Stop();
                StatusReceiver.StopPolling();

                return false;
            }

            // A non-Success reply gets the same rollback as an exception.
            if (result != ManualScanRequestResult.Success)
            {
                _logger.Error($"Failed to IssueManualScanRequestAsync");

                CurrentState = ManualScanState.Unknown;
                ScanNotificationReceiver.Stop();
                Timer.Stop();
                StatusReceiver.StopPolling();

                return false;
            }

            // The shared service is marked as scanning under this RequestId only after the bridge
            // accepts the request.
            var scanStatusService = App.GetService<ScanStatusService>();
            scanStatusService.RequestId = RequestId;
            scanStatusService.IsScanning = true;

            _logger.Debug($"Manual scan was triggered. [{RequestId}]");

            // True only means the scan was accepted; its result arrives later through
            // ScanFinished.
            return true;
        }

        public async Task<bool> StopScan()
        {
            // Stopping is refused in every transitional state and when no scan is active.
            if (CurrentState != ManualScanState.Scanning && CurrentState != ManualScanState.Pause)
            {
                _logger.Error($"Don't allow stop scan from this UI state. [{CurrentState}]");
                return false;
            }

            // Kept so a failed request restores the prior state and its button layout.
            var backupUiState = CurrentState;
            // The Stopping state records whether the scan was running or paused, which keeps the
            // pause button's label unchanged during the stop.
            if (CurrentState == ManualScanState.Scanning)
            {
                CurrentState = ManualScanState.StoppingOnScanning;
            }
            else if (CurrentState == ManualScanState.Pause)
            {
                CurrentState = ManualScanState.StoppingOnPause;
            }
            else
            {
                _logger.Warn($"Unexpected current state to stop scan [{CurrentState}]");
                return false;
            }

            using CancellationTokenSource cts = new CancellationTokenSource(TimeSpan.FromMinutes(_timeoutMin));

            var result = ManualScanRequestResult.Unspecified;
            try
            {
                result = await UiBridgeClient.IssueManualScanRequestAsync(ManualScanAction.StopScan, this.RequestId, new List<string>(), cts.Token);
            }
            catch (Exception ex)
            {
                _logger.Error($"Failed to IssueManualScanRequestAsync [{ex.Message}]");

                CurrentState = backupUiState;

                return false;
            }

            if (result != ManualScanRequestResult.Success)
            {
                _logger.Error($"Failed to stop scan");

                CurrentState = backupUiState;

                return false;
            }

            // On success the state stays Stopping and the timer keeps running. The scan ends only
            // when the bridge's Completed notification arrives.
            _logger.Debug($"Stop manual scan request success.");

            return true;
        }
        /// <summary>
        /// Toggles by state: Scanning pauses and Pause resumes. Any transitional or idle state
        /// returns false without a request.
        /// </summary>
        public async Task<bool> PauseOrResumeScan()
        {
            if (CurrentState == ManualScanState.Scanning)
            {
                return await PauseScan();
            }
            else if (CurrentState == ManualScanState.Pause)
            {
                return await ResumeScan();
            }
            else
            {
                return false;
            }
        }

        private async Task<bool> PauseScan()
        {
            if (CurrentState != ManualScanState.Scanning)
            {
                _logger.Error($"Don't allow pause scan from this UI state. [{CurrentState}]");
                return false;
            }

            var backupUiState = CurrentState;
            // Pausing disables both buttons until the request returns, so a second toggle cannot
            // be sent.
            CurrentState = ManualScanState.Pausing;

            using CancellationTokenSource cts = new CancellationTokenSource(TimeSpan.FromMinutes(_timeoutMin));

            var result = ManualScanRequestResult.Unspecified;
            try
            {
                result = await UiBridgeClient.IssueManualScanRequestAsync(ManualScanAction.PauseProcess, this.RequestId, new List<string>(), cts.Token);
            }
            catch (Exception ex)
            {
                _logger.Error($"Failed to IssueManualScanRequestAsync [{ex.Message}]");

                CurrentState = backupUiState;

                return false;
            }

            if (result != ManualScanRequestResult.Success)
            {
                _logger.Error($"Failed to pause scan");

                CurrentState = backupUiState;

                return false;
            }

            // Stopping the timer freezes ElapsedTime, and in Pause the stale-status check is
            // skipped.
            CurrentState = ManualScanState.Pause;

            var scanStatusService = App.GetService<ScanStatusService>();
            scanStatusService.IsScanPaused = true;
            Timer.Stop();

            return true;
        }

        private async Task<bool> ResumeScan()
        {
            if (CurrentState != ManualScanState.Pause)
            {
                _logger.Error($"Don't allow pause scan from this UI state. [{CurrentState}]");
                return false;
            }

            var backupUiState = CurrentState;
            // The agent may not report while paused, so the stale-status clock restarts here.
            LastAgentStatusReportedTime = DateTime.Now;
            CurrentState = ManualScanState.Resuming;

            using CancellationTokenSource cts = new CancellationTokenSource(TimeSpan.FromMinutes(_timeoutMin));

            var result = ManualScanRequestResult.Unspecified;
            try
            {
                result = await UiBridgeClient.IssueManualScanRequestAsync(ManualScanAction.ResumeProcess, this.RequestId, new List<string>(), cts.Token);
            }
            catch (Exception ex)
            {
                _logger.Error($"Failed to IssueManualScanRequestAsync [{ex.Message}]");

                CurrentState = backupUiState;

                return false;
            }

            if (result != ManualScanRequestResult.Success)
            {
                _logger.Error($"Failed to resume scan");

                CurrentState = backupUiState;

                return false;
            }

            CurrentState = ManualScanState.Scanning;

            var scanStatusService = App.GetService<ScanStatusService>();
            scanStatusService.IsScanPaused = false;
            // Restarting the timer continues ElapsedTime from where the pause froze it.
            Timer.Start();

            return true;
        }

        private void OnScanNotification(ManualScanEvent manualScanEvent)
        {
            // Invoke runs the handler synchronously on the UI thread, so state and bound
            // properties are only touched there. If UiDispatcher is null, the notification is
            // discarded.
            UiDispatcher?.Invoke(() =>
            {
                _logger.Debug("Got ManualScanEvnet: " + manualScanEvent.ToString());

                if (manualScanEvent.TraceId != this.RequestId.ToString())
                {
                    _logger.Info($"TraceId of notification is not match with this RequestId. Ignore this notification. This[{RequestId.ToString()}], Notification[{manualScanEvent.TraceId}]");
                    return;
                }

                var scanStatusService = App.GetService<ScanStatusService>();

                // Completed ends the scan in order. The receivers and timer stop first, then
                // ScanFinished fires with the bridge's result, file count and log path, and only
                // then is the shared service cleared.
                if (manualScanEvent.Status == ManualScanStatus.Completed)
                {
                    _logger.Debug("Got ManualScanStatus.Completed. event. " + manualScanEvent.ToString());

                    this.ScanNotificationReceiver.Stop();
                    this.Timer.Stop();
                    this.StatusReceiver.StopPolling();
                    ScanFinished?.Invoke(this, new ScanFinishedEventArgs(manualScanEvent.Result, manualScanEvent.FileCount, manualScanEvent.LogDbPath, ElapsedTime));

                    scanStatusService.IsScanning = false;
                    scanStatusService.IsScanPaused = false;
                }
                else if (manualScanEvent.Status == ManualScanStatus.Unspecified)
                {
                    _logger.Error("Got unexpected ManualScanStatus.Unspecified status from bridge.");

                    this.ScanNotificationReceiver.Stop();
                    this.Timer.Stop();
                    this.StatusReceiver.StopPolling();
                    // A status that is neither Completed nor a progress update is reported as an
                    // error with zero files and no log path, so HasDetection is false.
                    ScanFinished?.Invoke(this, new ScanFinishedEventArgs(ManualScanResult.Error, 0, "", ElapsedTime));

                    scanStatusService.IsScanning = false;
                    scanStatusService.IsScanPaused = false;
                }
                else
                {
                    // Any other status counts as progress: the current folder is shown and the
                    // service is marked again as scanning under this RequestId.
                    ScanningFolder = manualScanEvent.ScanningPath;

                    scanStatusService.RequestId = RequestId;
                    scanStatusService.IsScanning = true;
                }
            });
        }
        private void Timer_Tick(object? sender, EventArgs e)
        {
            // Elapsed time counts ticks instead of reading a clock, so after 75 ticks it is
            // 00:01:15. The hh part is hours within a day, so 25 hours shows as 01:00:00.
            ElapsedTime = ElapsedTime.Add(TimeSpan.FromSeconds(1));
            var elapsedTimeStr = string.Format(Resources.ScanningTimeElapsed, ElapsedTime.ToString(@"hh\:mm\:ss"));

            UiDispatcher?.Invoke(() =>
            {
                TimeElapsed = elapsedTimeStr;
            });
        }

        private void UpdateViewProperties()
        {
            // Arguments in order: spinner indeterminate, status text, stop enabled, pause button
            // text, pause enabled.
            Action<bool, string, bool, string, bool> set = (isScanSpinnerIndeterminate, scanStatusContent, isStopBtnEnabled, pauseBtnContent, isPauseBtnEnabled) =>
            {
                IsScanSpinnerIndeterminate = isScanSpinnerIndeterminate;
                ScanStatusContent = scanStatusContent;
                IsStopBtnEnabled = isStopBtnEnabled;
                PauseBtnContent = pauseBtnContent;
                IsPauseBtnEnabled = isPauseBtnEnabled;
            };

            switch (CurrentState)
            {
                // Only Scanning and Pause enable the buttons. The pause button reads Resume in
                // Pause, Resuming and StoppingOnPause.
                case ManualScanState.Scanning:
                    set(true, ScanMode == ManualScanMode.FullScan ? Resources.ScanningFullScanning : Resources.ScanningCustomScanning, true, Resources.ScanningPauseButton, true);
                    break;
                case ManualScanState.Pausing:
                    set(true, Resources.ScanningPausing, false, Resources.ScanningPauseButton, false);
                    break;
                // Pause is the only active-scan state with a determinate spinner.
                case ManualScanState.Pause:
                    set(false, Resources.ScanningScanPaused, true, Resources.ScanningResumeButton, true);
                    break;
                case ManualScanState.Resuming:
                    set(true, Resources.ScanningResuming, false, Resources.ScanningResumeButton, false);
                    break;
                case ManualScanState.StoppingOnScanning:
                    set(true, Resources.ScanningStopping, false, Resources.ScanningPauseButton, false);
                    break;
                case ManualScanState.StoppingOnPause:
                    set(true, Resources.ScanningStopping, false, Resources.ScanningResumeButton, false);
                    break;
                // Covers Unknown: the status text is cleared and both buttons are disabled.
                default:
                    set(false, string.Empty, false, Resources.ScanningPauseButton, false);
                    break;
            }
        }

        /// <summary>
        /// Called for each agent status report. A report counts as a sign of life only if it
        /// includes the AMSP or DSAM agent, and the stale check below runs even when statusData is
        /// null.
        /// </summary>
        public void OnAgentStatusDataReceived(Dictionary<AgentId, AgentStatusData> statusData)
        {
            if (statusData != null)
            {
                if (statusData.ContainsKey(AgentId.AMSP) || statusData.ContainsKey(AgentId.DSAM))
                {
                    LastAgentStatusReportedTime = DateTime.Now;
                }
            }

            // For example, if the last report was at time t and a scan is active, any call after t
            // plus 5 minutes triggers the failure. The check is skipped when idle or paused.
            if (IsLastReportedTimeCheckNeeded(CurrentState) && DateTime.Compare(LastAgentStatusReportedTime.AddMinutes(_scanTimeoutMin), DateTime.Now) < 0)
            {
                _logger.Warn($"Agent Status hasn't been reported more than {_scanTimeoutMin} mins. Regard ongoing scan failed.");
                // The synthesized Unspecified event goes through the normal handler, which stops
                // polling and raises ScanFinished with an Error result, zero files and an empty
                // log path.
                OnScanNotification(new ManualScanEvent()
                {
                    TraceId = RequestId.ToString(),
                    Status = ManualScanStatus.Unspecified,
                    Result = ManualScanResult.Error
                });
            }
        }

        /// <summary>
        /// Unknown has no scan to watch, and Pause is skipped because agent reports are not
        /// expected then. Transitional states are still checked.
        /// </summary>
        private bool IsLastReportedTimeCheckNeeded(ManualScanState current)
        {
            return current != ManualScanState.Unknown && current != ManualScanState.Pause;
        }
    }
}
