/*
 * Holds the message, name, path and stop time shown in an application-control notification. The
 * primary constructor seeds each field, and ObservableProperty generates a change-notifying
 * property for each one.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using log4net;

using Resources = EvdeViaTray.L10N.Resources;

namespace EvdeViaTray.ViewModels;

public partial class ApplicationControlNotificationViewModel(string message, string name, string path, DateTime stoppedTime) : ObservableObject
{
    [ObservableProperty]
    private string _message = message;
    [ObservableProperty]
    private string _name = name;
    [ObservableProperty]
    private string _path = path;
    [ObservableProperty]
    private DateTime _stoppedTime = stoppedTime;
}
