/*
 * Reduces an agent status map to one tray icon state. The receiver's event calls OnDataReceived,
 * which sets Status on the calling thread and raises PropertyChanged. Isolation reported by the
 * sensor outranks connector state, and without a connector entry the agent counts as not ready.
 */
using System.ComponentModel;
using System.Reflection;
using Utility.Models;
using log4net;
using UiBridge;

namespace EvdeViaTray.ViewModels
{
    public class TrayIconViewModel : INotifyPropertyChanged
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);
        private UiBridge.AgentStatus _status;

        public event PropertyChangedEventHandler? PropertyChanged;

        public UiBridge.AgentStatus Status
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

        public AgentStatusReceiver Receiver { get; } = new AgentStatusReceiver(UiBridge.RequestBy.TrayIcon);

        /// <summary>
        /// The starting status goes straight to the field, so no change notification is raised
        /// until data arrives.
        /// </summary>
        public TrayIconViewModel(UiBridge.AgentStatus status)
        {
            _status = status;
            Receiver.AgentStatusDataReceived += OnDataReceived;
        }

        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void OnDataReceived(Dictionary<AgentId, AgentStatusData> statusDataMap)
        {
            Status = DetermineAgentStatusForView(statusDataMap);
        }

        private static UiBridge.AgentStatus DetermineAgentStatusForView(Dictionary<AgentId, AgentStatusData> statusDataMap)
        {
            // A null map means no data yet, so the icon shows NotReady.
            if (statusDataMap == null)
            {
                return UiBridge.AgentStatus.NotReady;
            }

            bool isIsolated = false;
            // Stays null until a Connector entry is seen, which separates a missing connector from
            // an offline one.
            bool? isConnectorOnline = null;

            foreach (var statusData in statusDataMap)
            {
                switch (statusData.Key)
                {
                    case AgentId.Sensor:
                        isIsolated = statusData.Value.Status.IsIsolated;
                        break;
                    case AgentId.Connector:
                        isConnectorOnline = !statusData.Value.Status.IsOffline;
                        break;
                }
            }

            // Isolation wins over connectivity, e.g. a Sensor reporting isolation with the
            // Connector online still gives Isolated.
            if (isIsolated)
            {
                return UiBridge.AgentStatus.Isolated;
            }

            if (!isConnectorOnline.HasValue)
            {
                return UiBridge.AgentStatus.NotReady;
            }

            // An online connector gives Normal, and an offline one gives Abnormal.
            if (isConnectorOnline.Value)
            {
                return UiBridge.AgentStatus.Normal;
            }
            else
            {
                return UiBridge.AgentStatus.Abnormal;
            }
        }
    }
}
