/*
 * Tests of the pure status rules in Utility.Models, with no agent or pipe involved.
 * OverallProtectionStatus.GetOverallProtectionStatus is fed maps of AgentId to AgentStatusData
 * built from a precedence-ordered table of flag setters, and must pick the highest flag raised by
 * any agent. AMRelatedModuleStatus combines nullable module flags into one FeatureStatus, where
 * null means the module was not reported.
 */
using UiBridge;
using Utility.Models;
using Xunit;
using static UiBridge.AgentStatusData.Types;
using Status = Utility.Models.OverallProtectionStatus.Status;

namespace Security.Tests;

public class OverallProtectionStatusTests
{
    // Highest precedence first.
    private static readonly Action<StatusInfo>[] RaiseFlag =
    [
        s => s.IsIsolated = true,
        s => s.IsOffline = true,
        s => s.IsRebootRequiredToFix = true,
        s => s.IsRebootRequiredToUpdate = true,
        s => s.IsAtRisk = true,
        s => s.IsSmartScanUnavailable = true,
        s => s.IsUpdating = true,
        s => s.IsScanning = true,
        s => s.IsFeatureDisabled = true,
    ];

    /// <summary>
    /// One agent raises the flag under test, another every flag below it: the flag under test
    /// decides, under the console's name and the tray's.
    /// </summary>
    [Theory]
    [InlineData(0, Status.Isolation, Status.Isolating)]
    [InlineData(1, Status.Offline, Status.Restarting)]
    [InlineData(2, Status.RebootRequiredToFix, Status.RestartFix)]
    [InlineData(3, Status.RebootRequiredToUpdate, Status.RestartUpdate)]
    [InlineData(4, Status.Risk, Status.Risk)]
    [InlineData(5, Status.SmartScanUnavailable, Status.SmartScanUnavailable)]
    [InlineData(6, Status.Updating, Status.Updating)]
    [InlineData(7, Status.Scanning, Status.Scanning)]
    [InlineData(8, Status.FeatureOverallDisabled, Status.Disabled)]
    [InlineData(9, Status.Enabled, Status.Normal)] // no flag raised
    public void HighestRaisedFlagOfAnyAgentDecides(int raised, Status consoleName, Status trayName)
    {
        var flagged = new StatusInfo();
        var lower = new StatusInfo();
        // Example: raised = 3 puts IsRebootRequiredToUpdate on flagged and indexes 4 to 8 on
        // lower; raised = 9 runs no step, so both StatusInfo objects stay empty.
        for (int i = raised; i < RaiseFlag.Length; i++)
        {
            RaiseFlag[i](i == raised ? flagged : lower);
        }
        // The flag under test sits on Sensor while the lower flags sit on Core, so the result must
        // come from comparing across agents, not from one agent alone.
        var statusDataMap = new Dictionary<AgentId, AgentStatusData>
        {
            [AgentId.Core] = new() { Status = lower },
            [AgentId.Sensor] = new() { Status = flagged },
            // Only detection counts: no say in the status.
            [AgentId.AgentIdWp] = new(),
        };

        var status = OverallProtectionStatus.GetOverallProtectionStatus(statusDataMap);

        Assert.Equal(consoleName, status);
        // Both asserts can pass only when consoleName and trayName are the same enum value, so
        // each row also checks that the tray's name is an alias of the console's.
        Assert.Equal(trayName, status);
    }

    [Fact]
    public void NoStatusReportedIsNoData()
    {
        // A null map gives NoData, an empty map gives UnavailableDueToInit, and a map whose only
        // entry is AgentIdWp gives NoData again, since that agent is not counted for status.
        Assert.Equal(Status.NoData, OverallProtectionStatus.GetOverallProtectionStatus(null!));
        Assert.Equal(Status.UnavailableDueToInit, OverallProtectionStatus.GetOverallProtectionStatus(new()));
        Assert.Equal(Status.NoData, OverallProtectionStatus.GetOverallProtectionStatus(new() { [AgentId.AgentIdWp] = new() }));
    }
}

public class AMRelatedModuleStatusTests
{
    [Theory]
    [InlineData(AgentId.AgentIdTordeto64bit, true, true, true, null, FeatureStatus.Enabled)]
    [InlineData(AgentId.AgentIdTordeto64bit, false, false, false, null, FeatureStatus.Disabled)]
    [InlineData(AgentId.AgentIdTordeto64bit, true, true, false, null, FeatureStatus.PartialEnabled)]
    [InlineData(AgentId.AgentIdTordeto64bit, false, true, null, null, FeatureStatus.PartialEnabled)]
    // Without the engine nothing is known: the page keeps the row.
    [InlineData(AgentId.AgentIdTordeto64bit, null, true, true, null, FeatureStatus.NoData)]
    // Modules the agent does not report do not count.
    [InlineData(AgentId.AgentIdTordeto64bit, true, null, null, null, FeatureStatus.Enabled)]
    // NCIE counts for the 32-bit agent only.
    [InlineData(AgentId.AgentIdTordeto64bit, true, true, true, false, FeatureStatus.Enabled)]
    [InlineData(AgentId.AgentIdTordeto32bit, true, true, true, false, FeatureStatus.PartialEnabled)]
    [InlineData(AgentId.AgentIdTordeto32bit, false, false, false, false, FeatureStatus.Disabled)]
    public void EngineAndRelatedModulesCombine(AgentId agentId, bool? am, bool? trendX, bool? bm, bool? ncie, FeatureStatus expected)
    {
        // Each flag is nullable: true or false is a reported module state, and null means the
        // agent did not report that module.
        var status = new AMRelatedModuleStatus(agentId)
        {
            amEnabled = am,
            trendXEnabled = trendX,
            bmEnabled = bm,
            ncieEnabled = ncie,
        };

        // From the rows: with every flag true and ncie false, AgentIdTordeto64bit gives Enabled
        // but AgentIdTordeto32bit gives PartialEnabled, because only the 32-bit agent counts NCIE.
        Assert.Equal(expected, status.GetAMStatus());
    }
}
