// Stand-in for the endpoint agent service, not the agent: detection logs for the console's
// Detection Logs page, asked for by the console itself or, through "open console", by the tray.
using System.Diagnostics;
using UiBridge;

namespace AgentStandIn;

internal static class DetectionLogExport
{
    /// <summary>
    /// Writes the state's entries of the type into a new file and sends its path with the
    /// request's trace id.
    /// </summary>
    public static DetectionLogRequestResult Export(DetectionLogsRequest request, AgentState state)
    {
        string logDbPath;
        try
        {
            logDbPath = DetectionLogFile.WriteLogs(state, request.Type);
        }
        catch (Exception ex)
        {
            Program.Log($"DetectionLogs {request.Type}: {ex.Message}");
            return DetectionLogRequestResult.Failure;
        }
        Program.Log($"DetectionLogs {request.Type} [{request.TraceId}]: {logDbPath}");
        Program.Broadcast(new Notification
        {
            Id = NotificationId.DetectionLog,
            Event = new() { DetectionLog = new DetectionLogEvent { TraceId = request.TraceId, LogDbPath = logDbPath } },
        });
        return DetectionLogRequestResult.Success;
    }

    /// <summary>
    /// "Open console" with a log filter (the tray's "check detail") asks the console of the
    /// caller's session to show that type's logs.
    /// </summary>
    public static void ShowInConsole(OpenConsoleParam openConsole)
    {
        if (openConsole.Action != OpenConsoleAction.OpenAgentConsole || openConsole.Param?.LogFilter == null)
        {
            return;
        }
        Program.Broadcast(new Notification
        {
            Id = NotificationId.ShowDetectionLog,
            Event = new()
            {
                ShowDetectionLog = new ShowDetectionLogRequest
                {
                    // The stand-in runs in the user's session, so its own is the caller's.
                    LogonSessionId = Process.GetCurrentProcess().SessionId,
                    LogFilter = openConsole.Param.LogFilter,
                    TraceId = Guid.NewGuid().ToString(),
                },
            },
        });
    }
}
