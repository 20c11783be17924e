using System.Reflection;
using log4net;
using Microsoft.Win32;

namespace Utility
{
    /// <summary>
    /// Policy settings of the console and the tray.
    /// </summary>
    public static class ConsoleSettingUtility
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        // The settings sit beside V1ESAgent, which the console reads from the same key.
        internal const string SettingKey = @"SOFTWARE\AlmeZo\TMSecurityService\VOM\UiBridge";

        public static bool IsAllowToLaunch()
        {
            bool allowed = IsAllowed("AllowToLaunch");
            _logger.Debug($"IsAllowToLaunch: {allowed}");
            return allowed;
        }

        /// <summary>
        /// Read on every call, so a changed policy applies without a restart.
        /// </summary>
        public static bool IsAllowToUnload()
        {
            bool allowed = IsAllowed("AllowToUnload");
            _logger.Debug($"IsAllowToUnload: {allowed}");
            return allowed;
        }

        // Only 0 forbids; a missing value allows, as on a machine without the policy.
        private static bool IsAllowed(string valueName)
        {
            return RegistryUtility.GetRegistryDwordData(RegistryHive.LocalMachine, RegistryView.Registry32, SettingKey, valueName) != 0;
        }
    }
}
