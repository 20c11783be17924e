// Stand-in for the endpoint agent service, not the agent: the manual scan. It walks the paths it
// is given for real and counts the files, but scans none: a file whose name matches a threat
// pattern of the state is logged as a detection and left as it is.
using System.IO.Enumeration;
using UiBridge;

namespace AgentStandIn;

internal static class ManualScan
{
    // The console starts listening for this scan's events when it sends the request; its
    // connection to the notification pipe takes up to about a second.
    private static readonly TimeSpan StartDelay = TimeSpan.FromSeconds(2);
    private static readonly TimeSpan ProgressInterval = TimeSpan.FromMilliseconds(250);

    private static readonly object _lock = new();
    private static Run? _current;

    // Reported as isScanning in the agent-status answer.
    public static bool IsRunning
    {
        get { lock (_lock) { return _current != null; } }
    }

    private sealed class Run(string requestId)
    {
        public string RequestId { get; } = requestId;
        public CancellationTokenSource Stop { get; } = new();
        // Reset while paused.
        public ManualResetEventSlim Resumed { get; } = new(true);
    }

    /// <summary>
    /// Start answers at once and the scan goes on in the background; stop, pause and resume
    /// answer Success only for the running scan's request id.
    /// </summary>
    public static ManualScanRequestResult Handle(ManualScanRequest request, AgentState state)
    {
        lock (_lock)
        {
            if (request.Action == ManualScanAction.StartScan)
            {
                if (_current != null)
                {
                    // The console shows this result as "a scan is already running".
                    Program.Log($"ManualScan {request.RequestId}: {_current.RequestId} runs");
                    Task.Run(() =>
                    {
                        Thread.Sleep(StartDelay);
                        Send(request.RequestId, ManualScanStatus.Completed, ManualScanResult.ScanAlreadyRunning, 0, "", "");
                    });
                    return ManualScanRequestResult.Success;
                }
                var run = new Run(request.RequestId);
                _current = run;
                var paths = request.TargetPaths.Count > 0 ? request.TargetPaths.ToList() : [state.FullScanRoot];
                Task.Factory.StartNew(() => Walk(run, paths, state), TaskCreationOptions.LongRunning);
                return ManualScanRequestResult.Success;
            }
            if (_current == null || _current.RequestId != request.RequestId)
            {
                Program.Log($"ManualScan {request.Action} {request.RequestId}: no such scan");
                return ManualScanRequestResult.Unspecified;
            }
            Program.Log($"ManualScan {request.Action} {request.RequestId}");
            switch (request.Action)
            {
                case ManualScanAction.PauseProcess:
                    _current.Resumed.Reset();
                    break;
                case ManualScanAction.ResumeProcess:
                    _current.Resumed.Set();
                    break;
                // A console closed while its scan was paused will not resume it.
                case ManualScanAction.StopScan:
                case ManualScanAction.NotifyScanCanceled:
                    _current.Stop.Cancel();
                    break;
                default:
                    return ManualScanRequestResult.Unspecified;
            }
            return ManualScanRequestResult.Success;
        }
    }

    private static void Walk(Run run, List<string> paths, AgentState state)
    {
        Program.Log($"ManualScan {run.RequestId}: walks {string.Join(", ", paths)}");
        var timePerFile = state.ScanTimePerFile?.ToTimeSpan() ?? TimeSpan.Zero;
        var detections = new List<(ThreatPattern Threat, string Path)>();
        int fileCount = 0;
        var result = ManualScanResult.SuccessScanCompleted;
        try
        {
            run.Stop.Token.WaitHandle.WaitOne(StartDelay);
            var lastProgress = DateTime.MinValue;
            foreach (var file in paths.SelectMany(EnumerateFiles))
            {
                // Throws OperationCanceledException when stopped, paused or not.
                run.Resumed.Wait(run.Stop.Token);
                run.Stop.Token.ThrowIfCancellationRequested();
                fileCount++;
                var threat = state.ThreatPatterns.FirstOrDefault(t => FileSystemName.MatchesSimpleExpression(t.Pattern, Path.GetFileName(file)));
                if (threat != null)
                {
                    detections.Add((threat, file));
                }
                if (DateTime.UtcNow - lastProgress >= ProgressInterval)
                {
                    lastProgress = DateTime.UtcNow;
                    Send(run.RequestId, ManualScanStatus.Scanning, ManualScanResult.Unspecified, fileCount, "", Path.GetDirectoryName(file) ?? "");
                }
                run.Stop.Token.WaitHandle.WaitOne(timePerFile);
            }
            run.Stop.Token.ThrowIfCancellationRequested();
        }
        catch (OperationCanceledException)
        {
            result = ManualScanResult.SuccessScanStopped;
        }
        catch (Exception ex)
        {
            Program.Log($"ManualScan {run.RequestId}: {ex.Message}");
            result = ManualScanResult.Error;
        }

        string logDbPath = "";
        if (detections.Count > 0)
        {
            logDbPath = DetectionLogFile.WriteScanDetections(run.RequestId, detections);
        }
        lock (_lock)
        {
            _current = null;
        }
        Program.Log($"ManualScan {run.RequestId}: {result}, {fileCount} files, {detections.Count} detections");
        Send(run.RequestId, ManualScanStatus.Completed, result, fileCount, logDbPath, "");
    }

    /// <summary>
    /// A given file, or every file under a folder that can be read.
    /// </summary>
    private static IEnumerable<string> EnumerateFiles(string path)
    {
        if (File.Exists(path))
        {
            return [path];
        }
        if (!Directory.Exists(path))
        {
            Program.Log($"ManualScan: {path} does not exist");
            return [];
        }
        return Directory.EnumerateFiles(path, "*", new EnumerationOptions { RecurseSubdirectories = true, IgnoreInaccessible = true });
    }

    private static void Send(string requestId, ManualScanStatus status, ManualScanResult result, int fileCount, string logDbPath, string scanningPath)
    {
        Program.Broadcast(new Notification
        {
            Id = NotificationId.ManualScan,
            Event = new()
            {
                ManualScan = new ManualScanEvent
                {
                    TraceId = requestId,
                    Status = status,
                    Result = result,
                    FileCount = fileCount,
                    LogDbPath = logDbPath,
                    ScanningPath = scanningPath,
                },
            },
        });
    }
}
