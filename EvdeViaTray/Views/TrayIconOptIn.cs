/*
 * Shows the Windows Forms notification-area icon and its context menu, keeping both in step with a
 * TrayIconOptInViewModel. The constructor subscribes to the view model's PropertyChanged;
 * Initialize then builds the menu and icon, gives the view model the WPF dispatcher and starts
 * both receivers polling, and Uninitialize stops them and disposes the icon. Status changes swap
 * the icon and tooltip, while busy and enabled flags gate the Scan and Update items. Menu clicks
 * launch the console, send an open-console request with a one-minute timeout and report failure in
 * a dialog, or show modal windows on the dispatcher.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using Utility;
using UiBridge;
using EvdeViaTray.ViewModels;
using Utility.Models;
using System.Resources;
using EvdeViaTray.L10N;
using Utility.Views.Windows;

namespace EvdeViaTray.Views;

public class TrayIconOptIn
{
    private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    /// <summary>
    /// Wraps _logger with a ten-minute interval; only the debug line that UpdateMenuItem writes on
    /// every flag change goes through it.
    /// </summary>
    private readonly ThrottledLogger _throttledLogger;
    /// <summary>
    /// These paths are relative, so new Icon resolves them against the process's current directory
    /// and throws if the file is not found there.
    /// </summary>
    const String trayNormalIcon = @"Assets/system_tray_Normal_2x.ico";
    const String trayAbnormalIcon = @"Assets/system_tray_Abnormal_2x.ico";
    const String trayNeutralIcon = @"Assets/trend.ico";
    TrayIconOptInViewModel _viewModel;
    NotifyIcon _notifyIcon = new NotifyIcon();
    ContextMenuStrip _menu = new ContextMenuStrip();
    /// <summary>
    /// Stays null until Initialize; the click handlers use ?. so their windows and dialogs are
    /// skipped before then.
    /// </summary>
    System.Windows.Application _app;
    /// <summary>
    /// These items stay null until InitializeTrayIcon runs, which is why every handler and
    /// UpdateMenuItem checks them first.
    /// </summary>
    ToolStripItem _menuItemOpen;
    ToolStripItem _menuItemScan;
    ToolStripItem _menuItemUpdate;
    ToolStripItem _menuItemAbout;
    ToolStripItem _menuItemExit;

    public TrayIconOptIn(TrayIconOptInViewModel viewModel)
    {
        _viewModel = viewModel;
        // Subscribing here means a change raised before Initialize already reaches the handler;
        // UpdateMenuItem skips its null items then, and UpdateTrayIcon only changes the
        // still-hidden icon.
        _viewModel.PropertyChanged += ViewModel_PropertyChanged;
        _throttledLogger = new ThrottledLogger(_logger, TimeSpan.FromMinutes(10));
    }

    public void Initialize(System.Windows.Application app)
    {
        _app = app;

        // The icon and menu are built first, and the view model gets the dispatcher before either
        // receiver starts polling.
        InitializeTrayIcon();

        _viewModel.UiDispatcher = app.Dispatcher;
        _viewModel.Receiver.StartPolling();
        _viewModel.FeatureStatusReceiver.StartPolling();
    }

    public void Uninitialize()
    {
        // Both receivers stop before the NotifyIcon is disposed, which removes it from the
        // notification area.
        _viewModel.Receiver.StopPolling();
        _viewModel.FeatureStatusReceiver.StopPolling();

        _notifyIcon.Dispose();
    }

    private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Status drives the icon and tooltip, the five busy and enabled flags recompute the
        // Enabled state of Scan and Update, and any other property name is ignored.
        if (e.PropertyName == nameof(TrayIconOptInViewModel.Status))
        {
            UpdateTrayIcon();
        }

        if (e.PropertyName == nameof(TrayIconOptInViewModel.IsUpdating) ||
            e.PropertyName == nameof(TrayIconOptInViewModel.IsScanning) ||
            e.PropertyName == nameof(TrayIconOptInViewModel.IsAMEnabled) ||
            e.PropertyName == nameof(TrayIconOptInViewModel.IsScannerRunning) ||
            e.PropertyName == nameof(TrayIconOptInViewModel.IsUpdateEnabled))
        {
            UpdateMenuItem();
        }
    }

    private void InitializeTrayIcon()
    {
        _menuItemOpen = _menu.Items.Add(Resources.ContextMenuOpen, null, (s, e) => OnOpenClicked());
        _menuItemScan = _menu.Items.Add(Resources.ContextMenuScan, null, (s, e) => OnScanClicked());
        _menuItemUpdate = _menu.Items.Add(Resources.ContextMenuUpdate, null, (s, e) => OnUpdateClicked());
        _menu.Items.Add(new ToolStripSeparator());
        // Exit is added after the separator and before About, so the menu reads Open, Scan,
        // Update, separator, Exit, About.
        _menuItemExit = _menu.Items.Add(Resources.ContextMenuExit, null, (s, e) => OnExitClicked());
        _menuItemAbout = _menu.Items.Add(Resources.ContextMenuAbout, null, (s, e) => OnAboutClicked());
        // An icon is set before Visible because a NotifyIcon with no Icon does not appear.
        _notifyIcon.Icon = new Icon(trayNeutralIcon);
        _notifyIcon.Visible = true;
        _notifyIcon.ContextMenuStrip = _menu;
        // A left double click raises MouseClick and then MouseDoubleClick, so this handler runs
        // once for each event and launches the console only for the first.
        _notifyIcon.MouseClick += OnIconClicked;
        _notifyIcon.MouseDoubleClick += OnIconClicked;

        // Applies the current Status at once, since PropertyChanged only reports later changes;
        // the neutral icon just set is then disposed as the replaced one.
        UpdateTrayIcon();
    }

    /// <summary>
    /// Normal, Scanning and Updating show the normal icon, and NoData shows the neutral icon. Every
    /// other listed status shows the abnormal icon. Each change loads a new Icon from file and
    /// releases the replaced one. Tooltip texts must fit NotifyIcon's length limit or the Text
    /// setter throws.
    /// </summary>
    private void UpdateTrayIcon()
    {
        // using var disposes the old Icon only when the method returns, after the new one is
        // assigned, so the NotifyIcon never holds a disposed icon.
        using var replacedIcon = _notifyIcon.Icon;
        switch (_viewModel.Status)
        {
            case OverallProtectionStatus.Status.Normal:
                _notifyIcon.Icon = new Icon(trayNormalIcon);
                _notifyIcon.Text = Resources.TrayIconTooltipOnline;
                break;
            case OverallProtectionStatus.Status.Restarting:
                _notifyIcon.Icon = new Icon(trayAbnormalIcon);
                _notifyIcon.Text = Resources.TrayIconTooltipOffline;
                break;
            case OverallProtectionStatus.Status.Isolating:
                _notifyIcon.Icon = new Icon(trayAbnormalIcon);
                _notifyIcon.Text = Resources.TrayIconTooltipIsolated;
                break;
            case OverallProtectionStatus.Status.NoData:
                _notifyIcon.Icon = new Icon(trayNeutralIcon);
                _notifyIcon.Text = Resources.TrayIconTooltipNoData;
                break;
            case OverallProtectionStatus.Status.Disabled:
                _notifyIcon.Icon = new Icon(trayAbnormalIcon);
                _notifyIcon.Text = Resources.TrayIconTooltipDisabled;
                break;
            case OverallProtectionStatus.Status.RestartFix:
                _notifyIcon.Icon = new Icon(trayAbnormalIcon);
                _notifyIcon.Text = Resources.TrayIconTooltipRestartFix;
                break;
            case OverallProtectionStatus.Status.RestartUpdate:
                _notifyIcon.Icon = new Icon(trayAbnormalIcon);
                _notifyIcon.Text = Resources.TrayIconTooltipRestartUpdate;
                break;
            case OverallProtectionStatus.Status.Risk:
                _notifyIcon.Icon = new Icon(trayAbnormalIcon);
                _notifyIcon.Text = Resources.TrayIconTooltipRisk;
                break;
            case OverallProtectionStatus.Status.Scanning:
                _notifyIcon.Icon = new Icon(trayNormalIcon);
                _notifyIcon.Text = Resources.TrayIconTooltipScanning;
                break;
            case OverallProtectionStatus.Status.SmartScanUnavailable:
                _notifyIcon.Icon = new Icon(trayAbnormalIcon);
                _notifyIcon.Text = Resources.TrayIconTooltipSmartScanUnavailable;
                break;
            case OverallProtectionStatus.Status.Updating:
                _notifyIcon.Icon = new Icon(trayNormalIcon);
                _notifyIcon.Text = Resources.TrayIconTooltipUpdating;
                break;
            // A status value not listed above falls back to the NoData look.
            default:
                _notifyIcon.Icon = new Icon(trayNeutralIcon);
                _notifyIcon.Text = Resources.TrayIconTooltipNoData;
                break;
        }
    }

    private void UpdateMenuItem()
    {
        // The message is built inside a lambda and passed with the method name, so the string is
        // formatted only if the throttled logger invokes it.
        _throttledLogger.Debug(() =>
        {
            return $"UpdateMenuItem() - IsAMEnabled[{_viewModel.IsAMEnabled}], IsScannerRunning[{_viewModel.IsScannerRunning}], IsUpdating[{_viewModel.IsUpdating}], IsScanning[{_viewModel.IsScanning}], IsUpdateEnabled[{_viewModel.IsUpdateEnabled}]";
        }, nameof(UpdateMenuItem));
        if (_menuItemScan != null)
        {
            // Scan is enabled only when protection is on, the scanner runs and nothing is updating
            // or scanning; for example, IsAMEnabled true, IsScannerRunning true and IsUpdating
            // true disables it.
            if (!_viewModel.IsAMEnabled || !_viewModel.IsScannerRunning || _viewModel.IsUpdating || _viewModel.IsScanning)
            {
                _menuItemScan.Enabled = false;
            }
            else
            {
                _menuItemScan.Enabled = true;
            }
        }

        if (_menuItemUpdate != null)
        {
            // Update ignores protection and scanner state; it needs IsUpdateEnabled and no update
            // or scan in progress.
            if (!_viewModel.IsUpdateEnabled || _viewModel.IsUpdating || _viewModel.IsScanning)
            {
                _menuItemUpdate.Enabled = false;
            }
            else
            {
                _menuItemUpdate.Enabled = true;
            }
        }
    }

    private async void OnIconClicked(object sender, MouseEventArgs e)
    {
        _logger.Info($"[Enter] OnIconClicked... [{sender}][{e}]");

        if (e.Button == System.Windows.Forms.MouseButtons.Left && e.Clicks < 2)
        {
            await ConsoleUtility.LaunchConsoleAsync();
        }
        else if (e.Button == System.Windows.Forms.MouseButtons.Right)
        {
            if (_menuItemExit != null)
            {
                // Each right click refreshes Exit's visibility from the console setting, so a
                // change in that setting shows up without restarting.
                _menuItemExit.Visible = ConsoleSettingUtility.IsAllowToUnload();
            }
        }

        _logger.Info($"[Leave] OnIconClicked...");
    }

    private void OnExitClicked()
    {
        _logger.Info($"[Enter] OnExitClicked...");

        // Exit closes nothing itself; it opens AccessTokenInputWindow, which decides what happens
        // next.
        if (_menuItemExit == null)
            return;

        // Invoke is synchronous, so the item stays disabled until the modal window closes, and
        // then the handler returns.
        _app?.Dispatcher.Invoke(() =>
        {
            _menuItemExit.Enabled = false;

            AccessTokenInputWindow window = new AccessTokenInputWindow();
            window.ShowDialog();

            _menuItemExit.Enabled = true;
        });

        _logger.Info($"[Leave] OnExitClicked...");
    }

    private void OnAboutClicked()
    {
        if (_menuItemAbout == null)
            return;

        // Same pattern as Exit: the item is disabled while the modal About window is open, so a
        // second click cannot open another one.
        _app?.Dispatcher.Invoke(() =>
        {
            _menuItemAbout.Enabled = false;

            AboutWindow window = new AboutWindow();
            window.ShowDialog();

            _menuItemAbout.Enabled = true;
        });
    }

    private async void OnOpenClicked()
    {
        // Does the same as a single left click on the icon.
        await ConsoleUtility.LaunchConsoleAsync();
    }

    private async void OnScanClicked()
    {
        _logger.Info($"[Enter] OnScanClicked...");

        if (_menuItemScan == null)
            return;

        // Disabling the item during the request stops a second scan request until this one
        // finishes or times out.
        _menuItemScan.Enabled = false;

        // The token source cancels itself after one minute, and that cancellation is caught below
        // and logged as a timeout.
        using (var cts = new CancellationTokenSource(TimeSpan.FromMinutes(1)))
        {
            // Starting at Unknown means a timeout or any other exception leaves a non-Success
            // result and falls through to the error dialog.
            UiBridge.OpenConsoleRequestResult result = UiBridge.OpenConsoleRequestResult.Unknown;
            try
            {
                result = await UiBridgeClient.RequestOpenConsoleAsync(UiBridge.OpenConsoleAction.Scan, new UiBridge.OpenConsoleParam.Types.Param(), cts.Token);
            }
            catch (OperationCanceledException oce)
            {
                _logger.Error($"Timeout in RequestOpenConsoleAsync: [{oce.Message}]");
            }
            catch (Exception ex)
            {
                _logger.Error($"Exception in RequestOpenConsoleAsync: [{ex.Message}]");
            }
            if (result != UiBridge.OpenConsoleRequestResult.Success)
            {
                _logger.Error($"RequestOpenConsoleAsync failed: [{result}]");
                // The modal dialog runs on the WPF dispatcher, and Invoke waits for it to close
                // before the item is re-enabled.
                _app?.Dispatcher.Invoke(() =>
                {
                    SimpleErrorDialog errorDialog = new SimpleErrorDialog()
                    {
                        ErrorMessage = Resources.ContextMenuScanFailTitle,
                        ErrorMessageDetail = Resources.ContextMenuFailDescription,
                        CloseButtonText = Resources.CloseBtn,
                    };
                    // Hooked before ShowDialog so the dialog is placed as soon as its window
                    // handle exists.
                    errorDialog.SourceInitialized += ErrorDialog_SourceInitialized;
                    errorDialog.ShowDialog();
                });
            }

            // Sets Enabled to true whatever the view model's flags say; the next flag change
            // recomputes it through UpdateMenuItem.
            _menuItemScan.Enabled = true;

            _logger.Info($"[Leave] OnScanClicked...");
        }
    }

    private async void OnUpdateClicked()
    {
        _logger.Info($"[Enter] OnUpdateClicked...");

        if (_menuItemUpdate == null)
            return;

        // Mirrors OnScanClicked, sending the Update action and showing the update failure title;
        // the same one-minute timeout and Unknown default apply.
        _menuItemUpdate.Enabled = false;

        using (var cts = new CancellationTokenSource(TimeSpan.FromMinutes(1)))
        {
            UiBridge.OpenConsoleRequestResult result = UiBridge.OpenConsoleRequestResult.Unknown;
            try
            {
                result = await UiBridgeClient.RequestOpenConsoleAsync(UiBridge.OpenConsoleAction.Update, new UiBridge.OpenConsoleParam.Types.Param(), cts.Token);
            }
            catch (OperationCanceledException oce)
            {
                _logger.Error($"Timeout in RequestOpenConsoleAsync: [{oce.Message}]");
            }
            catch (Exception ex)
            {
                _logger.Error($"Exception in RequestOpenConsoleAsync: [{ex.Message}]");
            }
            if (result != UiBridge.OpenConsoleRequestResult.Success)
            {
                _logger.Error($"RequestOpenConsoleAsync failed: [{result}]");

                _app?.Dispatcher.Invoke(() =>
                {
                    SimpleErrorDialog errorDialog = new SimpleErrorDialog()
                    {
                        ErrorMessage = Resources.ContextMenuUpdateFailTitle,
                        ErrorMessageDetail = Resources.ContextMenuFailDescription,
                        CloseButtonText = Resources.CloseBtn,
                    };
                    errorDialog.SourceInitialized += ErrorDialog_SourceInitialized;
                    errorDialog.ShowDialog();
                });
            }

            // As with Scan, this ignores the current flags until UpdateMenuItem runs again.
            _menuItemUpdate.Enabled = true;

            _logger.Info($"[Leave] OnUpdateClicked...");
        }
    }

    /// <summary>
    /// Places the error dialog that raised the event.
    /// </summary>
    private void ErrorDialog_SourceInitialized(object? sender, EventArgs e)
    {
        // Ignores senders that are not WPF windows, so the hook can be attached only to dialogs.
        if (sender is not System.Windows.Window errorDialog)
        {
            return;
        }

        WindowManipulation.AdjustNotificationPosition(errorDialog);
    }
}
