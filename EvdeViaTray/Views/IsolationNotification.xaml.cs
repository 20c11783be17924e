/*
 * Displays an isolation notification window for its view model, with a close button. The
 * constructor binds the window to itself and positions it before the XAML loads.
 * OnSourceInitialized turns the no-activate style on once the handle exists, the first
 * OnContentRendered turns it off, and the ContentRendered handler repositions the window after
 * layout.
 */
using System.Windows;
using EvdeViaTray.ViewModels;

namespace EvdeViaTray.Views
{
    public partial class IsolationNotification : Wpf.Ui.Controls.FluentWindow
    {
        public IsolationNotificationViewModel ViewModel { get; }

        public IsolationNotification(IsolationNotificationViewModel viewModel)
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
            // The base call raises ContentRendered, so any handler for that event runs before the
            // style is reset.
            base.OnContentRendered(e);
            if (isFirstTimeShown)
            {
                isFirstTimeShown = false;
                Utility.WindowManipulation.ModifyNoActivateStyle(this, false);
            }
        }
    }
}
