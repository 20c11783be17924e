// Stand-in for the endpoint agent service, not the agent: it serves the UiBridge request and
// notification pipes on this machine, answering from a JSON state file, so that the console,
// the tray and the tests have something to talk to. It never restarts or starts anything.
//   dotnet run --project stubs/Agent -- <state.json>
// A line on standard input holding a Notification in protobuf JSON is sent to every connected UI.
using System.IO.Pipes;
using Google.Protobuf;
using UiBridge;

namespace AgentStandIn;

internal static class Program
{
    // The names of Utility.UiBridgeUtility (that assembly is WPF, so it is not referenced here).
    private const string RequestPipeName = "UiBridge.Request";
    private const string NotificationPipeName = "UiBridge.Notify";

    private static readonly List<NamedPipeServerStream> _uiClients = new();

    private static async Task<int> Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: dotnet run --project stubs/Agent -- <state.json>");
            return 2;
        }
        var answers = new Answers(Path.GetFullPath(args[0]));
        answers.LoadState(); // a broken state file fails here, not on the first request

        // Each loop creates its first pipe before its first await, so the pipes exist when the
        // line below is printed. A loop that fails ends the program. Several loops wait on each
        // name: on Linux a name stops listening for a moment when its only waiting pipe gets a
        // client, and a client that comes then retries only a second later.
        var loops = Enumerable.Range(0, 4).SelectMany(_ => new[] { ServeRequestsAsync(answers), AcceptUiClientsAsync() }).ToArray();
        Log($"Agent stand-in ready: pipes {RequestPipeName}, {NotificationPipeName}; state {Path.GetFullPath(args[0])}");
        // Console reads block, so they get their own thread. Closed standard input (started in the
        // background, say) ends only this one.
        new Thread(ReadStandardInput) { IsBackground = true }.Start();
        await await Task.WhenAny(loops);
        return 1;
    }

    internal static void Log(string message) => Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {message}");

    private static async Task ServeRequestsAsync(Answers answers)
    {
        while (true)
        {
            var pipe = new NamedPipeServerStream(RequestPipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
                                                 PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            await pipe.WaitForConnectionAsync();
            // One request and one answer per connection; a slow answer does not hold up the next client.
            _ = Task.Run(() => AnswerOne(pipe, answers));
        }
    }

    private static void AnswerOne(NamedPipeServerStream pipe, Answers answers)
    {
        using (pipe)
        {
            try
            {
                var request = UiBridgeRequest.Parser.ParseDelimitedFrom(pipe);
                answers.Answer(request).WriteDelimitedTo(pipe);
                pipe.Flush();
                if (OperatingSystem.IsWindows())
                {
                    pipe.WaitForPipeDrain();
                }
            }
            catch (Exception ex)
            {
                Log($"Request failed: {ex.Message}");
            }
        }
    }

    private static async Task AcceptUiClientsAsync()
    {
        while (true)
        {
            var pipe = new NamedPipeServerStream(NotificationPipeName, PipeDirection.Out, NamedPipeServerStream.MaxAllowedServerInstances,
                                                 PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            await pipe.WaitForConnectionAsync();
            lock (_uiClients)
            {
                _uiClients.Add(pipe);
                Log($"UI connected to {NotificationPipeName} ({_uiClients.Count} connected)");
            }
        }
    }

    private static void ReadStandardInput()
    {
        string? line;
        while ((line = Console.ReadLine()) != null)
        {
            if (string.IsNullOrWhiteSpace(line))
            {
                continue;
            }
            try
            {
                Broadcast(JsonParser.Default.Parse<Notification>(line));
            }
            catch (Exception ex)
            {
                Log($"Not a Notification in protobuf JSON: {ex.Message}");
            }
        }
    }

    internal static void Broadcast(Notification notification)
    {
        lock (_uiClients)
        {
            // A UI that went away is noticed here, when writing to it fails.
            foreach (var pipe in _uiClients.ToList())
            {
                try
                {
                    notification.WriteDelimitedTo(pipe);
                    pipe.Flush();
                }
                catch (Exception)
                {
                    pipe.Dispose();
                    _uiClients.Remove(pipe);
                }
            }
            Log($"Notification {notification.Id} sent to {_uiClients.Count} UI(s)");
        }
    }
}
