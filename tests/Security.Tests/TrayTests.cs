using EvdeViaTray.ViewModels;
using UiBridge;
using Xunit;
using Resources = EvdeViaTray.L10N.Resources;

namespace Security.Tests;

/// <summary>
/// Tray jobs whose code touches no WPF type. The popups' windows, NotificationHandler (it takes the
/// Application) and the Windows Forms tray icons do not run here.
/// </summary>
public class TrayPopupTests
{
    /// <summary>
    /// A repeat goes to the open popup of its type: the shown count and time move, the text of the
    /// first event stays.
    /// </summary>
    [Fact]
    public void RepeatedDetectionRaisesTheShownCountAndLastTime()
    {
        var first = new DateTime(2026, 1, 1, 9, 0, 0);
        var viewModel = new ScanDetectionNotificationViewModel(DetectionType.AntiMalware, "first", first);
        var changed = new List<string?>();
        viewModel.PropertyChanged += (_, e) => changed.Add(e.PropertyName);

        viewModel.AddDetection(first.AddMinutes(1));
        viewModel.AddDetection(first.AddMinutes(2));

        Assert.Equal(3, viewModel.ThreatCount);
        Assert.Equal(first.AddMinutes(2), viewModel.LastThreatFound);
        Assert.Equal("first", viewModel.Message);
        // The window binds to these, so it follows them only through PropertyChanged.
        Assert.Contains(nameof(viewModel.ThreatCount), changed);
        Assert.Contains(nameof(viewModel.LastThreatFound), changed);
    }

    /// <summary>
    /// The one isolation popup turns into the restore notice; the restore shows its own text, not
    /// the event's.
    /// </summary>
    [Fact]
    public void IsolationThenRestoreSwitchesTheOnePopupsTexts()
    {
        var viewModel = new IsolationNotificationViewModel(DateTime.Now, true, "isolated by admin");
        Assert.Equal(Resources.IsolationTitle, viewModel.Title);
        Assert.Equal("isolated by admin", viewModel.Message);
        Assert.Equal(Resources.IsolationTimeLabel, viewModel.TimeLabel);

        viewModel.SetStatus(false, "restored by admin");

        Assert.Equal(Resources.RestoreTitle, viewModel.Title);
        Assert.Equal(Resources.RestoreDefaultMessage, viewModel.Message);
        Assert.Equal(Resources.RestoreTimeLabel, viewModel.TimeLabel);
    }
}

[Collection(UiBridgePipeCollection.Name)]
public class TrayAgentTests(AgentStandInFixture agent) : IClassFixture<AgentStandInFixture>
{
    /// <summary>
    /// The delay button sends the reminder's delay in minutes, hours converted.
    /// </summary>
    [Theory]
    [InlineData(true, 30, 0, 30)]
    [InlineData(false, 0, 2, 120)]
    public async Task DelayMovesTheScheduledScanByTheRemindersDelay(bool inMinutes, int delayMinutes, int delayHours, int expectedMinutes)
    {
        var viewModel = new ScheduledScanReminderViewModel();
        viewModel.UpdateSetting(new ScheduleScanEvent
        {
            NextScanTime = AgentStandInFixture.NextScanTime,
            IsDelayAllowed = true,
            IsDelayInMinutes = inMinutes,
            DelayMinutes = delayMinutes,
            DelayHours = delayHours,
        });
        long before = agent.ReadState().ScheduledScan.NextScanTime;

        Assert.True(await viewModel.RequestDelay());

        Assert.Equal(before + expectedMinutes * 60L, agent.ReadState().ScheduledScan.NextScanTime);
    }

    /// <summary>
    /// Scan in the OptIn menu needs anti-malware running on the agent or core; any other agent's
    /// modules do not count. Both flags start raised, so each poll must lower what it should.
    /// </summary>
    [Theory]
    [InlineData("Core", ModuleStatus.AlreadyRunning, true, true)]
    [InlineData("Agent", ModuleStatus.Disabled, true, false)]
    [InlineData("AgentIdWp", ModuleStatus.AlreadyRunning, false, false)]
    public async Task OptInScanFlagsFollowTheAgentsModuleStatus(string agentId, ModuleStatus antiMalware, bool scannerRunning, bool scanAllowed)
    {
        agent.WriteState(state =>
        {
            state.ModuleStatuses.Clear();
            state.ModuleStatuses[agentId] = new ModuleStatusData
            {
                Items = { new ModuleStatusData.Types.Item { Id = ModuleId.AntiMalware, Status = antiMalware } },
            };
        });

        var viewModel = new TrayIconOptInViewModel(Utility.Models.OverallProtectionStatus.Status.FullProtection)
        {
            IsAMEnabled = true,
            IsScannerRunning = true,
        };
        var polled = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        // Subscribed after the view model, so it runs once the flags are set. An empty list (agent
        // not reached) does not count.
        viewModel.FeatureStatusReceiver.ModuleStatusDataReceived += dataList =>
        {
            if (dataList.Count > 0)
            {
                polled.TrySetResult();
            }
        };
        // Only the module poll: the status poll of this view model goes through its UI dispatcher.
        viewModel.FeatureStatusReceiver.StartPolling();
        try
        {
            await polled.Task.WaitAsync(TimeSpan.FromSeconds(30));
        }
        finally
        {
            viewModel.FeatureStatusReceiver.StopPolling();
        }

        Assert.Equal(scannerRunning, viewModel.IsScannerRunning);
        // The two flags that TrayIconOptIn reads for Scan (besides updating and scanning).
        Assert.Equal(scanAllowed, viewModel.IsAMEnabled && viewModel.IsScannerRunning);
    }
}
