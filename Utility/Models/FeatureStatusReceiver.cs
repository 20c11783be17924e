using System.Reflection;
using log4net;
using UiBridge;

namespace Utility.Models
{
    /// <summary>
    /// Polls the agents' module (feature) status between StartPolling and StopPolling. Events are
    /// raised on the timer thread.
    /// </summary>
    public class FeatureStatusReceiver
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(30);

        private readonly PollingTimer _pollingTimer;
        private readonly ThrottledLogger _throttledLogger = new(_logger, TimeSpan.FromMinutes(10));

        /// <summary>
        /// Never null: subscribers iterate it as it is. An empty list when the agent cannot be
        /// reached, which resets their rows and flags.
        /// </summary>
        public event Action<List<KeyValuePair<AgentId, List<ModuleStatusData.Types.Item>>>>? ModuleStatusDataReceived;

        /// <summary>
        /// Null when the agent cannot be reached.
        /// </summary>
        public event Action<CoreInfoData?>? CoreInfoDataReceived;

        public FeatureStatusReceiver()
        {
            _pollingTimer = new PollingTimer(PollAsync);
        }

        public void StartPolling()
        {
            _logger.Debug("StartPolling");
            _pollingTimer.Start();
        }

        public void StopPolling()
        {
            _logger.Debug("StopPolling");
            _pollingTimer.Stop();
        }

        private async Task PollAsync(CancellationToken ct)
        {
            using var timeout = CancellationTokenSource.CreateLinkedTokenSource(ct);
            timeout.CancelAfter(RequestTimeout);

            var dataList = await PollingTimer.RequestOrNullAsync(() => UiBridgeClient.GetModuleStatusAsync(timeout.Token),
                                                                 _throttledLogger, nameof(UiBridgeClient.GetModuleStatusAsync)) ?? [];
            if (ct.IsCancellationRequested)
            {
                return;
            }
            ModuleStatusDataReceived?.Invoke(dataList);

            // The tray and the manual scan page listen to the modules only.
            if (CoreInfoDataReceived == null)
            {
                return;
            }
            var coreInfoData = await PollingTimer.RequestOrNullAsync(() => UiBridgeClient.GetCoreInfoAsync(timeout.Token),
                                                                     _throttledLogger, nameof(UiBridgeClient.GetCoreInfoAsync));
            if (ct.IsCancellationRequested)
            {
                return;
            }
            CoreInfoDataReceived?.Invoke(coreInfoData);
        }
    }
}
