using System.Reflection;
using log4net;

namespace Utility.Models
{
    /// <summary>
    /// Runs a poll at once and then a few seconds after each poll has ended, so polls never overlap.
    /// The poll runs on a thread-pool (timer) thread.
    /// </summary>
    public sealed class PollingTimer
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static readonly TimeSpan Interval = TimeSpan.FromSeconds(3);

        private readonly Func<CancellationToken, Task> _poll;
        private readonly object _lock = new();
        private Timer? _timer;
        private CancellationTokenSource? _cts;

        public PollingTimer(Func<CancellationToken, Task> poll)
        {
            _poll = poll;
        }

        /// <summary>
        /// A second Start without Stop keeps the running timer.
        /// </summary>
        public void Start()
        {
            lock (_lock)
            {
                if (_timer != null)
                {
                    return;
                }
                var cts = new CancellationTokenSource();
                _cts = cts;
                // Created stopped and then armed, so the first tick finds _timer set.
                _timer = new Timer(_ => OnTick(cts.Token), null, Timeout.Infinite, Timeout.Infinite);
                _timer.Change(TimeSpan.Zero, Timeout.InfiniteTimeSpan);
            }
        }

        /// <summary>
        /// A poll still running ends without raising anything: the pollers check the token before
        /// they raise.
        /// </summary>
        public void Stop()
        {
            lock (_lock)
            {
                _cts?.Cancel();
                _cts = null;
                _timer?.Dispose();
                _timer = null;
            }
        }

        /// <summary>
        /// The agent's answer, or null when it cannot be reached; a failing call is logged at most
        /// once per interval of the poller's throttled logger.
        /// </summary>
        public static async Task<T?> RequestOrNullAsync<T>(Func<Task<T>> request, ThrottledLogger logger, string name)
            where T : class
        {
            try
            {
                return await request();
            }
            catch (Exception ex)
            {
                logger.Info(() => $"{name} failed: [{ex.Message}]", name);
                return null;
            }
        }

        private async void OnTick(CancellationToken ct)
        {
            try
            {
                await _poll(ct);
            }
            catch (Exception ex)
            {
                // A failing subscriber must not end the process from a timer thread.
                _logger.Error($"Exception in poll: [{ex}]");
            }

            lock (_lock)
            {
                // After Stop the timer is gone, or is a new one that Start has armed itself.
                if (!ct.IsCancellationRequested)
                {
                    _timer?.Change(Interval, Timeout.InfiniteTimeSpan);
                }
            }
        }
    }
}
