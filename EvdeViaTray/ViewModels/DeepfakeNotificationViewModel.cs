/*
 * Holds the message and detection time for a deepfake notification. When the given message is null
 * or empty, a localized default replaces it, both at construction and on later SetMessage calls.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using log4net;

using Resources = EvdeViaTray.L10N.Resources;
using System.IO.Pipes;

namespace EvdeViaTray.ViewModels;

public partial class DeepfakeNotificationViewModel : ObservableObject
{
    [ObservableProperty]
    private string _message;
    [ObservableProperty]
    private DateTime _detectionTime;

    public DeepfakeNotificationViewModel(DateTime detectionTime, string message)
    {
        // Assigning the backing fields directly raises no PropertyChanged during construction.
        _message = string.IsNullOrEmpty(message) ? Resources.DeepfakeDefaultMessage : message;
        _detectionTime = detectionTime;
    }

    public void SetMessage(string message)
    {
        // Going through the generated Message property notifies bound views of the new text.
        Message = string.IsNullOrEmpty(message) ? Resources.DeepfakeDefaultMessage : message;
    }
}
