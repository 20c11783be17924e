/*
 * Shows the outcome of a finished manual scan from its view model. The Done button asks the app's
 * service provider for the manual scan page and returns the shared scan frame to it.
 */
using LottieSharp.WPF;
using System.Windows;
using System.Windows.Controls;
using UiBridge;
using EvdeVia.ViewModels.Pages;

namespace EvdeVia.Views.Pages
{
    /// <summary>
    /// Interaction logic for ScanResult.xaml
    /// </summary>
    public partial class ScanResult : Page
    {
        private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public ScanResultViewModel ViewModel { get; }

        public ManualScanFrame Frame { get; set; }

        public ScanResult(ScanResultViewModel viewModel)
        {
            ViewModel = viewModel;
            // The page itself is the binding source, so XAML bindings reach scan data through
            // ViewModel paths.
            DataContext = this;

            InitializeComponent();
        }

        private void DoneButton_Click(object sender, RoutedEventArgs e)
        {
            ManualScanPage page = App.GetService<ManualScanPage>();
            if (page == null)
            {
                _logger.Error($"Could not get instance of {nameof(ManualScanPage)}.");
                return;
            }
            // Hands the frame on so the next page can navigate too; with a null Frame, nothing
            // navigates.
            page.Frame = this.Frame;
            this.Frame?.manualScanFrame.Navigate(page);
        }
    }
}
