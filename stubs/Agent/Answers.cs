// Stand-in for the endpoint agent service, not the agent: answers each UiBridge request from
// the state file, which it reads again on each request.
using Google.Protobuf;
using Google.Protobuf.Collections;
using UiBridge;

namespace AgentStandIn;

internal sealed class Answers(string statePath)
{
    private static readonly JsonFormatter _formatter = new(JsonFormatter.Settings.Default.WithIndentation());
    // Only this process writes the file (schedule-scan delays); readers must not see half of it.
    private readonly object _stateLock = new();

    public AgentState LoadState()
    {
        lock (_stateLock)
        {
            return JsonParser.Default.Parse<AgentState>(File.ReadAllText(statePath));
        }
    }

    public UiBridgeResponse Answer(UiBridgeRequest request)
    {
        var state = LoadState();
        switch (request.CallCase)
        {
            case UiBridgeRequest.CallOneofCase.AgentStatus:
                var statuses = new AgentStatusMap();
                CopyByAgentId(state.AgentStatuses, statuses.Statuses);
                // The stand-in's own runs show on every agent's status, over what the file says.
                foreach (var status in statuses.Statuses.Values.Select(data => data.Status).OfType<AgentStatusData.Types.StatusInfo>())
                {
                    status.IsScanning |= ManualScan.IsRunning;
                    status.IsUpdating |= UpdateRun.IsRunning;
                }
                return new() { AgentStatus = statuses };
            case UiBridgeRequest.CallOneofCase.ModuleStatus:
                var modules = new ModuleStatusMap();
                CopyByAgentId(state.ModuleStatuses, modules.Statuses);
                return new() { ModuleStatus = modules };
            case UiBridgeRequest.CallOneofCase.ComponentInfo:
                return new() { ComponentInfo = new ComponentInfoList { Sources = { state.ComponentInfos } } };
            case UiBridgeRequest.CallOneofCase.CoreInfo:
                return new() { CoreInfo = state.CoreInfo ?? new CoreInfoData() };
            case UiBridgeRequest.CallOneofCase.UnloadAgent:
                // Any other value than OK is the tray's error path.
                bool tokenOk = state.AccessToken.Length > 0 && request.UnloadAgent.AccessToken == state.AccessToken;
                Program.Log($"UnloadAgent: token {(tokenOk ? "accepted (nothing is unloaded)" : "refused")}");
                if (tokenOk)
                {
                    // An unloaded agent tells every UI to stop; the tray ends on it.
                    Program.Broadcast(new Notification { Id = NotificationId.Stop });
                }
                return new() { UnloadAgent = tokenOk ? UnloadRequestResult.OK : UnloadRequestResult.Unspecified };
            case UiBridgeRequest.CallOneofCase.ScheduleScan:
                return new() { ScheduleScan = DelayScheduledScan(request.ScheduleScan.DelayMinutes) };
            case UiBridgeRequest.CallOneofCase.StartTray:
                Program.Log($"StartTray: openConsole={request.StartTray.OpenConsole} (nothing is started)");
                return new()
                {
                    StartTray = new StartTrayResult
                    {
                        StartTrayRequestResult = StartTrayRequestResult.OK,
                        OpenConsoleRequestResult = request.StartTray.OpenConsole ? OpenConsoleRequestResult.OK : OpenConsoleRequestResult.Unknown,
                    }
                };
            case UiBridgeRequest.CallOneofCase.OpenConsole:
                Program.Log($"OpenConsole: {JsonFormatter.Default.Format(request.OpenConsole)} (nothing is opened)");
                DetectionLogExport.ShowInConsole(request.OpenConsole);
                return new() { OpenConsole = OpenConsoleRequestResult.Success };
            case UiBridgeRequest.CallOneofCase.RestartOs:
                Program.Log($"RestartOS: reason {(RestartRequestReason)request.RestartOs.Reason} (nothing is restarted)");
                return new() { RestartOs = true };
            case UiBridgeRequest.CallOneofCase.ManualScan:
                return new() { ManualScan = ManualScan.Handle(request.ManualScan, state) };
            case UiBridgeRequest.CallOneofCase.UpdateNow:
                return new() { UpdateNow = UpdateRun.Run(request.UpdateNow.RequestId, state.UpdateNowDuration?.ToTimeSpan() ?? TimeSpan.Zero, state.UpdateNowResult) };
            case UiBridgeRequest.CallOneofCase.StopUpdateNow:
                return new() { StopUpdateNow = UpdateRun.Stop(request.StopUpdateNow.RequestId) };
            case UiBridgeRequest.CallOneofCase.DetectionLogs:
                return new() { DetectionLogs = DetectionLogExport.Export(request.DetectionLogs, state) };
            default:
                // An empty answer: the client reports that it does not match its call.
                Program.Log($"Unknown request: {request.CallCase}");
                return new();
        }
    }

    /// <summary>
    /// Moves the next scan time by the delay and writes the state back, so that the move can be
    /// seen in the file.
    /// </summary>
    private ScheduleScanRequestResult DelayScheduledScan(int delayMinutes)
    {
        if (delayMinutes <= 0)
        {
            return ScheduleScanRequestResult.Failed;
        }
        lock (_stateLock)
        {
            var state = LoadState();
            state.ScheduledScan ??= new ScheduleScanEvent();
            state.ScheduledScan.NextScanTime += delayMinutes * 60L;
            File.WriteAllText(statePath, _formatter.Format(state));
            Program.Log($"ScheduleScan: delayed {delayMinutes} min, next scan {DateTimeOffset.FromUnixTimeSeconds(state.ScheduledScan.NextScanTime):u}");
        }
        return ScheduleScanRequestResult.Ok;
    }

    // State keys are AgentId names (or numbers); on the wire they are numbers.
    private static void CopyByAgentId<T>(MapField<string, T> from, MapField<int, T> to)
    {
        foreach (var (key, value) in from)
        {
            if (Enum.TryParse<AgentId>(key, out var id))
            {
                to[(int)id] = value;
            }
            else
            {
                Program.Log($"State: unknown AgentId {key}");
            }
        }
    }
}
