/*
 * Displays a scan-detection notification whose threat-count text and detail button open the agent
 * console, filtered to the detection type. The threat count's gray foreground doubles as its
 * disabled state: the constructor grays it when the view model disallows details, and
 * OnCheckDetail grays it while a request is pending, so the click handler ignores it. Requests go
 * through ShowDetectionLogsPageAsync, which returns a result code instead of throwing, and any
 * result other than success shows a modal error dialog. Positioning and the no-activate style
 * follow the same startup sequence as the other notification windows.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using UiBridge;
using EvdeViaTray.ViewModels;
using log4net;
using Utility;
using Utility.Views.Windows;
using EvdeViaTray.L10N;
using System.Reflection;

namespace EvdeViaTray.Views
{
    public partial class ScanDetectionNotification : Wpf.Ui.Controls.FluentWindow
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public ScanDetectionNotificationViewModel ViewModel { get; }

        public ScanDetectionNotification(ScanDetectionNotificationViewModel viewModel)
        {
            ViewModel = viewModel;
            DataContext = this;
            Utility.WindowManipulation.AdjustInitialNotificationPosition(this);
            InitializeComponent();
            if (!viewModel.IsCheckDetailEnabled)
            {
                ThreatCountTextBlock.Foreground = Brushes.Gray;
                ThreatCountTextBlock.Cursor = Cursors.Arrow;
            }
        }

        private bool isFirstTimeShown = true;

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            Utility.WindowManipulation.AdjustNotificationPosition(this);
        }

        private async void ThreatCount_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Compares against the shared Brushes.Gray instance by reference, which matches
            // because every place that grays the text assigns that same instance.
            if (ThreatCountTextBlock.Foreground == Brushes.Gray)
            {
                return;
            }

            await OnCheckDetail();
        }

        private async void btnCheckDetail_Click(object sender, RoutedEventArgs e)
        {
            await OnCheckDetail();
        }

        private async Task OnCheckDetail()
        {
            var originalCursor = ThreatCountTextBlock.Cursor;
            var originalForeground = ThreatCountTextBlock.Foreground;
            // Both entry points are disabled before the await, so repeated clicks cannot start a
            // second console request while one is pending.
            ThreatCountTextBlock.Cursor = Cursors.Arrow;
            ThreatCountTextBlock.Foreground = Brushes.Gray;
            btnCheckDetail.IsEnabled = false;

            OpenConsoleRequestResult result = await ShowDetectionLogsPageAsync();
 
            // The dialog is owned by this window, and ShowDialog blocks here until the user
            // dismisses it.
            if (result != OpenConsoleRequestResult.Success)
            {
                _logger.Error($"ShowDetectionLogsPageAsync failed: [{result}]");
                new SimpleErrorDialog()
                {
                    Owner = this,
                    ErrorMessage = L10N.Resources.DetectionLogFetchError,
                    ErrorMessageDetail = L10N.Resources.DetectionLogFetchErrorDetail,
                    CloseButtonText = L10N.Resources.CloseBtn
                }.ShowDialog();
            }

            // Restores the saved values rather than fixed ones, so text grayed in the constructor
            // stays gray and unclickable.
            ThreatCountTextBlock.Cursor = originalCursor;
            ThreatCountTextBlock.Foreground = originalForeground;
            btnCheckDetail.IsEnabled = true;
        }

        private async Task<OpenConsoleRequestResult> ShowDetectionLogsPageAsync()
        {
            // The request is cancelled after one minute, and the source is disposed only when the
            // method returns after the await.
            using var cts = new CancellationTokenSource(TimeSpan.FromMinutes(1));
            // Stays InvalidParameter when the call throws or times out, and the caller treats that
            // as a failure.
            OpenConsoleRequestResult result = OpenConsoleRequestResult.InvalidParameter;
            try
            {
                OpenConsoleParam.Types.Param value = new()
                {
                    LogFilter = new()
                    {
                        DetectionType = ViewModel.Type
                    }
                };

                result = await UiBridgeClient.RequestOpenConsoleAsync(OpenConsoleAction.OpenAgentConsole, value, cts.Token);
            }
            catch (OperationCanceledException e)
            {
                _logger.Error($"Timeout in RequestOpenConsoleAsync: [{e.Message}]");
            }
            catch (Exception e)
            {
                _logger.Error($"Exception in RequestOpenConsoleAsync: [{e.Message}]");
            }

            return result;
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
