using EvdeViaTray.ViewModels;
using UiBridge;
using Xunit;
using static UiBridge.AgentStatusData.Types;

namespace Security.Tests;

/// <summary>
/// First-commit view models on the receivers and requests of Utility, against the agent stand-in.
/// </summary>
[Collection(UiBridgePipeCollection.Name)]
public class UtilityAgentTests(AgentStandInFixture agent) : IClassFixture<AgentStandInFixture>
{
    [Theory]
    [InlineData(true, true, AgentStatus.Isolated)] // isolation wins over an offline connector
    [InlineData(false, false, AgentStatus.Normal)]
    [InlineData(false, true, AgentStatus.Abnormal)]
    [InlineData(false, null, AgentStatus.NotReady)] // no connector reported
    public async Task TrayIconFollowsSensorAndConnectorThroughItsReceiver(bool sensorIsolated, bool? connectorOffline, AgentStatus expected)
    {
        agent.WriteState(state =>
        {
            state.AgentStatuses.Clear();
            state.AgentStatuses["Sensor"] = new AgentStatusData { Status = new StatusInfo { IsIsolated = sensorIsolated } };
            if (connectorOffline is bool offline)
            {
                state.AgentStatuses["Connector"] = new AgentStatusData { Status = new StatusInfo { IsOffline = offline } };
            }
        });

        var viewModel = new TrayIconViewModel(AgentStatus.Protected);
        var reached = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        // Subscribed after the view model, so it sees the status that this poll set. A null map
        // (agent not reached) would give NotReady too, so it does not count.
        viewModel.Receiver.AgentStatusDataReceived += statusDataMap =>
        {
            if (statusDataMap != null && viewModel.Status == expected)
            {
                reached.TrySetResult();
            }
        };
        viewModel.Receiver.StartPolling();
        try
        {
            await reached.Task.WaitAsync(TimeSpan.FromSeconds(30));
        }
        finally
        {
            viewModel.Receiver.StopPolling();
        }
    }

    /// <summary>
    /// A skip is sent as a delay to the next occurrence; the stand-in moves its next scan time by it.
    /// </summary>
    [Theory]
    [InlineData(ScheduleFrequency.Daily, 15, 0, 0, 1)]
    [InlineData(ScheduleFrequency.Weekly, 15, 0, 0, 7)]
    [InlineData(ScheduleFrequency.Monthly, 15, 0, 0, 31)] // January 15 to February 15
    [InlineData(ScheduleFrequency.Monthly, 31, 0, 0, 28)] // February has no 31st: its last day
    [InlineData(ScheduleFrequency.DateMonthly, 15, 2, 2, 26)] // second Tuesday of February 2026, the 10th
    [InlineData(ScheduleFrequency.DateMonthly, 15, 5, 2, 40)] // no fifth Tuesday: the last, the 24th
    [InlineData(ScheduleFrequency.DateMonthly, 15, 1, 7, 17)] // 7 is Sunday: February 1
    public async Task SkipDelaysTheScheduledScanToItsNextOccurrence(ScheduleFrequency frequency, int januaryDay, int weekOrdinalOfMonth, int weekdayOfMonth, int days)
    {
        var viewModel = new ScheduledScanReminderViewModel();
        viewModel.UpdateSetting(new ScheduleScanEvent
        {
            // Local, as the reminder reads it: the calendar days do not depend on the time zone.
            NextScanTime = new DateTimeOffset(new DateTime(2026, 1, januaryDay, 12, 0, 0, DateTimeKind.Local)).ToUnixTimeSeconds(),
            IsSkipAllowed = true,
            ScheduledScanSetting = new ScheduledScanSetting
            {
                Frequency = frequency,
                Hour = 12,
                DayOfWeek = 4,
                DayOfMonth = januaryDay,
                WeekOrdinalOfMonth = weekOrdinalOfMonth,
                WeekdayOfMonth = weekdayOfMonth,
            },
        });
        long before = agent.ReadState().ScheduledScan.NextScanTime;

        Assert.True(await viewModel.RequestSkip());

        Assert.Equal(before + days * 24 * 60 * 60, agent.ReadState().ScheduledScan.NextScanTime);
    }
}
