using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using EvdeVia.ViewModels.Pages;
using Wpf.Ui;
using Wpf.Ui.Appearance;
using Wpf.Ui.Controls;

namespace EvdeVia.Views.Pages
{
    /// <summary>
    /// Interaction logic for Scanning.xaml
    /// </summary>
    public partial class Scanning : Page
    {
        private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public ScanningViewModel ViewModel { get; }

        /// <summary>
        /// Shared by the stop confirmation dialog and the scan-end paths; it is canceled and
        /// disposed once, guarded by _IsDisposed.
        /// </summary>
        private CancellationTokenSource StopScanDialogCts { get; } = new CancellationTokenSource();

        private bool _IsDisposed = false;

        public  ManualScanFrame Frame { get; set; }

        public Scanning(ScanningViewModel viewModel)
        {
            this.ViewModel = viewModel;
            // Must be set before StartScan runs in Page_Initialized, since ScanFinished is raised
            // through this dispatcher.
            ViewModel.UiDispatcher = this.Dispatcher; // Give ViewModel access to Dispatcher so it can raise events on the UI Thread
            // Subscribed in the constructor, before Page_Initialized starts the scan, so a result
            // that arrives quickly is not missed.
            ViewModel.ScanFinished += ViewModel_ScanFinished;
            DataContext = this;
            InitializeComponent();
        }


        private async void Page_Initialized(object sender, EventArgs e)
        {
            // Follows the MVVM model so the view (Page) doesn't directly access data
            // in the VM (ViewModel). Instead the VM exposes an aynchronous function
            // to perform the work. This Page (view) also performs UI navigation.

            // Tell the VM to perform back-end work to trigger manual scan.
            // Wait for result so we know if scan request was accepted or rejected.
            bool scanRequestAccepted = await ViewModel.StartScan();

            // If back-end rejected the scan request,
            // navigate to failure screen.
            if (scanRequestAccepted == false)
            {
                NavigateToFailurePage();
            }
        }


        /// <summary>
        /// Either shows an "already running" dialog and returns to the start page, or opens a
        /// result page chosen by whether anything was detected.
        /// </summary>
        private async void ViewModel_ScanFinished(object sender, ScanFinishedEventArgs e)
        {
            // If race condition occurred,
            // tell user that a scan was already in progress.
            if (e.ScanResult == UiBridge.ManualScanResult.ScanAlreadyRunning ||
                e.ScanResult == UiBridge.ManualScanResult.UpdateAlreadyRunning)
            {
                // Get dialog service instance
                var contentDialogService = App.GetService<IContentDialogService>();
                if (contentDialogService == null)
                {
                    _logger.Error($"Could not get instance of {nameof(ContentDialogService)}.");
                    return;
                }

                // Clear dialog vars
                string summary = "";
                string content = "";

                // Populate dialog vars with dialog strings
                if (e.ScanResult == UiBridge.ManualScanResult.ScanAlreadyRunning)
                {
                    summary = L10N.Resources.ScanResultSummaryAlreadyRunning;
                    content = L10N.Resources.ScanResultDetailAlreadyRunning;
                }
                else if (e.ScanResult == UiBridge.ManualScanResult.UpdateAlreadyRunning)
                {
                    summary = L10N.Resources.ScanResultSummaryUpdateAlreadyRunning;
                    content = L10N.Resources.ScanResultDetailUpdateAlreadyRunning;
                }

                var messageBox = new Wpf.Ui.Controls.ContentDialog
                {
                    Title = summary,
                    Content = content,
                    CloseButtonText = L10N.Resources.ScanResultCloseButton,
                    DialogMaxWidth = 540,
                };

                // Show dialog
                var dialogCts = new CancellationTokenSource();
                // Waits until the user closes the dialog before leaving this page, so the message
                // stays visible.
                await contentDialogService.ShowAsync(messageBox, dialogCts.Token);

                // Dispose dialog token source
                dialogCts.Dispose();

                // Cancel scan confirmation dialog.
                // Dispose it to prevent ContentDialogService from trying to raise the corresponding Canceled hander
                // on the destoyed instance, which causes a crash.
                if (!_IsDisposed)
                {
                    // The source is canceled and disposed only once, whichever path runs first; a
                    // second Cancel on a disposed source would throw ObjectDisposedException, so
                    // the flag must be set together with Dispose.
                    StopScanDialogCts.Cancel();
                    StopScanDialogCts.Dispose();
                    _IsDisposed = true;
                }

                // Navigate back to start scan page.
                var manualScanPage = App.GetService<ManualScanPage>();
                if (manualScanPage == null)
                {
                    _logger.Error($"Could not get instance of {nameof(ManualScanPage)}.");
                    return;
                }
                manualScanPage.Frame = this.Frame;
                // Frame may be null; the page is then not shown, but the shared ManualScanPage
                // instance still keeps the assigned Frame.
                this.Frame?.manualScanFrame.Navigate(manualScanPage);

                return;
            }


            // Cancel scan confirmation dialog.
            // Dispose it to prevent ContentDialogService from trying to raise the corresponding Canceled hander
            // on the destoyed instance, which causes a crash.
            if (!_IsDisposed)
            {
                // Runs before navigating away so an open stop confirmation dialog is closed; once
                // this page is gone its dialog has nothing valid to return to.
                StopScanDialogCts.Cancel();
                StopScanDialogCts.Dispose();
                _IsDisposed = true;
            }

            if (e.HasDetection == true)
            {
                // RequestId and LogDbPath are passed only to the detection page, which needs them
                // to look up the detections of this scan.
                ScanResultWithDetectionViewModel  viewModelWithDetection = new ScanResultWithDetectionViewModel(e.ScanResult, e.FilesScannedCount, e.TimeElapsed, ViewModel.RequestId.ToString(), e.LogDbPath);
                ScanResultWithDetection detectionResultPage = new ScanResultWithDetection(viewModelWithDetection);
                detectionResultPage.Frame = this.Frame;
                this.Frame?.manualScanFrame.Navigate(detectionResultPage);
            }
            else
            {
                ScanResult page = new ScanResult(new ScanResultViewModel(e.ScanResult, e.FilesScannedCount, e.TimeElapsed));
                page.Frame = this.Frame;
                this.Frame?.manualScanFrame.Navigate(page);
            }
        }


        private void NavigateToFailurePage()
        {
            // Cancel scan confirmation dialog.
            // Dispose it to prevent ContentDialogService from trying to raise the corresponding Canceled hander
            // on the destoyed instance, which causes a crash.
            if (!_IsDisposed)
            {
                StopScanDialogCts.Cancel();
                StopScanDialogCts.Dispose();
                _IsDisposed = true;
            }

            // Go to page that displays failure message.
            ScanResult page = new ScanResult(new ScanResultViewModel(UiBridge.ManualScanResult.FailureGeneric, 0, null));
            page.Frame = this.Frame;
            this.Frame?.manualScanFrame.Navigate(page);
        }


        /// <summary>
        /// Asks for confirmation before stopping; it returns silently if no dialog service is
        /// available.
        /// </summary>
        private async void btnScanStop_Click(object sender, RoutedEventArgs e)
        {
            // Get dialog service instance
            var contentDialogService = App.GetService<IContentDialogService>();
            if (contentDialogService == null)
            {
                return;
            }


            // Show dialog to ask user if they really want to do this
            var messageBox = new Wpf.Ui.Controls.ContentDialog
            {
                Title = L10N.Resources.ScanStopDialogTitle,
                Content = L10N.Resources.ScanStopDialogContent,
                CloseButtonText = L10N.Resources.ScanStopDialogGoBackButton,
                PrimaryButtonText = L10N.Resources.ScanStopDialogStopButton,
            };
            ContentDialogResult dialogResult;

            try
            {
                // Awaited with the page-wide token so a scan finishing or failing while this
                // dialog is open cancels it; that cancellation surfaces as
                // OperationCanceledException below.
                dialogResult = await contentDialogService.ShowAsync(messageBox, StopScanDialogCts.Token);
            }
            catch (OperationCanceledException ex)
            {
                // A canceled dialog means the scan already ended and navigation is under way, so
                // no stop request is sent.
                _logger.Debug($"Stop scan confirmation dialog was canceled: [{ex.Message}]");
                return;
            }


            // If user clicks yes, 
            // stop the manual scan
            if (dialogResult == ContentDialogResult.Primary)
            {
                await ViewModel.StopScan();
            }
        }


        private async void btnScanPause_Click(object sender, RoutedEventArgs e)
        {
            // One button toggles between pausing and resuming; the view model holds the current
            // state.
            await ViewModel.PauseOrResumeScan();
        }
    }
}
