/*
 * Displays a sensitive-data alert bound to its view model, with a close button that closes the
 * window. The constructor makes the window its own DataContext and positions it before the XAML
 * loads. The no-activate style is enabled when the native handle is created and disabled after the
 * first render, and the window is positioned again once its content has rendered.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using EvdeViaTray.ViewModels;

namespace EvdeViaTray.Views
{
    /// <summary>
    /// Interaction logic for SensitiveDataAlertNotification.xaml
    /// </summary>
    public partial class SensitiveDataAlertNotification : Wpf.Ui.Controls.FluentWindow
    {
        public SensitiveDataAlertNotificationViewModel ViewModel { get; }

        public SensitiveDataAlertNotification(SensitiveDataAlertNotificationViewModel viewModel)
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
            base.OnContentRendered(e);
            // The flag makes the no-activate style revert on the first render only; later renders
            // leave the style as it is.
            if (isFirstTimeShown)
            {
                isFirstTimeShown = false;
                Utility.WindowManipulation.ModifyNoActivateStyle(this, false);
            }
        }
    }
}
