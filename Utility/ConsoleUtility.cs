using System.Diagnostics;
using System.IO;
using System.Reflection;
using log4net;

namespace Utility
{
    public static class ConsoleUtility
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const string ConsoleProcessName = "EvdeVia";
        private const string ConsoleExeName = "EvdeVia.exe";

        /// <summary>
        /// Brings the console of this session forward, or starts it from its folder when none runs.
        /// Never throws: callers await it from event handlers.
        /// </summary>
        public static async Task LaunchConsoleAsync()
        {
            _logger.Info("[Enter] LaunchConsoleAsync...");
            try
            {
                // Looking up processes and starting one take a moment; the tray's UI thread does not
                // wait for them.
                await Task.Run(() =>
                {
                    int sessionId = Process.GetCurrentProcess().SessionId;
                    foreach (var process in Process.GetProcessesByName(ConsoleProcessName))
                    {
                        using (process)
                        {
                            // Consoles of other users' sessions are not ours to show.
                            if (process.SessionId == sessionId)
                            {
                                _logger.Info($"Console already runs: [{process.Id}]");
                                WindowManipulation.BringWindowToFront(process.MainWindowHandle, true);
                                return;
                            }
                        }
                    }

                    string consoleExeDir = PathUtility.GetConsoleExeDirectory();
                    var startInfo = new ProcessStartInfo(Path.Combine(consoleExeDir, ConsoleExeName))
                    {
                        WorkingDirectory = consoleExeDir,
                        UseShellExecute = false,
                    };
                    using var started = Process.Start(startInfo);
                    _logger.Info($"Console started: [{started?.Id}]");
                });
            }
            catch (Exception ex)
            {
                _logger.Error($"Exception in LaunchConsoleAsync: [{ex.Message}]");
            }
            _logger.Info("[Leave] LaunchConsoleAsync...");
        }
    }
}
