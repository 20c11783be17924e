// Stand-in for the endpoint agent service, not the agent: the update-now run. Nothing is
// updated; the run only waits, so that the console shows its updating page and can stop it.
using UiBridge;

namespace AgentStandIn;

internal static class UpdateRun
{
    private static readonly object _lock = new();
    private static (string RequestId, CancellationTokenSource Stop)? _current;

    // Reported as isUpdating in the agent-status answer.
    public static bool IsRunning
    {
        get { lock (_lock) { return _current != null; } }
    }

    /// <summary>
    /// Blocks the answering thread until the run ends: after the duration with the given result,
    /// or at once with UpdateAndScanStopped when Stop names it. One run at a time.
    /// </summary>
    public static UpdateNowResult Run(string requestId, TimeSpan duration, UpdateNowResult result)
    {
        if (result is UpdateNowResult.UpdateRequestDeclined or UpdateNowResult.ScanRequestDeclined)
        {
            Program.Log($"UpdateNow {requestId}: {result}");
            return result;
        }
        using var stop = new CancellationTokenSource();
        lock (_lock)
        {
            if (_current != null)
            {
                Program.Log($"UpdateNow {requestId}: declined, {_current.Value.RequestId} runs");
                return UpdateNowResult.UpdateRequestDeclined;
            }
            _current = (requestId, stop);
        }
        Program.Log($"UpdateNow {requestId}: runs for {duration}");
        bool stopped = stop.Token.WaitHandle.WaitOne(duration);
        lock (_lock)
        {
            _current = null;
        }
        var answer = stopped ? UpdateNowResult.UpdateAndScanStopped : result;
        Program.Log($"UpdateNow {requestId}: {answer}");
        return answer;
    }

    /// <summary>
    /// False when no run of this request id is going.
    /// </summary>
    public static bool Stop(string requestId)
    {
        lock (_lock)
        {
            if (_current is not { } run || run.RequestId != requestId)
            {
                Program.Log($"StopUpdateNow {requestId}: no such run");
                return false;
            }
            run.Stop.Cancel();
            Program.Log($"StopUpdateNow {requestId}: stopping");
            return true;
        }
    }
}
