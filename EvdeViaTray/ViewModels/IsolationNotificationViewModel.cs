/*
 * Supplies the title, message, time label and time for a notification about isolating or
 * restoring, choosing localized texts by the isolated flag. The constructor fills the fields
 * directly, while SetStatus later swaps title, message and label through the generated properties
 * and leaves the time as it was.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using log4net;

using Resources = EvdeViaTray.L10N.Resources;

namespace EvdeViaTray.ViewModels;

public partial class IsolationNotificationViewModel : ObservableObject
{
    [ObservableProperty]
    private string _title;
    [ObservableProperty]
    private string _message;
    [ObservableProperty]
    private string _timeLabel;
    [ObservableProperty]
    private DateTime _isolationRestoreTime;

    public IsolationNotificationViewModel(DateTime isolationRestoreTime, bool isIsolated, string message)
    {
        _title = isIsolated ? Resources.IsolationTitle : Resources.RestoreTitle;
        // A caller's message is used only when isolated and non-empty; a restore always shows the
        // default restore text and ignores the message.
        _message = isIsolated ? (string.IsNullOrEmpty(message) ? Resources.IsolationDefaultMessage : message) : Resources.RestoreDefaultMessage;
        _timeLabel = isIsolated ? Resources.IsolationTimeLabel : Resources.RestoreTimeLabel;
        _isolationRestoreTime = isolationRestoreTime;
    }

    public void SetStatus(bool isIsolated, string message)
    {
        Title = isIsolated ? Resources.IsolationTitle : Resources.RestoreTitle;
        Message = isIsolated ? (string.IsNullOrEmpty(message) ? Resources.IsolationDefaultMessage : message) : Resources.RestoreDefaultMessage;
        TimeLabel = isIsolated ? Resources.IsolationTimeLabel : Resources.RestoreTimeLabel;
    }
}
