using System.IO;
using System.IO.Pipes;
using System.Reflection;
using Google.Protobuf;
using Empty = Google.Protobuf.WellKnownTypes.Empty;
using log4net;
using UiBridge;

namespace Utility
{
    /// <summary>
    /// Requests to the agent service. Each call opens the request pipe, writes one UiBridgeRequest
    /// and reads one UiBridgeResponse. A call throws when the agent cannot be reached or answers
    /// something else, and OperationCanceledException when the token is cancelled.
    /// </summary>
    public static class UiBridgeClient
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        // Short, so that a missing agent fails within seconds rather than at the caller's timeout.
        private const int ConnectTimeoutMilliseconds = 3000;

        public static async Task<DetectionLogRequestResult> RequestDetectionLogsAsync(string traceId, DetectionType type, CancellationToken ct)
        {
            var request = new UiBridgeRequest { DetectionLogs = new DetectionLogsRequest { TraceId = traceId, Type = type } };
            return (await SendAsync(request, ct)).DetectionLogs;
        }

        public static async Task<ManualScanRequestResult> IssueManualScanRequestAsync(ManualScanAction action, Guid requestId, List<string> targetPaths, CancellationToken ct)
        {
            var scan = new ManualScanRequest { Action = action, RequestId = requestId.ToString() };
            scan.TargetPaths.AddRange(targetPaths);
            return (await SendAsync(new UiBridgeRequest { ManualScan = scan }, ct)).ManualScan;
        }

        public static async Task<bool> RestartOSAsync(RestartRequestReason reason, CancellationToken ct)
        {
            var request = new UiBridgeRequest { RestartOs = new RestartOsRequest { Reason = (int)reason } };
            return (await SendAsync(request, ct)).RestartOs;
        }

        public static async Task<StartTrayResult> RequestStartTrayAsync(bool openConsole, CancellationToken ct)
        {
            var request = new UiBridgeRequest { StartTray = new StartTrayRequest { OpenConsole = openConsole } };
            return (await SendAsync(request, ct)).StartTray;
        }

        public static async Task<ScheduleScanRequestResult> RequestScheduleScanAsync(int delayMinutes, CancellationToken ct)
        {
            var request = new UiBridgeRequest { ScheduleScan = new ScheduleScanRequest { DelayMinutes = delayMinutes } };
            return (await SendAsync(request, ct)).ScheduleScan;
        }

        public static async Task<UnloadRequestResult> UnloadAgentAsync(string accessToken, CancellationToken ct)
        {
            var request = new UiBridgeRequest { UnloadAgent = new UnloadAgentRequest { AccessToken = accessToken } };
            return (await SendAsync(request, ct)).UnloadAgent;
        }

        public static async Task<OpenConsoleRequestResult> RequestOpenConsoleAsync(OpenConsoleAction action, OpenConsoleParam.Types.Param param, CancellationToken ct)
        {
            var request = new UiBridgeRequest { OpenConsole = new OpenConsoleParam { Action = action, Param = param } };
            return (await SendAsync(request, ct)).OpenConsole;
        }

        public static async Task<Dictionary<AgentId, AgentStatusData>> GetAgentStatusAsync(RequestBy requestBy, CancellationToken ct)
        {
            var request = new UiBridgeRequest { AgentStatus = new AgentStatusRequest { RequestBy = requestBy } };
            var response = await SendAsync(request, ct);
            return response.AgentStatus.Statuses.ToDictionary(kv => (AgentId)kv.Key, kv => kv.Value);
        }

        public static async Task<List<KeyValuePair<AgentId, List<ModuleStatusData.Types.Item>>>> GetModuleStatusAsync(CancellationToken ct)
        {
            var response = await SendAsync(new UiBridgeRequest { ModuleStatus = new Empty() }, ct);
            // A proto map has no order; sorting keeps the list the same from one poll to the next.
            return response.ModuleStatus.Statuses
                .OrderBy(kv => kv.Key)
                .Select(kv => new KeyValuePair<AgentId, List<ModuleStatusData.Types.Item>>((AgentId)kv.Key, kv.Value.Items.ToList()))
                .ToList();
        }

        /// <summary>
        /// One entry per source of component info; IsEPP marks the sources whose reputation
        /// services count.
        /// </summary>
        public static async Task<List<(ComponentInfoData Info, bool IsEPP)>> GetComponentInfoAsync(CancellationToken ct)
        {
            var response = await SendAsync(new UiBridgeRequest { ComponentInfo = new Empty() }, ct);
            return response.ComponentInfo.Sources.Select(s => (s.Info ?? new ComponentInfoData(), s.IsEpp)).ToList();
        }

        public static async Task<CoreInfoData> GetCoreInfoAsync(CancellationToken ct)
        {
            return (await SendAsync(new UiBridgeRequest { CoreInfo = new Empty() }, ct)).CoreInfo;
        }

        /// <summary>
        /// Answers when the update has ended (or was declined), so callers give it a long token.
        /// </summary>
        public static async Task<UpdateNowResult> UpdateNowAsync(Guid requestId, CancellationToken ct)
        {
            var request = new UiBridgeRequest { UpdateNow = new UpdateNowRequest { RequestId = requestId.ToString() } };
            return (await SendAsync(request, ct)).UpdateNow;
        }

        public static async Task<bool> StopUpdateNowAsync(Guid requestId, CancellationToken ct)
        {
            var request = new UiBridgeRequest { StopUpdateNow = new UpdateNowRequest { RequestId = requestId.ToString() } };
            return (await SendAsync(request, ct)).StopUpdateNow;
        }

        private static async Task<UiBridgeResponse> SendAsync(UiBridgeRequest request, CancellationToken ct)
        {
            _logger.Debug($"[Enter] SendAsync: {request.CallCase}");
            using var pipe = new NamedPipeClientStream(".", UiBridgeUtility.GetRequestPipeName(), PipeDirection.InOut, PipeOptions.Asynchronous);
            // TimeoutException when no agent listens; OperationCanceledException on the token.
            await pipe.ConnectAsync(ConnectTimeoutMilliseconds, ct);
            if (!UiBridgeUtility.VerifyPipeServer(pipe))
            {
                throw new IOException("The request pipe server is not the agent service");
            }

            request.WriteDelimitedTo(pipe);
            pipe.Flush();
            var response = await UiBridgeUtility.ReadDelimitedAsync(pipe, UiBridgeResponse.Parser, ct);

            if ((int)response.AnswerCase != (int)request.CallCase)
            {
                throw new InvalidDataException($"The agent answered {response.AnswerCase} to {request.CallCase}");
            }
            _logger.Debug($"[Leave] SendAsync: {request.CallCase}");
            return response;
        }
    }
}
