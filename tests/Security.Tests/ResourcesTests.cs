/*
 * Checks the localized string tables of the console and the tray by reflection over their public
 * static string properties. Every property has text, and each listed format string shows every
 * argument when formatted with the given count. Every tray tooltip fits its length limit. One test
 * also builds the tray's scan detection view model and checks the title and count label it picks
 * for a NetworkVirus detection.
 */
using System.Reflection;
using EvdeViaTray.ViewModels;
using UiBridge;
using Xunit;

namespace Security.Tests;

public class ResourcesTests
{
    public static TheoryData<Type> Tables => new() { typeof(EvdeVia.L10N.Resources), typeof(EvdeViaTray.L10N.Resources) };

    [Theory]
    [MemberData(nameof(Tables))]
    public void EveryDesignerPropertyHasText(Type table)
    {
        var keys = table.GetProperties(BindingFlags.Public | BindingFlags.Static).Where(p => p.PropertyType == typeof(string)).ToList();
        // Without this check, a table with no string properties would let Assert.All pass on
        // nothing.
        Assert.NotEmpty(keys);
        // The property name is the failure message, so a failing run names the key whose text is
        // empty.
        Assert.All(keys, p => Assert.False(string.IsNullOrWhiteSpace((string?)p.GetValue(null)), p.Name));
    }

    [Theory]
    [InlineData(typeof(EvdeVia.L10N.Resources), 1, "AllWithCount", "DetectionActionItemAccessDenied", "DetectionActionItemActionRequired",
        "DetectionActionItemBlocked", "DetectionActionItemCleaned", "DetectionActionItemDeleted", "DetectionActionItemPassed", "DetectionActionItemRenamed", "DetectionActionItemLogged", "DetectionActionItemQuarantined",
        "DetectionActionItemTerminated", "DetectionActionItemOthers", "DetectionLogsKeepDuration", "ManualScanNumberOfSelectedPaths",
        "ProtectionStatusAlertSummaryAM", "ProtectionStatusAlertSummaryWRS", "ProtectionStatusAlertSummaryFW",
        "ProtectionStatusAlertSummaryDC", "ProtectionStatusAlertSummaryAC", "ProtectionStatusScheduleScanDaily", "ScanningTimeElapsed",
        "TrafficDirectionBothWithCount", "TrafficDirectionIncomingWithCount", "TrafficDirectionOutgoingWithCount")]
    [InlineData(typeof(EvdeVia.L10N.Resources), 2, "ProtectionStatusScheduleScanWeekly", "ProtectionStatusScheduleScanMonthly",
        "ScanResultDetailSuccess", "ScanResultDetailStopped")]
    [InlineData(typeof(EvdeVia.L10N.Resources), 3, "ProtectionStatusScheduleScanDateMonthly")]
    [InlineData(typeof(EvdeViaTray.L10N.Resources), 1, "ScheduleScanDaily", "ScheduleScanDelayMinutes", "ScheduleScanDelayHours")]
    [InlineData(typeof(EvdeViaTray.L10N.Resources), 2, "ScheduleScanWeekly", "ScheduleScanMonthly")]
    [InlineData(typeof(EvdeViaTray.L10N.Resources), 3, "ScheduleScanDateMonthly")]
    public void FormatStringsShowEveryArgumentTheirCallersPass(Type table, int argumentCount, params string[] keys)
    {
        // Each argument is a distinct marker such as <arg0>. A format that leaves out an index
        // misses its marker, and one that refers to an index at or past the count makes
        // string.Format throw a FormatException.
        var arguments = Enumerable.Range(0, argumentCount).Select(i => (object)$"<arg{i}>").ToArray();
        foreach (var key in keys)
        {
            // A key that names no property makes GetProperty return null, and the test then fails
            // on this line.
            var format = (string)table.GetProperty(key)!.GetValue(null)!;
            var text = string.Format(format, arguments);
            Assert.All(arguments, a => Assert.Contains((string)a, text));
        }
    }

    [Fact]
    public void TrayTooltipsFitTheNotifyIconLimit()
    {
        var tooltips = typeof(EvdeViaTray.L10N.Resources).GetProperties(BindingFlags.Public | BindingFlags.Static)
            .Where(p => p.Name.StartsWith("TrayIconTooltip")).ToList();
        Assert.NotEmpty(tooltips);
        // NotifyIcon.Text throws past 127 characters.
        Assert.All(tooltips, p => Assert.InRange(((string)p.GetValue(null)!).Length, 1, 127));
    }

    [Fact]
    public void ScanDetectionPopupShowsItsTypesTitleAndCountLabel()
    {
        // A NetworkVirus detection is expected to take the FW title and count label rather than
        // the AM ones.
        var viewModel = new ScanDetectionNotificationViewModel(DetectionType.NetworkVirus, "blocked", DateTime.Now);

        Assert.Equal(EvdeViaTray.L10N.Resources.ThreatDetectionFWTitle, viewModel.Title);
        Assert.Equal(EvdeViaTray.L10N.Resources.ThreatDetectionFWCountLabel, viewModel.ThreatCountLabel);
        Assert.NotEqual(EvdeViaTray.L10N.Resources.ThreatDetectionAMTitle, viewModel.Title);
    }
}
