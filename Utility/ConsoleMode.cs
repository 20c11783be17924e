using System.Reflection;
using log4net;
using Microsoft.Win32;

namespace Utility
{
    /// <summary>
    /// The registry value ConsoleMode holds one of these numbers.
    /// </summary>
    public enum ConsoleModeType : uint
    {
        // The console calls the full mode CBMode and the tray OptIn: one mode under two names.
        OptIn = 0,
        CBMode = 0,
        // Tray without reminders and without links into the console.
        Xes = 1,
        // Any other value: the plain tray icon and the two-page console.
    }

    public interface IConsoleMode
    {
        ConsoleModeType Mode { get; }
    }

    /// <summary>
    /// Registered as a singleton, so the mode is read once per process.
    /// </summary>
    public class ConsoleMode : IConsoleMode
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public ConsoleModeType Mode { get; }

        public ConsoleMode()
        {
            uint? mode = RegistryUtility.GetRegistryDwordData(RegistryHive.LocalMachine, RegistryView.Registry32, ConsoleSettingUtility.SettingKey, "ConsoleMode");
            // Without the value the programs run in the full mode.
            Mode = mode.HasValue ? (ConsoleModeType)mode.Value : ConsoleModeType.OptIn;
            _logger.Info($"Console mode: {mode?.ToString() ?? "default"} -> {Mode}");
        }
    }
}
