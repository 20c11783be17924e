using System.Reflection;
using log4net;
using UiBridge;

namespace Utility.Models
{
    /// <summary>
    /// Polls the agent's status between StartPolling and StopPolling. Events are raised on the
    /// timer thread; subscribers marshal to their UI thread themselves.
    /// </summary>
    public class AgentStatusReceiver
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        // A poll that hangs would hold up every later one.
        private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(30);

        private readonly RequestBy _requestBy;
        private readonly PollingTimer _pollingTimer;
        // The agent may stay away for hours; one line per ten minutes says so.
        private readonly ThrottledLogger _throttledLogger = new(_logger, TimeSpan.FromMinutes(10));

        /// <summary>
        /// Null when the agent cannot be reached.
        /// </summary>
        public event Action<Dictionary<AgentId, AgentStatusData>?>? AgentStatusDataReceived;

        /// <summary>
        /// Null when the agent cannot be reached.
        /// </summary>
        public event Action<CoreInfoData?>? CoreInfoDataReceived;

        public AgentStatusReceiver(RequestBy requestBy)
        {
            _requestBy = requestBy;
            _pollingTimer = new PollingTimer(PollAsync);
        }

        public void StartPolling()
        {
            _logger.Debug($"StartPolling: {_requestBy}");
            _pollingTimer.Start();
        }

        public void StopPolling()
        {
            _logger.Debug($"StopPolling: {_requestBy}");
            _pollingTimer.Stop();
        }

        private async Task PollAsync(CancellationToken ct)
        {
            using var timeout = CancellationTokenSource.CreateLinkedTokenSource(ct);
            timeout.CancelAfter(RequestTimeout);

            var statusDataMap = await PollingTimer.RequestOrNullAsync(() => UiBridgeClient.GetAgentStatusAsync(_requestBy, timeout.Token),
                                                                      _throttledLogger, nameof(UiBridgeClient.GetAgentStatusAsync));
            if (ct.IsCancellationRequested)
            {
                return;
            }
            AgentStatusDataReceived?.Invoke(statusDataMap);

            // Only the console's status page listens; the tray does not ask for the core info.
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
