using EvdeVia.Services;
using Xunit;

namespace Security.Tests;

public class ScanStatusServiceTests
{
    /// <summary>
    /// The main window's close tooltip follows this event: each flag raises it, with both flags as
    /// they are after the change.
    /// </summary>
    [Fact]
    public void EachFlagRaisesTheChangeWithBothFlags()
    {
        var service = new ScanStatusService();
        var raised = new List<(bool IsScanning, bool IsScanPaused)>();
        service.ScanStatusChanged += (sender, e) =>
        {
            Assert.Same(service, sender);
            raised.Add((e.IsScanning, e.IsScanPaused));
        };

        service.IsScanning = true;
        service.IsScanPaused = true;
        service.IsScanPaused = false;
        service.IsScanning = false;

        Assert.Equal([(true, false), (true, true), (true, false), (false, false)], raised);
    }
}
