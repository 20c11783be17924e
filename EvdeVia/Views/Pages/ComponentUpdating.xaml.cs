/*
 * Runs one update request and moves the user on according to its result. Initialization starts the
 * update through the view model, and the view model's UpdateFinished event picks the next page.
 * Success and unlisted results go to the result page, and a stopped run returns to opt-in. A
 * declined request (update or scan already running) shows an explanatory dialog first, then
 * returns to opt-in. The Stop button opens a confirmation dialog tied to StopUpdateDialogCts,
 * which is cancelled when the page leaves so that an open confirmation closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Wpf.Ui.Controls;
using Wpf.Ui;

using EvdeVia.ViewModels.Pages;
using System.Reflection;
using log4net;

namespace EvdeVia.Views.Pages
{
    public partial class ComponentUpdating : Page
    {
        private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public ComponentUpdatingViewModel ViewModel { get;  }

        #region Private Properties
        /// <summary>
        /// One source per page, shared by the stop-confirmation dialog and the UpdateFinished
        /// handler; cancelling it aborts a pending confirmation.
        /// </summary>
        private System.Threading.CancellationTokenSource StopUpdateDialogCts { get; } = new();
        private ComponentUpdateFrame Frame { get; }
        #endregion Private Properties

        #region Constructors
        public ComponentUpdating(ComponentUpdatingViewModel viewModel, ComponentUpdateFrame frame)
        {
            ViewModel = viewModel;
            ViewModel.UiDispatcher = this.Dispatcher;
            // Subscribed before InitializeComponent, because the Initialized handler that starts
            // the update runs during that call.
            ViewModel.UpdateFinished += ViewModel_UpdateFinished;
            Frame = frame;

            DataContext = this;

            InitializeComponent();
        }
        #endregion Constructors

        /// <summary>
        /// Exposes the view model's request id so callers can tell which request this page
        /// represents.
        /// </summary>
        public Guid GetRequestId()
        {
            return ViewModel.RequestId;
        }

        /// <summary>
        /// Starts the update once the page is initialized, before it is loaded or shown.
        /// </summary>
        private async void Page_Initialized(object sender, EventArgs e)
        {
            await ViewModel.StartUpdateNow();
        }

        private async void ViewModel_UpdateFinished(object sender, UpdateFinishedEventArgs e)
        {
            _logger.Debug($"Got UpdateFinished event. Result: [{e.UpdateResult}]");

            // For declined results, the confirmation token stays alive while the declined dialog
            // is shown and is cancelled only afterwards. Every other result cancels it here.
            if ((e.UpdateResult != UiBridge.UpdateNowResult.UpdateRequestDeclined) &&
                (e.UpdateResult != UiBridge.UpdateNowResult.ScanRequestDeclined))
            {
                // We are going to leave the StopUpdatingDialog so release the cancellationToken and cancel any operations.
                StopUpdateDialogCts.Cancel();
                StopUpdateDialogCts.Dispose();
            }

            // For example, UpdateNowSuccessful builds a result page from that value and navigates
            // to it.
            if (e.UpdateResult == UiBridge.UpdateNowResult.UpdateNowSuccessful)
            {
                ComponentUpdateResult view = new ComponentUpdateResult(new ComponentUpdateResultViewModel(e.UpdateResult), Frame);
                Frame.Navigate(view);
            }
            else if (e.UpdateResult == UiBridge.UpdateNowResult.UpdateRequestDeclined ||
                e.UpdateResult == UiBridge.UpdateNowResult.ScanRequestDeclined)
            {

                IContentDialogService? contentDialogService = App.GetService<IContentDialogService>();
                // Without the dialog service, the handler logs and stays on this page.
                if (contentDialogService == null)
                {
                    _logger.Error("Could not get instance of ContentDialogService.");
                    return;
                }

                // Only the two declined values reach this branch, so one of the following
                // assignments always replaces these empty defaults.
                string title = "";
                string content = "";
                if (e.UpdateResult == UiBridge.UpdateNowResult.UpdateRequestDeclined)
                {
                    title = EvdeVia.L10N.Resources.UpdateResultSummaryAlreadyRunning;
                    content = EvdeVia.L10N.Resources.UpdateResultDetailAlreadyRunning;
                }
                else if (e.UpdateResult == UiBridge.UpdateNowResult.ScanRequestDeclined)
                {
                    title = EvdeVia.L10N.Resources.UpdateResultSummaryScanAlreadyRunning;
                    content = EvdeVia.L10N.Resources.UpdateResultDetailScanAlreadyRunning;
                }

                ContentDialog updateFailedDialog = new()
                {
                    Title = title,
                    Content = content,
                    CloseButtonText = EvdeVia.L10N.Resources.UpdateResultCloseButton,
                    DialogMaxWidth = 540
                };

                // The declined dialog uses its own token source, separate from
                // StopUpdateDialogCts, and disposes it once the dialog closes.
                System.Threading.CancellationTokenSource cts = new();
                await contentDialogService.ShowAsync(updateFailedDialog, cts.Token);
                cts.Dispose();

                // We are leaving the ComponentUpdating page so release the cancellationToken and cancel any operations.
                StopUpdateDialogCts.Cancel();
                StopUpdateDialogCts.Dispose();

                ComponentUpdateOptInPage optInView = new(new(), Frame);
                Frame.Navigate(optInView);
            }
            else if (e.UpdateResult == UiBridge.UpdateNowResult.UpdateAndScanStopped)
            {
                // A run stopped by the user returns straight to opt-in, with no dialog.
                ComponentUpdateOptInPage optInView = new(new(), Frame);
                Frame.Navigate(optInView);
            }
            else
            {
                // All other result cases go to the error result page
                ComponentUpdateResult view = new ComponentUpdateResult(new ComponentUpdateResultViewModel(e.UpdateResult), Frame);
                Frame.Navigate(view);
            }
        }

        /// <summary>
        /// Asks for confirmation before stopping the running update.
        /// </summary>
        private async void btnUpdateStop_Click(object sender, RoutedEventArgs e)
        {
            IContentDialogService? contentDialogService = App.GetService<IContentDialogService>();
            if (contentDialogService == null)
            {
                _logger.Error("Could not get ContentDialogService instance.");
                return;
            }

            ContentDialog dialog = new()
            {
                Title = EvdeVia.L10N.Resources.UpdatingStopDlgTitle,
                Content = EvdeVia.L10N.Resources.UpdatingStopDlgContent,
                CloseButtonText = EvdeVia.L10N.Resources.UpdatingStopDlgGoBackButton,
                PrimaryButtonText = EvdeVia.L10N.Resources.UpdatingStopDlgStopButton,
            };

            ContentDialogResult result;
            try
            {
                // If the page leaves while this dialog is open, the token is cancelled and
                // ShowAsync throws OperationCanceledException, handled below.
                result = await contentDialogService.ShowAsync(dialog, StopUpdateDialogCts.Token);
            }
            catch (OperationCanceledException oce)
            {
                _logger.Debug($"Stop update confirmation dialog was canceled: [{oce.Message}]");
                // A cancelled confirmation leaves the update untouched.
                return;
            }

            // Only the Stop (primary) button stops the update; Go back or closing the dialog does
            // nothing.
            if (result == ContentDialogResult.Primary)
            {
                await ViewModel.StopUpdateNow();
            }
        }

    }
}
