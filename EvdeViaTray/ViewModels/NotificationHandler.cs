/*
 * Turns incoming notifications into tray popup windows. HandleNotification checks that each
 * notification's event payload matches its Id and filters some events to the current logon session
 * or user. It then asks one of the CreateAction overloads for a delegate and runs that delegate on
 * the application's dispatcher, where every window is found, created, updated or closed. Most
 * event kinds reuse one open window of their type, but application-control detections and process
 * terminations open a new popup each time, up to a cap. The cached logger, user SID and session id
 * are static state shared by these methods.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using log4net;
using UiBridge;
using Utility;
using EvdeViaTray.Views;

namespace EvdeViaTray.ViewModels;

public static class NotificationHandler
{
    /// <summary>
    /// Caps how many popups can be open at once for the two kinds that open a new window per event.
    /// Only windows still listed in the application's Windows collection are counted, so closing
    /// popups frees room.
    /// </summary>
    private const int _maxNumOfPopup = 100;

    /// <summary>
    /// Only the checks and the building of the delegate happen on the caller's thread.
    /// Dispatcher.Invoke blocks until the window work has finished on the UI thread. A notification
    /// whose payload case does not match its Id is logged and dropped without touching the UI.
    /// </summary>
    public static void HandleNotification(Application context, Notification notification)
    {
        _logger.Debug($"Got notification: {notification}");

        Action<Application> onEventReceived;

        switch (notification.Id)
        {
            case NotificationId.Deepfake:
                if (!CheckEventType(notification.Event.EventTypesCase, Notification.Types.Event.EventTypesOneofCase.Deepfake))
                {
                    return;
                }

                onEventReceived = CreateAction(notification.Event.Deepfake);
                break;

            case NotificationId.Isolation:
                if (!CheckEventType(notification.Event.EventTypesCase, Notification.Types.Event.EventTypesOneofCase.Isolation))
                {
                    return;
                }

                onEventReceived = CreateAction(notification.Event.Isolation);
                break;

            case NotificationId.ProcessTermination:
                if (!CheckEventType(notification.Event.EventTypesCase, Notification.Types.Event.EventTypesOneofCase.ProcessTermination))
                {
                    return;
                }

                // Process termination is filtered by logon session only, because no SID is passed
                // here.
                if (!IsNeededToShow(notification.Event.ProcessTermination.LogonSessionId))
                {
                    return;
                }

                onEventReceived = CreateAction(notification.Event.ProcessTermination);
                break;

            case NotificationId.SensitiveDataAlert:
                if (!CheckEventType(notification.Event.EventTypesCase, Notification.Types.Event.EventTypesOneofCase.SensitiveDataAlert))
                {
                    return;
                }

                onEventReceived = CreateAction(notification.Event.SensitiveDataAlert);
                break;

            case NotificationId.Stop:
                _logger.Info($"Received Stop notification. Shutting down application.");
                // Shutdown is dispatched like the other actions, so it runs on the UI thread.
                onEventReceived = e => e.Shutdown();
                break;

            case NotificationId.ThreatDetection:
                // Threat detections also pass the user SID, so when the SID is set, the user match
                // decides and the session id is ignored.
                if (!CheckEventType(notification.Event.EventTypesCase, Notification.Types.Event.EventTypesOneofCase.Detection) ||
                    !IsNeededToShow(notification.Event.Detection.LogonSessionId, notification.Event.Detection.UserSid))
                {
                    return;
                }

                onEventReceived = CreateAction(notification.Event.Detection);
                break;

            default:
                // In Xes console mode, every Id not handled above is ignored, before Remind is
                // even looked at.
                if (App.GetService<IConsoleMode>().Mode == ConsoleModeType.Xes)
                {
                    _logger.Debug("XES console mode. Ignore notification.");
                    return;
                }

                switch (notification.Id)
                {
                    case NotificationId.Remind:
                        _logger.Debug($"Notification Remind");
                        if (!CheckEventType(notification.Event.EventTypesCase, Notification.Types.Event.EventTypesOneofCase.ScheduleScan))
                        {
                            return;
                        }

                        onEventReceived = CreateAction(notification.Event.ScheduleScan);
                        break;
                    default:
                        _logger.Info($"Uninterested Notification ID: {notification.Id}");
                        return;
                }

                break;
        }

        // Every path that reaches here has set onEventReceived, and paths that reject the
        // notification return earlier, so nothing is dispatched for them.
        context.Dispatcher.Invoke(onEventReceived, context);
    }

    /// <summary>
    /// Makes sure the handler reads only the payload property whose oneof case is actually set for
    /// this notification. A mismatch is logged as a warning and reported as false.
    /// </summary>
    private static bool CheckEventType(Notification.Types.Event.EventTypesOneofCase actual, Notification.Types.Event.EventTypesOneofCase expected)
    {
        if (actual != expected)
        {
            _logger.Warn($"Unexpected data type: {actual}, expected: {expected}");
            return false;
        }

        return true;
    }

    private static Action<Application> CreateAction(DetectionEvent detectionEvent)
    {
        // The time is converted when the delegate is built, not when it runs. FromUnixTimeSeconds
        // throws for out-of-range seconds, so that error would surface from HandleNotification
        // before anything is dispatched. For example, Time 0 becomes 1970-01-01 00:00 UTC and is
        // shown in local time.
        var dateUTC = DateTimeOffset.FromUnixTimeSeconds(detectionEvent.Time);
        return detectionEvent.Type switch
        {
            DetectionType.ApplicationControl => context =>
            {
                // Each application-control event gets its own popup. Once 100 of them are open,
                // further events are logged and dropped.
                if (context.Windows.OfType<ApplicationControlNotification>().Count() >= _maxNumOfPopup)
                {
                    _logger.Warn($"{_maxNumOfPopup} AC notification popups have already been shown: Won't show additional popups");
                    return;
                }

                new ApplicationControlNotification(
                        new ApplicationControlNotificationViewModel(
                            detectionEvent.Text,
                            detectionEvent.Name,
                            detectionEvent.Path,
                            dateUTC.LocalDateTime))
                    .Show();
            },
            _ => context =>
            {
                // Other detection types share one window per DetectionType. The first event
                // creates the window, and later events of the same type raise its count and
                // activate it. For example, three anti-malware events give one window with
                // ThreatCount 3, while a web-reputation event opens a second window.
                var view = context.Windows.OfType<ScanDetectionNotification>()
                    .FirstOrDefault(view => view.ViewModel.Type == detectionEvent.Type);
                if (view == null)
                {
                    // Check Detail is disabled in Xes console mode, and this flag is set only when
                    // the window is created.
                    view = new ScanDetectionNotification(
                        new ScanDetectionNotificationViewModel(
                            detectionEvent.Type,
                            detectionEvent.Text,
                            dateUTC.LocalDateTime)
                        {
                            IsCheckDetailEnabled = App.GetService<IConsoleMode>().Mode != ConsoleModeType.Xes
                        });
                    view.Show();
                    return;
                }

                view.ViewModel.AddDetection(dateUTC.LocalDateTime);
                view.Activate();
            },
        };
    }

    private static Action<Application> CreateAction(DeepfakeEvent deepfakeEvent)
    {
        var dateUTC = DateTimeOffset.FromUnixTimeSeconds(deepfakeEvent.Time);
        string message = deepfakeEvent.Text;

        return context =>
        {
            // Only one deepfake window is used: a new event overwrites its time and message
            // instead of stacking another window.
            var view = context.Windows.OfType<DeepfakeNotification>()
                .FirstOrDefault();

            if (view == null)
            {
                view = new DeepfakeNotification(
                    new DeepfakeNotificationViewModel(
                        dateUTC.LocalDateTime,
                        message));
                view.Show();
                return;
            }

            view.ViewModel.DetectionTime = dateUTC.LocalDateTime;
            view.ViewModel.SetMessage(message);
            view.Activate();
        };
    }

    private static Action<Application> CreateAction(IsolationEvent isolationEvent)
    {
        bool isIsolated;
        var isolationTime = DateTimeOffset.FromUnixTimeSeconds(isolationEvent.Time).LocalDateTime;

        // Any status other than Isolated or Restored yields a do-nothing delegate, which is still
        // dispatched but leaves the windows untouched.
        switch (isolationEvent.Status)
        {
            case IsolationStatus.Isolated:
                isIsolated = true;
                break;
            case IsolationStatus.Restored:
                isIsolated = false;
                break;
            default:
                _logger.Warn($"Unexpected isolation status: {isolationEvent.Status}");
                return context => { };
        }

        string message = isolationEvent.Text;

        return context =>
        {
            // A single isolation window is reused. A Restored event after an Isolated one switches
            // the open window's state instead of adding a second window.
            var view = context.Windows.OfType<IsolationNotification>()
                .FirstOrDefault();

            if (view == null)
            {
                view = new IsolationNotification(
                    new IsolationNotificationViewModel(
                        isolationTime,
                        isIsolated,
                        message));
                view.Show();
                return;
            }

            view.ViewModel.IsolationRestoreTime = isolationTime;
            view.ViewModel.SetStatus(isIsolated, message);
            view.Activate();
        };
    }

    private static Action<Application> CreateAction(ProcessTerminationEvent processTerminationEvent)
    {
        var terminationTime = DateTimeOffset.FromUnixTimeSeconds(processTerminationEvent.Time).LocalDateTime;

        return context =>
        {
            // Like application-control popups, each termination opens its own window, capped at
            // 100 open at once.
            if (context.Windows.OfType<ProcessTerminationNotification>().Count() >= _maxNumOfPopup)
            {
                _logger.Warn($"{_maxNumOfPopup} process termination notification popups have already been shown: Won't show additional popups");
                return;
            }

            new ProcessTerminationNotification(new ProcessTerminationNotificationViewModel(processTerminationEvent.Text, processTerminationEvent.ProcessName, terminationTime))
                .Show();
        };
    }

    /// <summary>
    /// With no SID, the match is by logon session. Session 0 matches every session, so an event for
    /// session 0 shows in any tray, while an event for session 2 shows only in a tray running in
    /// session 2. With a SID, the session id is ignored and the SID must equal the current user's,
    /// ignoring case.
    /// </summary>
    private static bool IsNeededToShow(int logonSessionId, string userSid = "")
    {
        if (string.IsNullOrEmpty(userSid))
        {
            _logger.Debug($"Event.LogonSessionId: [{logonSessionId}], current process's sessionId: [{_sessionId}]");

            return logonSessionId == 0 || logonSessionId == _sessionId;
        }

        _logger.Debug($"Event.UserSid: [{userSid}], current process's userSid: [{_userSid}]");

        return string.Compare(userSid, _userSid, StringComparison.OrdinalIgnoreCase) == 0;
    }

    private static Action<Application> CreateAction(SensitiveDataAlertEvent sensitiveDataAlertEvent)
    {
        var dateUTC = DateTimeOffset.FromUnixTimeSeconds(sensitiveDataAlertEvent.Time);
        string message = sensitiveDataAlertEvent.Text;

        return context =>
        {
            // Sensitive-data alerts reuse one window, and the newest alert replaces the shown time
            // and message.
            var view = context.Windows.OfType<SensitiveDataAlertNotification>()
                .FirstOrDefault();

            if (view == null)
            {
                view = new SensitiveDataAlertNotification(
                    new SensitiveDataAlertNotificationViewModel(
                        dateUTC.LocalDateTime,
                        message));
                view.Show();
                return;
            }

            view.ViewModel.Time = dateUTC.LocalDateTime;
            view.ViewModel.Message = message;
            view.Activate();
        };
    }

    private static Action<Application> CreateAction(ScheduleScanEvent scheduleScanEvent)
    {
        return context =>
        {
            var view = context.Windows.OfType<ScheduledScanReminder>()
                .FirstOrDefault();

            // Create opens the single reminder window or refreshes the open one. Cancel closes it
            // if it is open and does nothing otherwise. Any other action is only logged.
            switch (scheduleScanEvent.Action)
            {
                case ScheduleScanAction.Create:
                    if (view == null)
                    {
                        _logger.Debug($"Create new ScheduledScanReminder window.");
                        var vm = new ScheduledScanReminderViewModel();
                        vm.UpdateSetting(scheduleScanEvent);
                        view = new ScheduledScanReminder(vm);
                        view.Show();
                        return;
                    }

                    _logger.Debug($"Update existing ScheduledScanReminder window.");
                    view.ViewModel.UpdateSetting(scheduleScanEvent);
                    view.Activate();

                    break;
                case ScheduleScanAction.Cancel:
                    if (view != null)
                    {
                        _logger.Debug($"Close existing ScheduledScanReminder window.");
                        view.Close();
                    }

                    break;
                default:
                    _logger.Warn($"Unexpected action: {scheduleScanEvent.Action}");
                    break;
            }
        };
    }

    /// <summary>
    /// These are read once when the type is initialized. The SID and session id identify the user
    /// and session this tray process runs under, and IsNeededToShow compares events against them.
    /// </summary>
    private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    private static readonly string _userSid = WindowsIdentityUtility.GetUserSid();
    private static readonly int _sessionId = Process.GetCurrentProcess().SessionId;
}
