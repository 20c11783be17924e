/*
 * Displays a process-termination notification for its view model, with a button that closes it.
 * The window is positioned in the constructor before the XAML loads and again once its content
 * renders. The no-activate style is switched on at handle creation and switched off after the
 * first render.
 */
using System.Windows;
using EvdeViaTray.ViewModels;

namespace EvdeViaTray.Views
{
    public partial class ProcessTerminationNotification : Wpf.Ui.Controls.FluentWindow
    {
        public ProcessTerminationNotificationViewModel ViewModel { get; }

        public ProcessTerminationNotification(ProcessTerminationNotificationViewModel viewModel)
        {
            ViewModel = viewModel;
            DataContext = this;
            Utility.WindowManipulation.AdjustInitialNotificationPosition(this);
            InitializeComponent();
        }

        /// <summary>
        /// Guards OnContentRendered so the no-activate style is cleared on the first render only,
        /// and not on later ones.
        /// </summary>
        private bool isFirstTimeShown = true;

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            Utility.WindowManipulation.AdjustNotificationPosition(this);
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
