/*
 * Displays an application-control notification bound to its view model and closed by its close
 * button. Placement is set twice: once in the constructor before the XAML loads, and again after
 * the content renders. The no-activate style is turned on when the native window handle is created
 * and turned off after the first render.
 */
using System.Windows;
using EvdeViaTray.ViewModels;

namespace EvdeViaTray.Views
{
    public partial class ApplicationControlNotification : Wpf.Ui.Controls.FluentWindow
    {
        public ApplicationControlNotificationViewModel ViewModel { get; }

        public ApplicationControlNotification(ApplicationControlNotificationViewModel viewModel)
        {
            ViewModel = viewModel;
            // XAML bindings resolve against the window itself, so they reach the view model
            // through the ViewModel property.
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
            base.OnContentRendered(e);
            if (isFirstTimeShown)
            {
                isFirstTimeShown = false;
                Utility.WindowManipulation.ModifyNoActivateStyle(this, false);
            }
        }
    }
}
