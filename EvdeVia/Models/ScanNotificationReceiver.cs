using System.Reflection;
using log4net;
using UiBridge;
using Utility;

namespace EvdeVia.Models
{
    /// <summary>
    /// Manual scan progress and end from the agent, on a notification pipe connection of its own
    /// between Start and Stop. ScanNotificationReceived is raised on the pipe's reading thread.
    /// </summary>
    public class ScanNotificationReceiver
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly UiBridgeNotifyRecvClient _client = new(UiBridgeUtility.GetNotificationPipeName, UiBridgeUtility.VerifyPipeServer);
        private bool _isStarted;

        public event Action<ManualScanEvent>? ScanNotificationReceived;

        public ScanNotificationReceiver()
        {
            _client.OnNotify += OnNotify;
        }

        public bool IsStarted() => _isStarted;

        public void Start()
        {
            _logger.Debug("[Enter] Start");
            _isStarted = true;
            _client.Start();
        }

        public void Stop()
        {
            _logger.Debug("[Enter] Stop");
            _isStarted = false;
            // The scanning page stops the receiver from inside its handler of the last event, while
            // the pipe's thread waits for that handler: waiting here for that thread to end would
            // hang the UI until the client's stop timeout. Events that arrive later are dropped.
            Task.Run(_client.Stop);
        }

        private void OnNotify(Notification notification)
        {
            // Every UI gets every notification; only the manual scan's concern this receiver.
            if (!_isStarted || notification.Id != NotificationId.ManualScan)
            {
                return;
            }
            if (notification.Event?.EventTypesCase != Notification.Types.Event.EventTypesOneofCase.ManualScan)
            {
                _logger.Error($"Unexpected notification event type: {notification.Event?.EventTypesCase}");
                return;
            }
            ScanNotificationReceived?.Invoke(notification.Event.ManualScan);
        }
    }
}
