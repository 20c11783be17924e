/*
 * Holds the values shown in a process-termination popup, exposed as observable properties
 * generated from the fields.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;

namespace EvdeViaTray.ViewModels;

public partial class ProcessTerminationNotificationViewModel : ObservableObject
{
    [ObservableProperty]
    private string _message;

    [ObservableProperty]
    private string _processName;

    [ObservableProperty]
    private DateTime _terminationTime;

    [ObservableProperty]
    private bool _isProcessNameVisible;

    public ProcessTerminationNotificationViewModel(string message, string processName, DateTime terminationTime)
    {
        Message = message;
        ProcessName = processName;
        TerminationTime = terminationTime;
        // Only an exactly empty process name hides the process name.
        IsProcessNameVisible = processName != string.Empty;
    }
}
