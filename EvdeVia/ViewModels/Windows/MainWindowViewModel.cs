/*
 * Builds the main window's state: a fixed title, a tray menu, left navigation items chosen by
 * console mode, and a Close title-bar button whose tooltip follows scan status. The constructor
 * subscribes to ScanStatusService.ScanStatusChanged, and the handler moves each update onto the UI
 * dispatcher before rewriting the shared Close button config. An initial call puts that config
 * into the idle state before any event arrives. OnCloseBtnClicked reads the same service at click
 * time and, only for a paused running scan, sends a cancel notification tagged with the service's
 * RequestId.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Threading;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using Utility;
using EvdeVia.L10N;
using EvdeVia.Services;
using EvdeVia.Ui.Controls;
using EvdeVia.Views.Pages;
using UiBridge;
using Microsoft.Extensions.Hosting;
using WpfApplication = System.Windows.Application;
using log4net;
using AppUI = Wpf.Ui.Controls;

namespace EvdeVia.ViewModels.Windows
{
    public partial class MainWindowViewModel : ObservableObject
    {
        /// <summary>
        /// Logger named after the declaring type, which is resolved once through reflection when
        /// the class is initialized.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The ObservableProperty attribute generates a public ApplicationTitle property that
        /// raises change notification, and the same holds for the other attributed fields.
        /// </summary>
        [ObservableProperty] private string _applicationTitle;

        /// <summary>
        /// Filled once in the constructor from GetMenuItems and never rebuilt in this class, so a
        /// later change of console mode does not alter the list.
        /// </summary>
        [ObservableProperty] private ObservableCollection<object> _menuItems;

        [ObservableProperty] private ObservableCollection<AppUI.MenuItem> _trayMenuItems;

        /// <summary>
        /// Starts with one Close entry. UpdateTitleBarButtonTooltip finds it by ButtonType and
        /// mutates it in place, so the collection itself never gains or loses items.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<CustomTitleBarButtonConfig> _customTitleBarButtonConfigs = new ObservableCollection<CustomTitleBarButtonConfig>()
        {
            new CustomTitleBarButtonConfig()
            {
                ButtonType = TitleBarButtonType.Close,
            },
        };

        /// <summary>
        /// While a scan runs, the tooltip appears after 100 rather than the idle 500.
        /// </summary>
        private const int SCANNING_TOOLTIP_DELAY = 100;
        private const int DEFAULT_TOOLTIP_DELAY = 500;

        public MainWindowViewModel()
        {
            // A fixed literal rather than a Resources string, so the title is not localized.
            ApplicationTitle = "RalbeLor Vision One™ Endpoint Security";

            // TrayMenuItems holding actual Entries of Menus that shown on right-click cursor popup.
            TrayMenuItems = new ObservableCollection<AppUI.MenuItem>
            {
                new AppUI.MenuItem
                {
                    Header = "Protection Status",
                    Tag = "tray_home",
                },
            };

            MenuItems = GetMenuItems();

            // The service is resolved from the application's host, and this view model subscribes
            // for the lifetime of that service.
            var scanStatusService = App.GetService<ScanStatusService>();
            scanStatusService.ScanStatusChanged += OnScanStatusChanged;
            // Seeds the idle state: custom tooltip off, empty tooltip, delay 500, which lasts
            // until the first ScanStatusChanged event.
            UpdateTitleBarButtonTooltip(isScanning: false, isScanPaused: false);
        }

        /// <summary>
        /// Acts only when a scan is both running and paused; in every other state the click sends
        /// nothing. Failures from the request are caught and logged, so the returned task never
        /// faults; the main window waits for it before it closes.
        /// </summary>
        public async Task OnCloseBtnClicked()
        {
            var scanStatusService = App.GetService<ScanStatusService>();
            // Both flags are read from the service at click time, not from the last event
            // arguments.
            var isScanningAndPaused = scanStatusService.IsScanning && scanStatusService.IsScanPaused;
            _logger.Debug($"isScanningAndPaused[{isScanningAndPaused}]");
            if (isScanningAndPaused)
            {
                // Bounds the request to one minute; if cancellation or any other failure throws,
                // the catch below logs it.
                using var cts = new CancellationTokenSource(TimeSpan.FromMinutes(1));
                try
                {
                    // Sends NotifyScanCanceled for the service's current RequestId with an empty
                    // item list.
                    await Utility.UiBridgeClient.IssueManualScanRequestAsync(ManualScanAction.NotifyScanCanceled, scanStatusService.RequestId, new List<string>(), cts.Token);
                }
                catch (Exception ex)
                {
                    // Only the exception message is logged, not its stack trace.
                    _logger.Error($"Failed to IssueManualScanRequestAsync [{ex.Message}]");
                }
            }
        }

        private void UpdateTitleBarButtonTooltip(bool isScanning, bool isScanPaused)
        {
            // If the collection is null or holds no Close entry, the method returns without
            // changing anything.
            var cfg = CustomTitleBarButtonConfigs?.FirstOrDefault(x => x.ButtonType == TitleBarButtonType.Close);
            if (cfg == null)
            {
                return;
            }

            // The custom tooltip is switched on by isScanning alone. For example, isScanning=false
            // with isScanPaused=true falls to the else branch: custom tooltip off, empty tooltip,
            // delay 500.
            cfg.UseCustomToolTip = isScanning;
            if (isScanning && isScanPaused)
            {
                // A paused scan gets its own text. A MaxWidth of 320 makes long localized text
                // wrap instead of spreading across the screen.
                cfg.CustomToolTip = new ToolTip
                {
                    Content = Resources.ScanningTitleBarButtonCloseToolTipScanPaused,
                    MaxWidth = 320,
                };
                cfg.CustomToolTipInitialShowDelay = SCANNING_TOOLTIP_DELAY;
            }
            else if (isScanning)
            {
                cfg.CustomToolTip = new ToolTip
                {
                    Content = Resources.ScanningTitleBarButtonCloseToolTip,
                    MaxWidth = 320,
                };
                cfg.CustomToolTipInitialShowDelay = SCANNING_TOOLTIP_DELAY;
            }
            else
            {
                // Reset to an empty string rather than a ToolTip control, since the scanning
                // branches are the only ones that build a control.
                cfg.CustomToolTip = string.Empty;
                cfg.CustomToolTipInitialShowDelay = DEFAULT_TOOLTIP_DELAY;
            }
        }

        private void OnScanStatusChanged(object sender, ScanStatusService.ScanStatusChangedEventArgs e)
        {
            // Invoke runs synchronously on the UI thread, so the thread raising the event waits
            // until the config is updated. The ToolTip controls created inside must belong to the
            // UI thread's dispatcher to be shown.
            WpfApplication.Current.Dispatcher.Invoke(() =>
            {
                UpdateTitleBarButtonTooltip(e.IsScanning, e.IsScanPaused);
            });
        }

        // MenuItems holding entries of menus that on the leftside of Console
        private ObservableCollection<object> GetMenuItems()
        {
            var items = new ObservableCollection<object>();
            // Mode is read once here: CBMode yields five items and returns early, and any other
            // mode yields two.
            if (App.GetService<IConsoleMode>().Mode == ConsoleModeType.CBMode)
            {
                // Each item pairs localized text, a 20x20 icon loaded by pack URI from the Assets
                // folder, and the page type the navigation view opens.
                var statusItem = new AppUI.NavigationViewItem()
                {
                    Content = Resources.ProtectionStatusPageTitle,
                    Icon = new AppUI.ImageIcon
                    {
                        Source = new BitmapImage(new Uri("pack://application:,,,/Assets/protection_status_menu_icon.png")),
                        Width = 20,
                        Height = 20,
                    },
                    TargetPageType = typeof(ProtectionStatusPage),
                };
                // A fixed automation id lets UI automation find this item; every item in both
                // branches has a distinct id.
                AutomationProperties.SetAutomationId(statusItem, "DEA1183C-BBD4-4EB3-9382-D349B37910C4");
                items.Add(statusItem);

                var manualScanItem = new AppUI.NavigationViewItem()
                {
                    Content = Resources.ManualScanPageTitle,
                    Icon = new AppUI.ImageIcon
                    {
                        Source = new BitmapImage(new Uri("pack://application:,,,/Assets/scan_menu_icon.png")),
                        Width = 20,
                        Height = 20,
                    },
                    TargetPageType = typeof(ManualScanFrame),
                };
                AutomationProperties.SetAutomationId(manualScanItem, "8A361BAD-BBA8-4EC9-9CBB-01A3E91C0646");
                items.Add(manualScanItem);

                // In CBMode this entry opens ComponentUpdateFrame, whereas the other mode's entry
                // with the same title opens ComponentUpdatePage.
                var agentAndComponentStatusItem = new AppUI.NavigationViewItem()
                {
                    Content = Resources.AgentAndComponentPageTitle,
                    Icon = new AppUI.ImageIcon
                    {
                        Source = new BitmapImage(new Uri("pack://application:,,,/Assets/agent_and_component_icon.png")),
                        Width = 20,
                        Height = 20,
                    },
                    TargetPageType = typeof(ComponentUpdateFrame),
                };
                AutomationProperties.SetAutomationId(agentAndComponentStatusItem, "587D8B0F-5FCE-460C-B177-90C87E6AF0F7");
                items.Add(agentAndComponentStatusItem);

                // Shares its title with the other mode's entry but targets
                // PolicyConnectionOptInPage instead of PolicyConnectionPage.
                var securityModuleStatusItem = new AppUI.NavigationViewItem()
                {
                    Content = Resources.SecurityModuleStatus,
                    Icon = new AppUI.ImageIcon
                    {
                        Source = new BitmapImage(new Uri("pack://application:,,,/Assets/security_module_status_icon.png")),
                        Width = 20,
                        Height = 20,
                    },
                    TargetPageType = typeof(PolicyConnectionOptInPage),
                };
                AutomationProperties.SetAutomationId(securityModuleStatusItem, "472FE4EA-6AF3-4A27-93AD-6F2A7EFC061E");
                items.Add(securityModuleStatusItem);

                var detectionLogItem = new AppUI.NavigationViewItem()
                {
                    Content = Resources.DetectionLogsPageTitle,
                    Icon = new AppUI.ImageIcon
                    {
                        Source = new BitmapImage(new Uri("pack://application:,,,/Assets/detection_logs_icon.png")),
                        Width = 20,
                        Height = 20,
                    },
                    TargetPageType = typeof(DetectionLogsPage),
                };
                AutomationProperties.SetAutomationId(detectionLogItem, "805A69FB-01DE-4BC7-AF25-BA822B6B8DC6");
                items.Add(detectionLogItem);

                // Returning here keeps the two items below out of the CBMode list.
                return items;
            }

            // Reached for every mode other than CBMode.
            var agentAndComponentItem = new AppUI.NavigationViewItem()
            {
                Content = Resources.AgentAndComponentPageTitle,
                Icon = new AppUI.ImageIcon
                {
                    Source = new BitmapImage(new Uri("pack://application:,,,/Assets/agent_and_component_icon.png")),
                    Width = 20,
                    Height = 20,
                },
                TargetPageType = typeof(ComponentUpdatePage),
            };
            AutomationProperties.SetAutomationId(agentAndComponentItem, "BA16DAC3-18F7-4E07-9759-04FBBA89770B");
            items.Add(agentAndComponentItem);

            var connectionStatusItem = new AppUI.NavigationViewItem()
            {
                Content = Resources.SecurityModuleStatus,
                Icon = new AppUI.ImageIcon
                {
                    Source = new BitmapImage(new Uri("pack://application:,,,/Assets/security_module_status_icon.png")),
                    Width = 20,
                    Height = 20,
                },
                TargetPageType = typeof(PolicyConnectionPage),
            };
            AutomationProperties.SetAutomationId(connectionStatusItem, "E4CF4B83-D71F-43A2-9E24-58C7D4F7B857");
            items.Add(connectionStatusItem);

            return items;
        }
    }
}
