using System.Diagnostics;
using AgentStandIn;
using Google.Protobuf;
using UiBridge;
using Utility;
using Xunit;

namespace Security.Tests;

/// <summary>
/// Tests that use the agent's pipes share their fixed names, so they run one at a time.
/// </summary>
[CollectionDefinition(Name)]
public class UiBridgePipeCollection
{
    public const string Name = "UiBridge pipes";
}

/// <summary>
/// Runs the agent stand-in (Agent.dll, copied beside the tests) on a state file in a temp
/// folder, waits until it answers, and kills it at the end.
/// </summary>
public sealed class AgentStandInFixture : IAsyncLifetime
{
    public const string AccessToken = "test-token";
    public const long NextScanTime = 1767270600;

    private readonly string _folder = Directory.CreateTempSubdirectory("agent-stand-in-").FullName;
    private Process? _process;

    public string StatePath => Path.Combine(_folder, "state.json");

    public AgentState ReadState() => JsonParser.Default.Parse<AgentState>(File.ReadAllText(StatePath));

    /// <summary>
    /// Changes the state file in one step (a new file moved over it), so the stand-in never reads
    /// half a file.
    /// </summary>
    public void WriteState(Action<AgentState> change)
    {
        var state = File.Exists(StatePath) ? ReadState() : new AgentState();
        change(state);
        File.WriteAllText(StatePath + ".tmp", JsonFormatter.Default.Format(state));
        File.Move(StatePath + ".tmp", StatePath, overwrite: true);
    }

    /// <summary>A line on the agent's standard input, e.g. a Notification in protobuf JSON.</summary>
    public void SendLine(string line)
    {
        _process!.StandardInput.WriteLine(line);
        _process.StandardInput.Flush();
    }

    public async Task InitializeAsync()
    {
        WriteState(state =>
        {
            state.AccessToken = AccessToken;
            state.ScheduledScan = new ScheduleScanEvent { NextScanTime = NextScanTime };
        });

        // The dotnet CLI names itself to the test host; plain "dotnet" from PATH otherwise.
        var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            UseShellExecute = false,
        };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Agent.dll"));
        start.ArgumentList.Add(StatePath);
        _process = Process.Start(start)!;
        // Drained so that the agent never blocks on a full stdout.
        _process.OutputDataReceived += (_, _) => { };
        _process.BeginOutputReadLine();

        var deadline = DateTime.UtcNow.AddSeconds(30);
        while (true)
        {
            try
            {
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(5));
                await UiBridgeClient.GetCoreInfoAsync(cts.Token);
                return;
            }
            catch (Exception) when (DateTime.UtcNow < deadline && !_process.HasExited)
            {
                await Task.Delay(100);
            }
        }
    }

    public Task DisposeAsync()
    {
        if (_process != null)
        {
            _process.Kill(entireProcessTree: true);
            _process.WaitForExit();
            _process.Dispose();
        }
        Directory.Delete(_folder, recursive: true);
        return Task.CompletedTask;
    }
}
