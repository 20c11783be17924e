using CommunityToolkit.Mvvm.ComponentModel;
using log4net;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using UiBridge;
using Utility;
using EvdeVia.L10N;

namespace EvdeVia.ViewModels.Pages
{
    public partial class ComponentUpdatingViewModel : ObservableObject
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public event EventHandler<UpdateFinishedEventArgs>? UpdateFinished;

        /// <summary>
        /// The agent answers update now only when the update has ended, so its wait is long.
        /// </summary>
        private const int _updateTimeoutMin = 60;
        /// <summary>
        /// Timeout in minutes for the stop request.
        /// </summary>
        private const int _stopTimeoutMin = 1;

        public Dispatcher? UiDispatcher { get; set; }
        public Guid RequestId { get; }

        private Stopwatch ElapsedTime { get; } = new Stopwatch();
        private DispatcherTimer Timer { get; } = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };

        // View update properties.
        [ObservableProperty] private string _updateStatusContent = Resources.UpdatingUpdating;
        [ObservableProperty] private string _timeElapsed = TimeSpan.Zero.ToString(@"hh\:mm\:ss");
        [ObservableProperty] private bool _isStopBtnEnabled = true;

        public ComponentUpdatingViewModel(Guid requestId)
        {
            RequestId = requestId;
            Timer.Tick += Timer_Tick;
        }

        /// <summary>
        /// Returns when the update has ended; UpdateFinished then carries its result. A request that
        /// fails counts as a failed update, whose result page offers retry.
        /// </summary>
        public async Task StartUpdateNow()
        {
            _logger.Debug($"[Enter] StartUpdateNow [{RequestId}]");
            ElapsedTime.Start();
            Timer.Start();

            using CancellationTokenSource cts = new CancellationTokenSource(TimeSpan.FromMinutes(_updateTimeoutMin));
            var result = UpdateNowResult.Unspecified;
            try
            {
                result = await UiBridgeClient.UpdateNowAsync(RequestId, cts.Token);
            }
            catch (Exception ex)
            {
                _logger.Error($"Failed to UpdateNowAsync [{ex.Message}]");
            }

            ElapsedTime.Stop();
            Timer.Stop();
            _logger.Debug($"[Leave] StartUpdateNow [{RequestId}] Result [{result}] Elapsed [{ElapsedTime.Elapsed}]");

            UiDispatcher?.Invoke(() =>
            {
                UpdateFinished?.Invoke(this, new UpdateFinishedEventArgs(result, ElapsedTime.Elapsed));
            });
        }

        /// <summary>
        /// Success only means the agent is stopping the update; the page finishes when StartUpdateNow
        /// returns with UpdateAndScanStopped.
        /// </summary>
        public async Task StopUpdateNow()
        {
            _logger.Debug($"[Enter] StopUpdateNow [{RequestId}]");
            UpdateStatusContent = Resources.UpdatingStoppingUpdate;
            IsStopBtnEnabled = false;

            using CancellationTokenSource cts = new CancellationTokenSource(TimeSpan.FromMinutes(_stopTimeoutMin));
            var stopped = false;
            try
            {
                stopped = await UiBridgeClient.StopUpdateNowAsync(RequestId, cts.Token);
            }
            catch (Exception ex)
            {
                _logger.Error($"Failed to StopUpdateNowAsync [{ex.Message}]");
            }

            if (!stopped)
            {
                // The update goes on, so the user may stop it again.
                UpdateStatusContent = Resources.UpdatingUpdating;
                IsStopBtnEnabled = true;
            }
            _logger.Debug($"[Leave] StopUpdateNow [{RequestId}] Stopped [{stopped}]");
        }

        private void Timer_Tick(object? sender, EventArgs e)
        {
            // The timer ticks on the UI thread that created it.
            TimeElapsed = ElapsedTime.Elapsed.ToString(@"hh\:mm\:ss");
        }
    }
}
