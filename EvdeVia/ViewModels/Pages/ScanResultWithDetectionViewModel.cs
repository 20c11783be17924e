/*
 * Shows the result of a manual scan that found threats. The constructor fixes the summary and
 * detail texts from the scan's outcome. LoadScanDetectionsAsync then reads this scan's
 * anti-malware rows from the agent's log file on a pool thread, counts them per result category,
 * and sets the grid list and count summary through UiDispatcher. The result image is always the
 * error image.
 */
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using log4net;
using UiBridge;
using EvdeVia.L10N;
using EvdeVia.Models;

namespace EvdeVia.ViewModels.Pages
{
    public partial class ScanResultWithDetectionViewModel : ObservableObject
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const string _actionResultErrorImgUri = @"pack://application:,,,/Assets/action_result_error.png";

        /// <summary>
        /// Must be set before LoadScanDetectionsAsync for the list and summary to be assigned; when
        /// it is null the loaded results are dropped.
        /// </summary>
        public Dispatcher? UiDispatcher { get; set; }

        // Threats were found, whatever the scan's result.
        [ObservableProperty] private string _resultImageUri = _actionResultErrorImgUri;
        [ObservableProperty] private string _resultSummary = "";
        [ObservableProperty] private string _resultDetail = "";
        [ObservableProperty] private ObservableCollection<AntiMalwareLog> _detections = [];
        [ObservableProperty] private string _detectionCountSummary = "";

        /// <summary>
        /// Matched against AntiMalwareLog.TraceId to pick this scan's rows.
        /// </summary>
        private readonly string _requestId;
        private readonly string _logDbPath;

        /// <summary>
        /// Only the texts are computed here; the detections stay empty until
        /// LoadScanDetectionsAsync is awaited.
        /// </summary>
        public ScanResultWithDetectionViewModel(ManualScanResult scanResult, int filesScannedCount, TimeSpan timeElapsed, string requestId, string logDbPath)
        {
            _requestId = requestId;
            _logDbPath = logDbPath;
            (ResultSummary, ResultDetail) = GetResultResources(scanResult, filesScannedCount, timeElapsed);
        }

        /// <summary>
        /// Reads the detections of this scan from the agent's log file. A file that cannot be read
        /// leaves the list empty; the summary still says that threats were found.
        /// </summary>
        public async Task LoadScanDetectionsAsync()
        {
            _logger.Debug($"[Enter] LoadScanDetectionsAsync [{_requestId}]");
            // Stays empty when reading throws, which gives an empty grid and an empty count
            // summary.
            List<AntiMalwareLog> detections = [];
            try
            {
                // ConfigureAwait(false) lets the rest run off the UI thread, so the bound
                // properties are set only inside UiDispatcher.Invoke.
                detections = await Task.Run(ReadScanDetections).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                _logger.Error($"Failed to read the detections of the scan: [{e.Message}]");
            }

            // Every category is seeded at zero, so the increments below never meet a missing key
            // and empty categories can be filtered out. For example, two Quarantined rows and one
            // Deleted row give All=3, Quarantined=2 and Deleted=1; every other category stays zero
            // and is left out.
            var counts = Enum.GetValues<DetectionResultType>().ToDictionary(type => type, type => 0);
            foreach (var detection in detections)
            {
                // Each row counts twice, once in All and once in its own category, so All always
                // equals the number of rows.
                counts[DetectionResultType.All]++;
                counts[GetDetectionResultType(detection.Result)]++;
            }
            // Only the categories that occur are listed, "All" first.
            var summary = string.Join("   ", counts.Where(kv => kv.Value > 0).Select(kv => string.Format(GetCountFormat(kv.Key), kv.Value)));

            UiDispatcher?.Invoke(() =>
            {
                // A new collection is assigned instead of filling the old one, so the generated
                // property raises its change notification once.
                Detections = new ObservableCollection<AntiMalwareLog>(detections);
                DetectionCountSummary = summary;
            });
            _logger.Debug($"[Leave] LoadScanDetectionsAsync [{detections.Count}]");
        }

        private List<AntiMalwareLog> ReadScanDetections()
        {
            // The context is disposed only after ToList has materialized the query, so the rows
            // stay usable once the file is closed.
            using var dbContext = new DetectionLogDbContext(_logDbPath);
            // The file may hold other detections than this scan's.
            return dbContext.AntiMalwareLogSet.Where(x => x.TraceId == _requestId).OrderByDescending(x => x.Time).ToList();
        }

        /// <summary>
        /// Cleaned and Clean share one category, as do Passed and Pass; any value not listed falls
        /// into Other.
        /// </summary>
        private static DetectionResultType GetDetectionResultType(AntiMalwareRecord.Types.Result result)
        {
            return result switch
            {
                AntiMalwareRecord.Types.Result.Cleaned or AntiMalwareRecord.Types.Result.Clean => DetectionResultType.Cleaned,
                AntiMalwareRecord.Types.Result.Deleted => DetectionResultType.Deleted,
                AntiMalwareRecord.Types.Result.Quarantined => DetectionResultType.Quarantined,
                AntiMalwareRecord.Types.Result.Passed or AntiMalwareRecord.Types.Result.Pass => DetectionResultType.Passed,
                AntiMalwareRecord.Types.Result.Renamed => DetectionResultType.Renamed,
                // "action_required action and manual action"
                AntiMalwareRecord.Types.Result.ActionRequired or AntiMalwareRecord.Types.Result.WaitingManual => DetectionResultType.ActionRequired,
                _ => DetectionResultType.Other,
            };
        }

        /// <summary>
        /// The returned text is used as a composite format with the count as its only argument.
        /// </summary>
        private static string GetCountFormat(DetectionResultType type)
        {
            return type switch
            {
                DetectionResultType.All => Resources.AllWithCount,
                DetectionResultType.Cleaned => Resources.DetectionActionItemCleaned,
                DetectionResultType.Deleted => Resources.DetectionActionItemDeleted,
                DetectionResultType.Quarantined => Resources.DetectionActionItemQuarantined,
                DetectionResultType.Passed => Resources.DetectionActionItemPassed,
                DetectionResultType.Renamed => Resources.DetectionActionItemRenamed,
                DetectionResultType.ActionRequired => Resources.DetectionActionItemActionRequired,
                _ => Resources.DetectionActionItemOthers,
            };
        }

        /// <summary>
        /// Returns (summary, detail). For a completed scan of 1200 files that ran 1 hour 2 minutes
        /// 5 seconds, the detail is formatted with 1200 and "01:02:05".
        /// </summary>
        private static (string, string) GetResultResources(ManualScanResult scanResult, int filesScannedCount, TimeSpan timeElapsed)
        {
            switch (scanResult)
            {
                case ManualScanResult.SuccessScanCompleted:
                    return (Resources.ScanResultSummaryCompleteWithDetection, string.Format(Resources.ScanResultDetailSuccess, filesScannedCount, timeElapsed.ToString(@"hh\:mm\:ss")));
                case ManualScanResult.SuccessScanStopped:
                    return (Resources.ScanResultSummaryScanStoppedWithDetection, string.Format(Resources.ScanResultDetailStopped, filesScannedCount, timeElapsed.ToString(@"hh\:mm\:ss")));
                // As on ScanResultViewModel, any other result is shown as an error.
                default:
                    return (Resources.ScanResultSummaryError, Resources.ScanResultDetailError);
            }
        }
    }
}
