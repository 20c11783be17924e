using log4net;

namespace Utility
{
    /// <summary>
    /// Logs a line at most once per interval for each key, for lines written on every status poll.
    /// The message is built only when it is written.
    /// </summary>
    public class ThrottledLogger
    {
        private readonly ILog _logger;
        private readonly TimeSpan _interval;
        // Key -> Environment.TickCount64 of its last line; ticks do not jump with the clock.
        private readonly Dictionary<string, long> _lastLogged = new();
        private readonly object _lock = new();

        public ThrottledLogger(ILog logger, TimeSpan interval)
        {
            _logger = logger;
            _interval = interval;
        }

        public void Info(Func<string> messageFactory, string key)
        {
            if (_logger.IsInfoEnabled && IsDue(key))
            {
                _logger.Info(messageFactory());
            }
        }

        public void Debug(Func<string> messageFactory, string key)
        {
            if (_logger.IsDebugEnabled && IsDue(key))
            {
                _logger.Debug(messageFactory());
            }
        }

        // Callers log from the UI thread and from the pollers' timer threads.
        private bool IsDue(string key)
        {
            lock (_lock)
            {
                long now = Environment.TickCount64;
                if (_lastLogged.TryGetValue(key, out long last) && now - last < (long)_interval.TotalMilliseconds)
                {
                    return false;
                }
                _lastLogged[key] = now;
                return true;
            }
        }
    }
}
