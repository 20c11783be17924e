/*
 * Keeps the tray icon's protection state in bindable properties fed by two receivers. Agent status
 * maps arrive through OnDataReceived, which runs its work on UiDispatcher and derives overall
 * status, update and scan activity, and whether updates are available. Module status lists arrive
 * through OnModuleStatusDataReceived, which sets the anti-malware and scanner flags directly on
 * the calling thread. Every property setter raises PropertyChanged on each assignment, even when
 * the value is unchanged.
 */
using System.ComponentModel;
using System.Reflection;
using Utility;
using Utility.Models;
using EvdeViaTray.L10N;
using UiBridge;
using log4net;

namespace EvdeViaTray.ViewModels
{
    public class TrayIconOptInViewModel : INotifyPropertyChanged
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);

        /// <summary>
        /// Used only for the anti-malware log line, and created in the constructor with a 10-minute
        /// interval.
        /// </summary>
        private readonly ThrottledLogger _throttledLogger;

        private OverallProtectionStatus.Status _status;

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Must be set before agent status arrives; while it is null, OnDataReceived skips all of
        /// its work, including the reset for a null map.
        /// </summary>
        public System.Windows.Threading.Dispatcher? UiDispatcher { get; set; }

        public OverallProtectionStatus.Status Status
        {
            get
            {
                return _status;
            }

            private set
            {
                _status = value;
                NotifyPropertyChanged(nameof(Status));
            }
        }

        /// <summary>
        /// Each instance creates its own receivers, and the constructor subscribes to their events.
        /// </summary>
        public AgentStatusReceiver Receiver { get; } = new AgentStatusReceiver(UiBridge.RequestBy.TrayIcon);

        public FeatureStatusReceiver FeatureStatusReceiver { get; } = new FeatureStatusReceiver();

        private bool _isScanning;
        public bool IsScanning
        {
            get
            {
                return _isScanning;
            }
            set
            {
                _isScanning = value;
                NotifyPropertyChanged(nameof(IsScanning));
            }
        }

        private bool _isUpdating;
        public bool IsUpdating
        {
            get
            {
                return _isUpdating;
            }
            set
            {
                _isUpdating = value;
                NotifyPropertyChanged(nameof(IsUpdating));
            }
        }

        private bool _isAMEnabled;
        public bool IsAMEnabled
        {
            get
            {
                return _isAMEnabled;
            }
            set
            {
                _isAMEnabled = value;
                NotifyPropertyChanged(nameof(IsAMEnabled));
            }
        }

        private bool _isUpdateEnabled;
        public bool IsUpdateEnabled
        {
            get
            {
                return _isUpdateEnabled;
            }
            set
            {
                _isUpdateEnabled = value;
                NotifyPropertyChanged(nameof(IsUpdateEnabled));
            }
        }

        private bool _isScannerRunning;
        public bool IsScannerRunning
        {
            get
            {
                return _isScannerRunning;
            }
            set
            {
                _isScannerRunning = value;
                NotifyPropertyChanged(nameof(IsScannerRunning));
            }
        }

        /// <summary>
        /// The initial status is written to the field, so no PropertyChanged is raised for it.
        /// </summary>
        public TrayIconOptInViewModel(OverallProtectionStatus.Status status)
        {
            _status = status;
            Receiver.AgentStatusDataReceived += OnDataReceived;

            FeatureStatusReceiver.ModuleStatusDataReceived += OnModuleStatusDataReceived;

            _throttledLogger = new ThrottledLogger(_logger, TimeSpan.FromMinutes(10));
        }

        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void OnDataReceived(Dictionary<AgentId, AgentStatusData> statusDataMap)
        {

            // Invoke runs the lambda synchronously on the dispatcher thread, so the receiver's
            // thread waits until the properties are set.
            UiDispatcher?.Invoke(new Action(() =>
            {
                // IsAMEnabled and IsScannerRunning are reset here, although in the non-null path
                // only the module status handler sets them.
                if (statusDataMap == null)
                {
                    _logger.Info("AgentStatusData is empty.");
                    // Initialize values when no status data is passed.
                    Status = OverallProtectionStatus.Status.Unknown;
                    IsUpdating = false;
                    IsScanning = false;
                    IsAMEnabled = false;
                    IsScannerRunning = false;
                    IsUpdateEnabled = false;
                    return;
                }

                Status = OverallProtectionStatus.GetOverallProtectionStatus(statusDataMap);
                IsUpdating = GetUpdatingStatus(statusDataMap);
                IsScanning = GetScanningStatus(statusDataMap);
                // Updates count as enabled only when the admin module and at least one of Agent or
                // Core report, e.g. AdminModule plus Core gives true, while Core alone gives
                // false.
                IsUpdateEnabled = (statusDataMap.Keys.Contains(AgentId.AdminModule) &&
                                (statusDataMap.Keys.Contains(AgentId.Agent) || statusDataMap.Keys.Contains(AgentId.Core)));
            }));
        }

        private static bool GetUpdatingStatus(Dictionary<AgentId, AgentStatusData> statusDataMap)
        {
            // Returns true as soon as any entry with a non-null Status reports updating; an empty
            // map gives false.
            foreach (var statusData in statusDataMap)
            {
                if (statusData.Value.Status != null &&
                    statusData.Value.Status.IsUpdating)
                {
                    return true;
                }
            }

            return false;
        }

        private static bool GetScanningStatus(Dictionary<AgentId, AgentStatusData> statusDataMap)
        {
            // Same scan as GetUpdatingStatus, applied to the scanning flag.
            foreach (var statusData in statusDataMap)
            {
                if (statusData.Value.Status != null &&
                    statusData.Value.Status.IsScanning)
                {
                    return true;
                }
            }

            return false;
        }

        private void OnModuleStatusDataReceived(List<KeyValuePair<AgentId, List<ModuleStatusData.Types.Item>>> dataList)
        {
            // Cleared first, so a list without Agent or Core entries leaves the scanner marked as
            // not running.
            IsScannerRunning = false;
            foreach (var data in dataList)
            {
                switch (data.Key)
                {
                    case AgentId.Agent:
                    case AgentId.Core:
                        // Anti-malware counts as enabled only when its module reports
                        // AlreadyRunning; if both Agent and Core are in the list, the later entry
                        // decides.
                        IsAMEnabled = data.Value.Any(item => item.Id == ModuleId.AntiMalware && item.Status == ModuleStatus.AlreadyRunning);
                        IsScannerRunning = true;
                        _throttledLogger.Info(() => $"Anti-Malware setting on policy: {IsAMEnabled}", "OnModuleStatusDataReceived");
                        break;
                }
            }
        }
    }
}
