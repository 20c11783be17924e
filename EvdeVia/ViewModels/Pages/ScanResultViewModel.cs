/*
 * Turns a manual scan outcome into the three bound strings a result page shows: an image URI, a
 * summary line and a detail line. The constructor picks all three at once through
 * GetResultResources and assigns them by tuple deconstruction, so each generated property setter
 * raises its change notification.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Windows.Controls;
using UiBridge;
using EvdeVia.L10N;

namespace EvdeVia.ViewModels.Pages
{
    public partial class ScanResultViewModel : ObservableObject
    {
        /// <summary>
        /// Starts on the success image, but the constructor overwrites it at once.
        /// </summary>
        [ObservableProperty] private string _resultImageUri = _actionResultSuccessImgUri;
        [ObservableProperty] private string _resultSummary = "";
        [ObservableProperty] private string _resultDetail = "";

        private const string _actionResultSuccessImgUri = @"pack://application:,,,/Assets/action_result_success.png";
        private const string _actionResultErrorImgUri = @"pack://application:,,,/Assets/action_result_error.png";

        public ScanResultViewModel(ManualScanResult scanResult, int fileScannedCount = 0, TimeSpan? timeElapsed = null)
        {
            (ResultImageUri, ResultSummary, ResultDetail) = GetResultResources(scanResult, fileScannedCount, timeElapsed);
        }

        /// <summary>
        /// Completed and stopped scans use the success image and put the file count and elapsed
        /// time into their detail text. Error and any other value get the error image and fixed
        /// texts.
        /// </summary>
        private (string, string, string) GetResultResources(ManualScanResult scanResult, int fileScannedCount, TimeSpan? timeElapsed)
        {
            switch (scanResult)
            {
                case ManualScanResult.SuccessScanCompleted:
                    // A null timeElapsed becomes a null format argument, which string.Format
                    // renders as empty. For example, 1 h 2 min 3 s gives 01:02:03.
                    return (_actionResultSuccessImgUri, Resources.ScanResultSummarySuccess, string.Format(Resources.ScanResultDetailSuccess, fileScannedCount, timeElapsed?.ToString(@"hh\:mm\:ss")));
                case ManualScanResult.Error:
                    return (_actionResultErrorImgUri, Resources.ScanResultSummaryError, Resources.ScanResultDetailError);
                case ManualScanResult.SuccessScanStopped:
                    return (_actionResultSuccessImgUri, Resources.ScanResultSummaryScanStopped, string.Format(Resources.ScanResultDetailStopped, fileScannedCount, timeElapsed?.ToString(@"hh\:mm\:ss")));
                default:
                    return (_actionResultErrorImgUri, Resources.ScanResultSummaryError, Resources.ScanResultDetailError);
            }
        }
    }
}
