using System.IO.Pipes;
using System.Reflection;
using log4net;
using UiBridge;

namespace Utility
{
    /// <summary>
    /// Client side of the agent's notification pipe. A background loop connects, lets the
    /// verifier check the server, raises OnNotify for each Notification read (on that loop's
    /// thread) and connects again when the agent goes away.
    /// </summary>
    public class UiBridgeNotifyRecvClient
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static readonly TimeSpan RetryDelay = TimeSpan.FromSeconds(1);
        private const int ConnectTimeoutMilliseconds = 500;
        // Stop waits this long at most: a handler blocked on the UI thread must not hang App.OnExit.
        private static readonly TimeSpan StopTimeout = TimeSpan.FromSeconds(3);

        private readonly Func<string> _pipeNameProvider;
        private readonly Func<NamedPipeClientStream, bool> _serverVerifier;
        private readonly object _lock = new();
        private CancellationTokenSource? _cts;
        private Task? _loop;

        public event Action<Notification>? OnNotify;

        public UiBridgeNotifyRecvClient(Func<string> pipeNameProvider, Func<NamedPipeClientStream, bool> serverVerifier)
        {
            _pipeNameProvider = pipeNameProvider;
            _serverVerifier = serverVerifier;
        }

        public void Start()
        {
            lock (_lock)
            {
                if (_cts != null)
                {
                    return;
                }
                _logger.Debug("[Enter] Start");
                _cts = new CancellationTokenSource();
                var token = _cts.Token;
                _loop = Task.Run(() => ReceiveLoopAsync(token));
            }
        }

        public void Stop()
        {
            CancellationTokenSource? cts;
            Task? loop;
            lock (_lock)
            {
                (cts, loop, _cts, _loop) = (_cts, _loop, null, null);
            }
            if (cts == null)
            {
                return;
            }
            cts.Cancel();
            try
            {
                loop?.Wait(StopTimeout);
            }
            catch (Exception ex)
            {
                _logger.Error($"Exception in UiBridgeNotifyRecvClient.Stop: [{ex.Message}]");
            }
            cts.Dispose();
            _logger.Debug("[Leave] Stop");
        }

        private async Task ReceiveLoopAsync(CancellationToken ct)
        {
            while (!ct.IsCancellationRequested)
            {
                try
                {
                    using var pipe = new NamedPipeClientStream(".", _pipeNameProvider(), PipeDirection.In, PipeOptions.Asynchronous);
                    // Short attempts: on Linux a connect attempt holds a pool thread while it retries.
                    await pipe.ConnectAsync(ConnectTimeoutMilliseconds, ct);
                    if (!_serverVerifier(pipe))
                    {
                        _logger.Error("Notification pipe server refused by the verifier");
                    }
                    else
                    {
                        _logger.Info("Connected to the notification pipe");
                        await ReadNotificationsAsync(pipe, ct);
                    }
                }
                catch (OperationCanceledException) when (ct.IsCancellationRequested)
                {
                    break;
                }
                catch (TimeoutException)
                {
                    // No agent yet: tried again each second without filling the log.
                }
                catch (Exception ex)
                {
                    // The agent went away or restarted: connect again after the delay.
                    _logger.Info($"Notification pipe closed: [{ex.Message}]");
                }

                try
                {
                    await Task.Delay(RetryDelay, ct);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
            }
            _logger.Debug("[Leave] ReceiveLoopAsync");
        }

        private async Task ReadNotificationsAsync(NamedPipeClientStream pipe, CancellationToken ct)
        {
            while (true)
            {
                // A closed pipe ends the read with an exception, Stop with OperationCanceledException.
                var notification = await UiBridgeUtility.ReadDelimitedAsync(pipe, Notification.Parser, ct);
                _logger.Debug($"Notification received: [{notification.Id}]");
                try
                {
                    OnNotify?.Invoke(notification);
                }
                catch (Exception ex)
                {
                    // A failing handler must not drop the connection.
                    _logger.Error($"Exception in OnNotify handler: [{ex.Message}]");
                }
            }
        }
    }
}
