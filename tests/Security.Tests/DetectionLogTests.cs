/*
 * Writes anti-malware log entries into the fixture's state file and asks the agent for detection
 * logs or for a console through UiBridgeClient. Answers are read through a
 * UiBridgeNotifyRecvClient, and WhenNotified repeats each request until a matching notification
 * arrives. One test opens the log database named in the notification. Another calls the
 * filter-count methods of DetectionLogsViewModel on an instance whose constructor never ran.
 * Because of the shared pipe collection, none of these tests runs while another pipe test is
 * running.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using AgentStandIn;
using EvdeVia.Models;
using EvdeVia.ViewModels.Pages;
using UiBridge;
using Utility;
using Xunit;
using AmResult = UiBridge.AntiMalwareRecord.Types.Result;
using Direction = UiBridge.FirewallRecord.Types.Direction;

namespace Security.Tests;

/// <summary>
/// The detection logs: the agent stand-in's log file read back as the console reads it, the
/// view model's counts per filter, and the tray's "check detail".
/// </summary>
[Collection(UiBridgePipeCollection.Name)]
public class DetectionLogTests(AgentStandInFixture agent) : IClassFixture<AgentStandInFixture>
{
    /// <summary>
    /// Log times here are Unix seconds, so ages and offsets are built in seconds from this
    /// constant.
    /// </summary>
    private const long Day = 24 * 60 * 60;

    [Fact]
    public async Task AgentLogFileReadsBackInTheViewModelsWindowNewestFirst()
    {
        // The entries are added at 2 days, then 20 days, then one hour, so the newest-first result
        // below cannot come from insertion order.
        agent.WriteState(state => state.AntiMalwareLogs.Add(new[]
        {
            new AntiMalwareLogEntry { AgeSeconds = 2 * Day, SecurityThreat = "Threat-Detection", Path = @"C:\b.exe", Result = AmResult.Quarantined },
            new AntiMalwareLogEntry { AgeSeconds = 20 * Day, SecurityThreat = "OSCE-Default", Path = @"C:\old.exe", Result = AmResult.Clean },
            new AntiMalwareLogEntry { AgeSeconds = 3600, SecurityThreat = "Eicar_test_file", Path = @"C:\a.com", Result = AmResult.WaitingManual },
        }));
        // A new trace id for each run lets the match skip detection-log notifications that belong
        // to other requests.
        string traceId = Guid.NewGuid().ToString();

        var notification = await WhenNotified(
            n => n.Event?.DetectionLog?.TraceId == traceId,
            async ct => Assert.Equal(DetectionLogRequestResult.Success, await UiBridgeClient.RequestDetectionLogsAsync(traceId, DetectionType.AntiMalware, ct)));

        Assert.Equal(NotificationId.DetectionLog, notification.Id);
        // The query of DetectionLogsViewModel.OnDetectionLogNotify, with the default 15 days.
        long fifteenDaysAgo = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 15 * Day;
        // The notification carries the path of the database the agent wrote, which is opened with
        // the same DbContext type the console reads it with.
        using var db = new DetectionLogDbContext(notification.Event.DetectionLog.LogDbPath);
        // The 15-day cut drops the 20-day entry, and the descending sort puts the one-hour entry
        // before the two-day one.
        var logs = db.AntiMalwareLogSet.Where(x => x.Time >= fifteenDaysAgo).OrderByDescending(x => x.Time).Take(300000).ToList();
        Assert.Equal([(@"C:\a.com", "Eicar_test_file", AmResult.WaitingManual), (@"C:\b.exe", "Threat-Detection", AmResult.Quarantined)],
                     logs.Select(x => (x.Path, x.SecurityThreat, x.Result)));
    }

    /// <summary>
    /// The view model's constructor builds WPF CollectionViewSources, which do not run here, so it
    /// is skipped; the counts that label the result and direction filters touch no WPF type.
    /// </summary>
    [Fact]
    public void DetectionLogsViewModelCountsByTimeRangeResultAndDirection()
    {
        long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        // GetUninitializedObject runs no constructor, so every field starts at its default value.
        // The test sets the two lists and the two selections itself before calling the rebuild
        // methods.
        var viewModel = (DetectionLogsViewModel)RuntimeHelpers.GetUninitializedObject(typeof(DetectionLogsViewModel));
        viewModel.AntiMalwareLogList = new ObservableCollection<AntiMalwareLog>(new[]
        {
            new AntiMalwareLog { Time = now - 3600, Result = AmResult.Quarantined },
            new AntiMalwareLog { Time = now - 2 * Day, Result = AmResult.QuarantineFail },
            new AntiMalwareLog { Time = now - 10 * Day, Result = AmResult.Clean },
            new AntiMalwareLog { Time = now - 10 * Day, Result = AmResult.Detected },
            new AntiMalwareLog { Time = now - 20 * Day, Result = AmResult.Logged },
        });
        viewModel.FirewallLogList = new ObservableCollection<FirewallLog>(new[]
        {
            new FirewallLog { Time = now - 3600, Direction = Direction.Incoming },
            new FirewallLog { Time = now - 3 * Day, Direction = Direction.Outgoing },
            new FirewallLog { Time = now - 8 * Day, Direction = Direction.Incoming },
        });
        // These selections are new objects that belong to no option list. The Assert.Same checks
        // at the end show that each rebuild points them at the matching entry of the new list.
        viewModel.SelectedAntiMalwareResultComboBoxOption = new(AntiMalwareResultCategory.Quarantined);
        viewModel.SelectedTrafficDirectionComboBoxOption = new(Direction.Outgoing);

        // The counts are copied into dictionaries after each call, before the next rebuild changes
        // the options.
        viewModel.ReconstructAntiMalwareResultOptions(TimeRange.Last24Hours);
        var last24Hours = viewModel.AntiMalwareResultOptions.ToDictionary(x => x.Result, x => x.ItemCount);
        viewModel.ReconstructAntiMalwareResultOptions(TimeRange.Last15Days);
        var last15Days = viewModel.AntiMalwareResultOptions.ToDictionary(x => x.Result, x => x.ItemCount);
        viewModel.ReconstructFirewallDirectionOptions(TimeRange.Last7Days);

        // In the last 24 hours only the one-hour Quarantined entry counts, which gives All 1,
        // Quarantined 1 and Cleaned 0.
        Assert.Equal((1, 1, 0), (last24Hours[AntiMalwareResultCategory.All], last24Hours[AntiMalwareResultCategory.Quarantined], last24Hours[AntiMalwareResultCategory.Cleaned]));
        // The categories split "All": Detected falls under Other; 20 days is past the window.
        Assert.Equal((4, 2, 1, 1, 0), (last15Days[AntiMalwareResultCategory.All], last15Days[AntiMalwareResultCategory.Quarantined],
                                       last15Days[AntiMalwareResultCategory.Cleaned], last15Days[AntiMalwareResultCategory.Other], last15Days[AntiMalwareResultCategory.Logged]));
        // Within 7 days the one-hour Incoming entry and the three-day Outgoing entry count, but
        // the 8-day entry does not. Bidirectional comes first and carries their total of 2.
        Assert.Equal([(Direction.Bidirectional, 2L), (Direction.Incoming, 1L), (Direction.Outgoing, 1L)],
                     viewModel.TrafficDirectionOptions.Select(x => (x.Direction, x.ItemCount)));
        // The selections stay on their category in the rebuilt lists.
        Assert.Same(viewModel.AntiMalwareResultOptions.Single(x => x.Result == AntiMalwareResultCategory.Quarantined), viewModel.SelectedAntiMalwareResultComboBoxOption);
        // Index 2 is the Outgoing option, going by the order asserted above.
        Assert.Same(viewModel.TrafficDirectionOptions[2], viewModel.SelectedTrafficDirectionComboBoxOption);
    }

    [Fact]
    public async Task CheckDetailFromTheTrayAsksTheConsoleOfThisSessionToShowThatType()
    {
        // The filter names a detection type that the notification has to carry back unchanged.
        var param = new OpenConsoleParam.Types.Param { LogFilter = new LogFilter { DetectionType = DetectionType.WebReputation } };

        var notification = await WhenNotified(
            n => n.Id == NotificationId.ShowDetectionLog,
            async ct => Assert.Equal(OpenConsoleRequestResult.Success, await UiBridgeClient.RequestOpenConsoleAsync(OpenConsoleAction.OpenAgentConsole, param, ct)));

        var show = notification.Event.ShowDetectionLog;
        Assert.Equal(DetectionType.WebReputation, show.LogFilter.DetectionType);
        Assert.NotEqual("", show.TraceId);
        // DetectionLogsViewModel shows it only in the console of this session.
        Assert.Equal(Process.GetCurrentProcess().SessionId, show.LogonSessionId);
    }

    /// <summary>
    /// The agent sends to the UIs connected at that moment, so the request is repeated until the
    /// client has connected and the notification arrives.
    /// </summary>
    private static async Task<Notification> WhenNotified(Func<Notification, bool> match, Func<CancellationToken, Task> request)
    {
        // This single 30-second token covers every repeated request and every 200 ms wait in the
        // loop.
        using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(30));
        // RunContinuationsAsynchronously keeps the awaiting test code from running on the client's
        // notify callback.
        var received = new TaskCompletionSource<Notification>(TaskCreationOptions.RunContinuationsAsynchronously);
        var client = new UiBridgeNotifyRecvClient(UiBridgeUtility.GetNotificationPipeName, UiBridgeUtility.VerifyPipeServer);
        client.OnNotify += n =>
        {
            if (match(n))
            {
                // TrySetResult keeps the first match; later matching notifications do nothing
                // instead of throwing.
                received.TrySetResult(n);
            }
        };
        client.Start();
        try
        {
            // Each pass sends the request again and then waits up to 200 ms for a match before
            // repeating.
            while (!received.Task.IsCompleted)
            {
                await request(cts.Token);
                await Task.WhenAny(received.Task, Task.Delay(200, cts.Token));
            }
            return await received.Task;
        }
        finally
        {
            // Stopped in finally, so the client stops listening even when a request's assertion
            // throws.
            client.Stop();
        }
    }}
