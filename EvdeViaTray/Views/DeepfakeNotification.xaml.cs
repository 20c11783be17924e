/*
 * Displays a deepfake notification window for its view model, closed by the close button. It
 * positions itself before the XAML loads and enables the no-activate style once the window handle
 * exists. After the first render it repositions itself and disables that style.
 */
using System.Windows;
using EvdeViaTray.ViewModels;

namespace EvdeViaTray.Views
{
    public partial class DeepfakeNotification : Wpf.Ui.Controls.FluentWindow
    {
        public DeepfakeNotificationViewModel ViewModel { get; }

        public DeepfakeNotification(DeepfakeNotificationViewModel viewModel)
        {
            ViewModel = viewModel;
            DataContext = this;
            Utility.WindowManipulation.AdjustInitialNotificationPosition(this);
            InitializeComponent();
        }

        /// <summary>
        /// Cleared on the first OnContentRendered call, so the no-activate style is switched off
        /// only once.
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
