using EvdeVia.Models;
using EvdeVia.ViewModels.Pages;
using UiBridge;
using Utility;
using Xunit;
using static UiBridge.ComponentInfoData.Types;

namespace Security.Tests;

/// <summary>
/// The agent and component pages against the agent stand-in. Their list view models post through a
/// WPF Dispatcher and a WPF converter, which do not run here, so the component info is checked
/// where it leaves the receiver.
/// </summary>
[Collection(UiBridgePipeCollection.Name)]
public class ComponentUpdateTests(AgentStandInFixture agent) : IClassFixture<AgentStandInFixture>
{
    /// <summary>
    /// ComponentUpdateOptInViewModel appends every source it gets and clears on null, so an
    /// unchanged answer must not come again, and a changed one must come after a null.
    /// </summary>
    [Fact]
    public async Task ComponentInfoReachesThePagesPerSourceOnlyWhenItChanges()
    {
        var epp = new ComponentInfoSource
        {
            IsEpp = true,
            Info = new ComponentInfoData
            {
                LastComponentUpdate = 1767139200,
                Items = { new Item { Kclass = (int)EnumKClass.Core, Type = (int)EnumType.VSAPI, Version = "23.600", Time = 1767139200 } },
                FileReputationService = { "frs.example.invalid" },
            },
        };
        var other = new ComponentInfoSource
        {
            Info = new ComponentInfoData
            {
                LastComponentUpdate = 1767225600,
                Items = { new Item { Kclass = (int)EnumKClass.Pattern, Type = (int)EnumType.PTN_AEGIS_CONFIG, Version = "1.2", Time = 1767225600 } },
            },
        };
        var core = new CoreInfoData { AgentGuid = "agent-guid", CompanyId = "company-id" };
        agent.WriteState(state =>
        {
            state.ComponentInfos.Clear();
            state.ComponentInfos.Add(epp);
            state.ComponentInfos.Add(other);
            state.CoreInfo = core;
        });

        var receiver = new ComponentInfoReceiver();
        var raised = new List<object?>();
        var coreRaised = new SemaphoreSlim(0);
        receiver.ComponentInfoDataReceived += (info, isEPP) => { lock (raised) raised.Add((info, isEPP)); };
        receiver.CoreInfoDataReceived += info =>
        {
            lock (raised) raised.Add(info);
            coreRaised.Release();
        };
        receiver.StartPolling();
        try
        {
            Assert.True(await coreRaised.WaitAsync(TimeSpan.FromSeconds(30)));
            // Longer than the polling interval: a second poll of the same answer raises nothing.
            await Task.Delay(TimeSpan.FromSeconds(4));
            var first = new object?[] { ((ComponentInfoData?)null, false), (epp.Info, true), (other.Info, false), core };
            lock (raised) Assert.Equal(first, raised);

            agent.WriteState(state => state.ComponentInfos[0].Info.Items[0].Version = "23.700");
            Assert.True(await coreRaised.WaitAsync(TimeSpan.FromSeconds(30)));
            var updated = agent.ReadState().ComponentInfos[0].Info;
            // The null has cleared the agent GUID and business ID too, so the core info comes again.
            lock (raised) Assert.Equal(first.Concat(new object?[] { ((ComponentInfoData?)null, false), (updated, true), (other.Info, false), core }), raised);
        }
        finally
        {
            receiver.StopPolling();
        }
    }

    /// <summary>
    /// Only a success shows the success image without retry; the updating page sends a success
    /// under its other name, UpdateNowSuccessful, so the names must be one value.
    /// </summary>
    [Theory]
    [InlineData(UpdateNowResult.UpdateNowSuccessful, false)]
    [InlineData(UpdateNowResult.Unspecified, true)] // no result named: a failed update
    public async Task UpdateNowEndsWithTheAgentsResultOnTheResultPage(UpdateNowResult stateResult, bool failed)
    {
        agent.WriteState(state =>
        {
            state.UpdateNowResult = stateResult;
            state.UpdateNowDuration = Google.Protobuf.WellKnownTypes.Duration.FromTimeSpan(TimeSpan.FromMilliseconds(300));
        });

        using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(30));
        var result = await UiBridgeClient.UpdateNowAsync(Guid.NewGuid(), cts.Token);
        var resultPage = new ComponentUpdateResultViewModel(result);

        Assert.Equal(stateResult, result);
        Assert.Equal(failed, resultPage.IsRetryAvailable);
        Assert.EndsWith(failed ? "action_result_error.png" : "action_result_success.png", resultPage.ResultImageUri);
    }
}
