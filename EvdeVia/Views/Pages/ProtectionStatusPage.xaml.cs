/*
 * Shows protection status, alert summary and scheduled-scan status, polling only while the page is
 * loaded. Two bordered areas act as click targets: a press sets a flag, leaving the area clears
 * it, and a release navigates through MainWindow only when the flag is set and that area's data is
 * not still awaited. The restart button asks UiBridgeClient to restart the OS with a reason taken
 * from the overall status, allows it one minute, and shows an error dialog whenever the request
 * does not return true.
 */
using log4net;
using System.Reflection;
using System.Windows.Input;
using Utility;
using Utility.Models;
using Utility.Views.Windows;
using EvdeVia.L10N;
using EvdeVia.ViewModels.Pages;
using EvdeVia.Views.Windows;

namespace EvdeVia.Views.Pages
{
    ///  <summary>
    ///  Interaction logic for ProtectionStatusPage.xaml
    ///  </summary>
    public partial class ProtectionStatusPage
    {
        public ProtectionStatusViewModel ViewModel
        {
            get;
        }

        public ProtectionStatusPage(ProtectionStatusViewModel viewModel)
        {
            ViewModel = viewModel;
            ViewModel.UiDispatcher = Dispatcher;
            DataContext = this;

            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // To avoid distinguishing the content is freezed or really updated,
            // clear the content at loading.
            ViewModel.ClearProtectionStatus();
            ViewModel.ClearAlertSummary();
            ViewModel.ClearScheduleScanStatus();
            ViewModel.StatusReceiver.StartPolling();
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // Both flags are reset on unload, so a press recorded before leaving cannot trigger
            // navigation on a later release.
            _isButtonDownedInBorderPolicy = false;
            _isButtonDownedInBorderAlert = false;
            ViewModel.StatusReceiver.StopPolling();
        }

        #region policy pc
        /// <summary>
        /// A click counts only when both the press and the release happen inside the border with no
        /// MouseLeave between them; a release after a press elsewhere does nothing.
        /// </summary>
        public void BorderPolicy_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _isButtonDownedInBorderPolicy = true;
        }

        public void BorderPolicy_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // While IsWaitingAssignedPolicyInfo is true, the release is ignored and the flag stays
            // set.
            if (_isButtonDownedInBorderPolicy && !ViewModel.IsWaitingAssignedPolicyInfo)
            {
                _isButtonDownedInBorderPolicy = false;
                var main = (MainWindow)System.Windows.Application.Current.MainWindow;
                main.Navigate(typeof(PolicyConnectionOptInPage));
            }
        }

        public void BorderPolicy_MouseLeave(object sender, MouseEventArgs e)
        {
            _isButtonDownedInBorderPolicy = false;
        }
        #endregion

        #region border alert
        private void BorderAlert_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _isButtonDownedInBorderAlert = true;
        }

        private void BorderAlert_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Same pattern as the policy border: navigation to DetectionLogsPage needs a press
            // inside the border and alert summary info no longer awaited.
            if (_isButtonDownedInBorderAlert && !ViewModel.IsWaitingAlertSummaryInfo)
            {
                _isButtonDownedInBorderAlert = false;
                var mainWindow = (MainWindow)System.Windows.Application.Current.MainWindow;
                mainWindow.Navigate(typeof(DetectionLogsPage));
            }
        }

        private void BorderAlert_MouseLeave(object sender, MouseEventArgs e)
        {
            _isButtonDownedInBorderAlert = false;
        }
        #endregion

        #region restart now
        private async void ButtonRestartNow_Click(object sender, RoutedEventArgs e)
        {
            _logger.Info("[Enter] ButtonRestartNow_Click...");
            // The button stays disabled while the request is awaited, and it is re-enabled at the
            // end whatever the outcome.
            RestartNowButton.IsEnabled = false;
            // The token source cancels after one minute. That cancellation surfaces as
            // OperationCanceledException and is logged as a timeout.
            using var cts = new CancellationTokenSource(TimeSpan.FromMinutes(1));
            var ret = false;
            try
            {
                UiBridge.RestartRequestReason reason;
                // Warning maps to BUFFER_OVERFLOW_DETECTED, Error maps to DEVICE_DRIVER_ERROR, and
                // any other status maps to NA.
                switch (ViewModel.OverallStatus)
                {
                    case OverallProtectionStatus.Status.Warning:
                        reason = UiBridge.RestartRequestReason.BUFFER_OVERFLOW_DETECTED;
                        break;
                    case OverallProtectionStatus.Status.Error:
                        reason = UiBridge.RestartRequestReason.DEVICE_DRIVER_ERROR;
                        break;
                    default:
                        reason = UiBridge.RestartRequestReason.NA;
                        break;
                }

                ret = await UiBridgeClient.RestartOSAsync(reason, cts.Token);
            }
            catch (OperationCanceledException ex)
            {
                _logger.Error("Timeout in RestartOSAsync: [" + ex.Message + "]");
            }
            catch (Exception ex)
            {
                _logger.Error("Exception in RestartOSAsync: [" + ex.Message + "]");
            }

            // ret stays false after a timeout or any exception, so the same dialog covers a false
            // result, a timeout and any other failure.
            if (!ret)
            {
                var errorDialog = new SimpleErrorDialog
                {
                    Owner = System.Windows.Application.Current.MainWindow,
                    ErrorMessage = L10N.Resources.RestartErrorMessage,
                    ErrorMessageDetail = L10N.Resources.RestartErrorMessageDetail,
                    CloseButtonText = L10N.Resources.Close,
                };
                errorDialog.ShowDialog();
            }

            RestartNowButton.IsEnabled = true;
            _logger.Info("[Leave] ButtonRestartNow_Click...");
        }
        #endregion

        /// <summary>
        /// Press-tracking flags for the two clickable borders. Each is set on mouse down and
        /// cleared on leave, on successful navigation or on page unload.
        /// </summary>
        private bool _isButtonDownedInBorderPolicy = false;
        private bool _isButtonDownedInBorderAlert = false;

        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);
    }
}
