using System.IO;

namespace Utility
{
    public static class PathUtility
    {
        /// <summary>
        /// The console and the tray are installed in one folder, so this is the folder of the running
        /// program, without a trailing separator.
        /// </summary>
        public static string GetConsoleExeDirectory()
        {
            return Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory);
        }
    }
}
