using System.Security.Principal;

namespace Utility
{
    public static class WindowsIdentityUtility
    {
        /// <summary>
        /// SID string of the user this process runs as, e.g. "S-1-5-21-...".
        /// </summary>
        public static string GetUserSid()
        {
            using var identity = WindowsIdentity.GetCurrent();
            return identity.User?.Value ?? string.Empty;
        }
    }
}
