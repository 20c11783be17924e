using System.Reflection;
using log4net;
using UiBridge;
using Utility;
using Utility.Models;

namespace EvdeVia.Models
{
    /// <summary>
    /// Polls the agent's component info and core info between StartPolling and StopPolling. Events
    /// are raised on the timer thread; subscribers marshal to their UI thread themselves.
    /// </summary>
    public class ComponentInfoReceiver
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        // A poll that hangs would hold up every later one.
        private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(30);

        private readonly ThrottledLogger _throttledLogger = new(_logger, TimeSpan.FromMinutes(10));
        private readonly PollingTimer _pollingTimer;

        // What was raised last in this polling run. The pages append every source they get, so an
        // answer is raised only when it differs from this.
        private List<(ComponentInfoData Info, bool IsEPP)>? _lastSources;
        private CoreInfoData? _lastCoreInfo;

        /// <summary>
        /// Raised once per source of the agent's answer. Null (isEPP false) comes first when the
        /// answer has changed, and alone when the agent cannot be reached: the pages clear then.
        /// </summary>
        public event Action<ComponentInfoData?, bool>? ComponentInfoDataReceived;

        /// <summary>
        /// Null when the agent cannot be reached.
        /// </summary>
        public event Action<CoreInfoData?>? CoreInfoDataReceived;

        public ComponentInfoReceiver()
        {
            _pollingTimer = new PollingTimer(PollAsync);
        }

        public void StartPolling()
        {
            _logger.Debug("StartPolling");
            // The page has cleared what it showed, so this run raises everything again.
            _lastSources = null;
            _lastCoreInfo = null;
            _pollingTimer.Start();
        }

        /// <summary>
        /// A poll still running ends without raising anything.
        /// </summary>
        public void StopPolling()
        {
            _logger.Debug("StopPolling");
            _pollingTimer.Stop();
        }

        private async Task PollAsync(CancellationToken ct)
        {
            using var timeout = CancellationTokenSource.CreateLinkedTokenSource(ct);
            timeout.CancelAfter(RequestTimeout);

            var sources = await PollingTimer.RequestOrNullAsync(() => UiBridgeClient.GetComponentInfoAsync(timeout.Token),
                                                                _throttledLogger, nameof(UiBridgeClient.GetComponentInfoAsync));
            if (ct.IsCancellationRequested)
            {
                return;
            }
            bool unchanged = sources == null ? _lastSources == null : _lastSources != null && sources.SequenceEqual(_lastSources);
            if (!unchanged)
            {
                _lastSources = sources;
                // The null clears the pages, the agent GUID and business ID with the rest.
                _lastCoreInfo = null;
                ComponentInfoDataReceived?.Invoke(null, false);
                foreach (var (info, isEPP) in sources ?? [])
                {
                    ComponentInfoDataReceived?.Invoke(info, isEPP);
                }
            }

            var coreInfoData = await PollingTimer.RequestOrNullAsync(() => UiBridgeClient.GetCoreInfoAsync(timeout.Token),
                                                                     _throttledLogger, nameof(UiBridgeClient.GetCoreInfoAsync));
            if (ct.IsCancellationRequested)
            {
                return;
            }
            if (!Equals(coreInfoData, _lastCoreInfo))
            {
                _lastCoreInfo = coreInfoData;
                CoreInfoDataReceived?.Invoke(coreInfoData);
            }
        }
    }
}
