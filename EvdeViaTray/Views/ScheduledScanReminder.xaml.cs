/*
 * Displays a scheduled-scan reminder whose buttons close the window and then ask the view model to
 * delay or skip the scan. Window placement and the no-activate style follow the same constructor,
 * handle-creation and first-render sequence as the other notification windows.
 */
using System.Windows;
using EvdeViaTray.ViewModels;
using static EvdeViaTray.ViewModels.ScheduledScanReminderViewModel;

namespace EvdeViaTray.Views
{
    public partial class ScheduledScanReminder : Wpf.Ui.Controls.FluentWindow
    {
        public ScheduledScanReminderViewModel ViewModel { get; }

        public ScheduledScanReminder(ScheduledScanReminderViewModel viewModel)
        {
            ViewModel = viewModel;
            DataContext = this;
            Utility.WindowManipulation.AdjustInitialNotificationPosition(this);
            InitializeComponent();
        }

        private bool isFirstTimeShown = true;

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            Utility.WindowManipulation.AdjustNotificationPosition(this);
        }

        private async void btnDelay_Click(object sender, RoutedEventArgs e)
        {
            // Closing comes first, so the reminder disappears at once; the request then runs on
            // the view model, which this handler still holds after the window has closed.
            this.Close();
            await ViewModel.RequestDelay();
        }

        private async void btnSkip_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            // Same order as the delay handler: close, then request.
            await ViewModel.RequestSkip();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            Utility.WindowManipulation.ModifyNoActivateStyle(this, true);
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            if (isFirstTimeShown)
            {
                isFirstTimeShown = false;
                Utility.WindowManipulation.ModifyNoActivateStyle(this, false);
            }
        }
    }
}
