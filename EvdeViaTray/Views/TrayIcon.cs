/*
 * Keeps a WinForms notification-area icon in step with the agent status held by its view model.
 * The constructor subscribes to PropertyChanged, and a change to any property, not only Status,
 * reselects the icon and tooltip. Initialize makes the icon visible and starts the receiver's
 * polling, and Uninitialize stops polling and then disposes the icon. A left single click launches
 * the console.
 */
using System.ComponentModel;
using System.Windows;
using EvdeViaTray.ViewModels;
using UiBridge;
using System.Windows.Forms;
using System.Drawing;
using Utility;
using log4net;
using System.Reflection;

namespace EvdeViaTray.Views
{
    public class TrayIcon
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private TrayIconViewModel _viewModel;
        private System.Windows.Forms.NotifyIcon _notifyIcon = new System.Windows.Forms.NotifyIcon();

        public TrayIcon(TrayIconViewModel viewModel)
        {
            _viewModel = viewModel;
            // The subscription is made before Initialize, so a status change that arrives earlier
            // still updates the icon, which stays hidden until Initialize sets Visible.
            viewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        public void Initialize()
        {
            InitializeTrayIcon();
            _viewModel.Receiver.StartPolling();
        }

        public void Uninitialize()
        {
            _viewModel.Receiver.StopPolling();
            _notifyIcon.Dispose();
        }

        private void ViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            UpdateTrayIcon();
        }

        private void InitializeTrayIcon()
        {
            // This default icon is only a placeholder: UpdateTrayIcon below replaces it at once
            // and disposes it.
            _notifyIcon.Icon = new System.Drawing.Icon("Assets/trend.ico");
            _notifyIcon.Visible = true;
            _notifyIcon.MouseClick += OnIconClicked;
            // Both single and double click are handled; the handler skips the double click, whose
            // first click has already launched the console.
            _notifyIcon.MouseDoubleClick += OnIconClicked;

            UpdateTrayIcon();
        }

        private void UpdateTrayIcon()
        {
            // The replaced icon is released once the new one is set, so no handle leaks.
            using var replacedIcon = _notifyIcon.Icon;
            // Online gets the normal icon; Offline and Isolated share the abnormal icon and differ
            // only in their tooltip; any other status gets the default icon with the no-data
            // tooltip.
            switch (_viewModel.Status)
            {
                case AgentStatus.Online:
                    _notifyIcon.Icon = new Icon("Assets/system_tray_Normal_2x.ico");
                    _notifyIcon.Text = L10N.Resources.TrayIconTooltipOnline;
                    break;
                case AgentStatus.Offline:
                    _notifyIcon.Icon = new Icon("Assets/system_tray_Abnormal_2x.ico");
                    _notifyIcon.Text = L10N.Resources.TrayIconTooltipOffline;
                    break;
                case AgentStatus.Isolated:
                    _notifyIcon.Icon = new Icon("Assets/system_tray_Abnormal_2x.ico");
                    _notifyIcon.Text = L10N.Resources.TrayIconTooltipIsolated;
                    break;
                default:
                    _notifyIcon.Icon = new Icon("Assets/trend.ico");
                    _notifyIcon.Text = L10N.Resources.TrayIconTooltipNoData;
                    break;
            }
        }

        private static async void OnIconClicked(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // The Clicks < 2 test is what drops the double-click event, and buttons other than the
            // left one are ignored as well.
            if (e.Button == MouseButtons.Left && e.Clicks < 2)
            {
                await ConsoleUtility.LaunchConsoleAsync();
            }
        }
    }
}
