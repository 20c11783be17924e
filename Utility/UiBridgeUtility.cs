using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Runtime.InteropServices;
using Google.Protobuf;
using log4net;
using Microsoft.Win32.SafeHandles;

namespace Utility
{
    /// <summary>
    /// Pipe names of the agent service and the check of the server at the other end.
    /// </summary>
    public static class UiBridgeUtility
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        // The agent stand-in (stubs/Agent) names the same pipes. On Linux .NET maps them to Unix
        // domain sockets in the temp folder.
        private const string RequestPipeName = "UiBridge.Request";
        private const string NotificationPipeName = "UiBridge.Notify";

        public static string GetRequestPipeName() => RequestPipeName;

        public static string GetNotificationPipeName() => NotificationPipeName;

        /// <summary>
        /// Called on a connected pipe before anything is read from it. On Windows the server's
        /// process id must name a running process; elsewhere the pipe has only to be connected.
        /// </summary>
        public static bool VerifyPipeServer(NamedPipeClientStream pipe)
        {
            if (!pipe.IsConnected)
            {
                _logger.Error("VerifyPipeServer: pipe is not connected");
                return false;
            }
            if (!OperatingSystem.IsWindows())
            {
                return true;
            }
            if (!GetNamedPipeServerProcessId(pipe.SafePipeHandle, out uint serverProcessId))
            {
                _logger.Error($"GetNamedPipeServerProcessId failed: [{Marshal.GetLastPInvokeError()}]");
                return false;
            }
            try
            {
                // GetProcessById throws when no such process runs.
                using var process = Process.GetProcessById((int)serverProcessId);
                _logger.Debug($"Pipe server: [{serverProcessId}] {process.ProcessName}");
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error($"Pipe server process [{serverProcessId}] not found: [{ex.Message}]");
                return false;
            }
        }

        /// <summary>
        /// Reads one length-delimited message (the framing of WriteDelimitedTo) with async reads,
        /// so that no thread is held while the agent is silent and the token ends the wait. The end
        /// of the pipe throws EndOfStreamException.
        /// </summary>
        internal static async Task<T> ReadDelimitedAsync<T>(Stream stream, MessageParser<T> parser, CancellationToken ct)
            where T : IMessage<T>
        {
            // The length prefix is a varint: 7 bits a byte, the high bit set on all but the last.
            var oneByte = new byte[1];
            int length = 0;
            for (int shift = 0; ; shift += 7)
            {
                if (shift > 28)
                {
                    throw new InvalidDataException("Bad message length on the pipe");
                }
                await stream.ReadExactlyAsync(oneByte, ct);
                length |= (oneByte[0] & 0x7F) << shift;
                if ((oneByte[0] & 0x80) == 0)
                {
                    break;
                }
            }
            var body = new byte[length];
            await stream.ReadExactlyAsync(body, ct);
            return parser.ParseFrom(body);
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetNamedPipeServerProcessId(SafePipeHandle pipe, out uint serverProcessId);
    }
}
