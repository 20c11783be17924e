using Microsoft.Win32;

namespace Utility
{
    /// <summary>
    /// Reads the settings that the installer and the policy write to the registry.
    /// </summary>
    public static class RegistryUtility
    {
        /// <summary>
        /// Returns null when the key or the value is missing, or when the value is not a DWORD.
        /// </summary>
        public static uint? GetRegistryDwordData(RegistryHive hive, RegistryView view, string subKey, string valueName)
        {
            // Where there is no registry every value is missing, so callers take their defaults.
            if (!OperatingSystem.IsWindows())
            {
                return null;
            }

            using var baseKey = RegistryKey.OpenBaseKey(hive, view);
            using var key = baseKey.OpenSubKey(subKey);
            // A DWORD comes back as a signed int; values above int.MaxValue keep their bits.
            if (key?.GetValue(valueName) is int data)
            {
                return unchecked((uint)data);
            }
            return null;
        }
    }
}
