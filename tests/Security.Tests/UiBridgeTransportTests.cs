/*
 * Tests that drive UiBridgeClient and UiBridgeNotifyRecvClient against the agent that
 * AgentStandInFixture provides: unload with and without the right access token, the start-tray
 * relay, and a notification written to the agent's stdin reaching the tray client. A last class
 * takes no fixture and checks that a call fails rather than hangs when nothing answers. All three
 * classes join UiBridgePipeCollection, so xUnit never runs them in parallel with each other.
 */
using Google.Protobuf;
using UiBridge;
using Utility;
using Xunit;

namespace Security.Tests;

/// <summary>
/// The shared collection keeps these tests from running at the same time as other classes that use
/// the same pipes.
/// </summary>
[Collection(UiBridgePipeCollection.Name)]
public class UiBridgeTransportTests(AgentStandInFixture agent) : IClassFixture<AgentStandInFixture>
{
    // The callers' own limit.
    private static CancellationToken OneMinute => new CancellationTokenSource(TimeSpan.FromMinutes(1)).Token;

    [Fact]
    public async Task UnloadAnswersOkOnlyWithTheStateAccessToken()
    {
        Assert.Equal(UnloadRequestResult.OK, await UiBridgeClient.UnloadAgentAsync(AgentStandInFixture.AccessToken, OneMinute));
        // Any token other than the fixture's AccessToken must not unload the agent; the exact
        // refusal value is not checked.
        Assert.NotEqual(UnloadRequestResult.OK, await UiBridgeClient.UnloadAgentAsync("other-token", OneMinute));
    }

    [Theory]
    [InlineData(false)] // the tray only
    [InlineData(true)]  // the tray and the console
    public async Task StartTrayRelayAnswersOk(bool openConsole)
    {
        var result = await UiBridgeClient.RequestStartTrayAsync(openConsole, OneMinute);

        Assert.Equal(StartTrayRequestResult.OK, result.StartTrayRequestResult);
        // OpenConsoleRequestResult is checked only when a console was requested.
        if (openConsole)
        {
            Assert.Equal(OpenConsoleRequestResult.OK, result.OpenConsoleRequestResult);
        }
    }

    [Fact]
    public async Task NotificationOnAgentStdinReachesTheTrayClient()
    {
        var sent = new Notification
        {
            Id = NotificationId.Isolation,
            Event = new() { Isolation = new IsolationEvent { Time = 1767225600, Status = IsolationStatus.Isolated, Text = "isolated" } },
        };
        // RunContinuationsAsynchronously keeps the test's continuation from running inline on the
        // client's callback thread.
        var received = new TaskCompletionSource<Notification>(TaskCreationOptions.RunContinuationsAsynchronously);
        var client = new UiBridgeNotifyRecvClient(UiBridgeUtility.GetNotificationPipeName, UiBridgeUtility.VerifyPipeServer);
        client.OnNotify += n => received.TrySetResult(n);
        client.Start();
        try
        {
            // The agent sends to the UIs connected at that moment, so the line is repeated until
            // the client has connected and one arrives.
            for (int i = 0; i < 50 && !received.Task.IsCompleted; i++)
            {
                // The notification goes in as one line of protobuf JSON.
                agent.SendLine(JsonFormatter.Default.Format(sent));
                // Each round waits at most 200 ms, so the 50 rounds cap the wait at about 10
                // seconds.
                await Task.WhenAny(received.Task, Task.Delay(200));
            }
            Assert.True(received.Task.IsCompleted, "no notification reached OnNotify");
            // Protobuf messages compare by value, so this holds only if every field survived the
            // trip.
            Assert.Equal(sent, await received.Task);
        }
        finally
        {
            // Stopped in finally so a failed assert does not leave the receive client running.
            client.Stop();
        }
    }
}

/// <summary>
/// No AgentStandInFixture is injected here, so no fixture instance exists for this class.
/// </summary>
[Collection(UiBridgePipeCollection.Name)]
public class UiBridgeNoAgentTests
{
    [Fact]
    public async Task CallWithoutAgentFailsInsteadOfHanging()
    {
        using var cts = new CancellationTokenSource(TimeSpan.FromMinutes(1));
        var call = UiBridgeClient.UnloadAgentAsync(AgentStandInFixture.AccessToken, cts.Token);

        // WhenAny returns the call only if it finished within 20 seconds.
        Assert.Same(call, await Task.WhenAny(call, Task.Delay(TimeSpan.FromSeconds(20))));
        // Any exception type passes; only failure instead of success is required.
        await Assert.ThrowsAnyAsync<Exception>(() => call);
    }
}
