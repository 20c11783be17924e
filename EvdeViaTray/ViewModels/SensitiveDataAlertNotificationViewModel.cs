/*
 * Holds the time and text of a sensitive-data alert for binding; both are set once in the
 * constructor and raise change notifications when reassigned.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace EvdeViaTray.ViewModels
{
    public partial class SensitiveDataAlertNotificationViewModel : ObservableObject
    {
        [ObservableProperty]
        private string _message;

        [ObservableProperty]
        private DateTime _time;

        public SensitiveDataAlertNotificationViewModel(DateTime time, string message)
        {
            _message = message;
            _time = time;
        }
    }
}
