/*
 * Runs manual scans of a temporary folder against the agent process of AgentStandInFixture. Each
 * test sets the per-file scan time and the threat patterns in the state file and creates the
 * files. Scan then starts the scan through UiBridgeClient and waits for its Completed event. One
 * test checks the file count and the logged threat; the other stops the scan at its first progress
 * event. Every test instance gets its own folder, which Dispose deletes.
 */
using AgentStandIn;
using EvdeVia.Models;
using UiBridge;
using Utility;
using Xunit;

namespace Security.Tests;

/// <summary>
/// The manual scan against the agent stand-in, as the scanning page drives it: the request through
/// UiBridgeClient and the events through ScanNotificationReceiver. The scanning page and the
/// result page with detections post through a WPF Dispatcher, which does not run here.
/// </summary>
[Collection(UiBridgePipeCollection.Name)]
public sealed class ManualScanTests(AgentStandInFixture agent) : IClassFixture<AgentStandInFixture>, IDisposable
{
    /// <summary>
    /// The pattern is written as lower-case .eicar, while MakeFiles names the threat file with
    /// .EICAR. The detection test therefore expects the agent to match names regardless of case.
    /// </summary>
    private static readonly ThreatPattern Eicar = new() { Pattern = "*.eicar", SecurityThreat = "Eicar_test_file", Result = AntiMalwareRecord.Types.Result.Quarantined };

    private readonly string _folder = Directory.CreateTempSubdirectory("scan-target-").FullName;

    public void Dispose() => Directory.Delete(_folder, recursive: true);

    [Fact]
    public async Task CustomScanEndsWithTheFolderFileCountAndLogsTheThreat()
    {
        // With 5 files and the threat at index 3, the threat file lands in the subfolder because
        // its index is odd. A count of 5 then shows that the scan went into the subfolder.
        string threat = MakeFiles(5, threatAt: 3);
        SetScanState(TimeSpan.Zero, Eicar);
        var scan = new Scan();

        var completed = await scan.RunAsync(_folder);

        Assert.Equal(ManualScanResult.SuccessScanCompleted, completed.Result);
        Assert.Equal(5, completed.FileCount);
        using var db = new DetectionLogDbContext(completed.LogDbPath);
        var detection = Assert.Single(db.AntiMalwareLogSet.ToList());
        // The agent logs the detection with the scan's request id as its trace id.
        Assert.Equal((scan.RequestId.ToString(), threat, "Eicar_test_file", AntiMalwareRecord.Types.Result.Quarantined),
                     (detection.TraceId, detection.Path, detection.SecurityThreat, detection.Result));
    }

    [Fact]
    public async Task StopDuringTheScanEndsAsStopped()
    {
        MakeFiles(20, threatAt: -1);
        // At 200 ms per file, the 20 files take about four seconds, which leaves time for the stop
        // to arrive during the scan.
        SetScanState(TimeSpan.FromMilliseconds(200));
        var stop = ManualScanRequestResult.Unspecified;

        var completed = await new Scan().RunAsync(_folder, async (scan, ct) =>
        {
            stop = await UiBridgeClient.IssueManualScanRequestAsync(ManualScanAction.StopScan, scan.RequestId, [], ct);
        });

        Assert.Equal(ManualScanRequestResult.Success, stop);
        Assert.Equal(ManualScanResult.SuccessScanStopped, completed.Result);
        // The range 1 to 19 rules out both a scan that counted no file and one that ran through
        // all 20.
        Assert.InRange(completed.FileCount, 1, 19);
    }

    /// <summary>
    /// Files in the folder and a subfolder; the one at threatAt is named as a threat.
    /// </summary>
    private string MakeFiles(int count, int threatAt)
    {
        string threat = "";
        var sub = Directory.CreateDirectory(Path.Combine(_folder, "sub")).FullName;
        // Even indices go into the folder and odd ones into sub. For count 5 and threatAt 3 that
        // puts files 0, 2 and 4 on top and files 1 and 3 in sub, and file3.EICAR is returned. A
        // threatAt of -1 matches no index, so no threat file is made.
        for (int i = 0; i < count; i++)
        {
            string path = Path.Combine(i % 2 == 0 ? _folder : sub, i == threatAt ? $"file{i}.EICAR" : $"file{i}.txt");
            File.WriteAllText(path, "");
            threat = i == threatAt ? path : threat;
        }
        return threat;
    }

    private void SetScanState(TimeSpan timePerFile, params ThreatPattern[] threatPatterns)
    {
        agent.WriteState(state =>
        {
            state.ScanTimePerFile = Google.Protobuf.WellKnownTypes.Duration.FromTimeSpan(timePerFile);
            // Clearing first keeps patterns set by an earlier test of the same class fixture from
            // carrying over.
            state.ThreatPatterns.Clear();
            state.ThreatPatterns.Add(threatPatterns);
        });
    }

    private sealed class Scan
    {
        public Guid RequestId { get; } = Guid.NewGuid();

        /// <summary>
        /// Starts a scan of the path and returns its last event; the first progress event of the
        /// scan runs onFirstProgress.
        /// </summary>
        public async Task<ManualScanEvent> RunAsync(string path, Func<Scan, CancellationToken, Task>? onFirstProgress = null)
        {
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(30));
            var completed = new TaskCompletionSource<ManualScanEvent>(TaskCreationOptions.RunContinuationsAsynchronously);
            var progress = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            var receiver = new ScanNotificationReceiver();
            // Completed resolves on the Completed event, and progress resolves on the first event
            // with any other status.
            receiver.ScanNotificationReceived += e =>
            {
                // Events whose trace id is not this request's are ignored.
                if (e.TraceId != RequestId.ToString())
                {
                    return;
                }
                if (e.Status == ManualScanStatus.Completed)
                {
                    completed.TrySetResult(e);
                }
                else
                {
                    progress.TrySetResult();
                }
            };
            receiver.Start();
            try
            {
                Assert.Equal(ManualScanRequestResult.Success,
                             await UiBridgeClient.IssueManualScanRequestAsync(ManualScanAction.StartScan, RequestId, [path], cts.Token));
                if (onFirstProgress != null)
                {
                    // The callback waits for a progress event, so it acts on a scan that is
                    // already under way.
                    await progress.Task.WaitAsync(cts.Token);
                    await onFirstProgress(this, cts.Token);
                }
                return await completed.Task.WaitAsync(cts.Token);
            }
            finally
            {
                // Stopped in finally, so it also stops after a timeout or a failed start
                // assertion.
                receiver.Stop();
            }
        }
    }
}
