/*
 * Builds a generic host once, when the App type is first initialized, and registers the theme,
 * dialog, console-mode and scan-status services, the main window and every page with its view
 * model. GetService resolves from that host for code the container does not construct. OnStartup
 * checks that launching is allowed before anything starts, then starts the host, routes pipe
 * notifications to the detection logs view model and shows the main window. OnExit stops the
 * notification client before it stops and disposes the host.
 */
using System.IO;
using System.Reflection;
using log4net;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Utility;
using Wpf.Ui;
using EvdeVia.Services;
using EvdeVia.ViewModels.Pages;
using EvdeVia.ViewModels.Windows;
using EvdeVia.Views.Pages;
using EvdeVia.Views.Windows;

namespace EvdeVia;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : Application
{
    /// <summary>
    /// Declared before _host because static fields initialize in textual order, and Build runs the
    /// ConfigureServices callback below, which already logs through this logger.
    /// </summary>
    private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Build runs inside the static initializer, so every registration is in place before any
    /// instance member, including OnStartup, can call GetService.
    /// </summary>
    private static readonly IHost _host = Host.CreateDefaultBuilder()
                                                .ConfigureAppConfiguration(c => {
                                                    // Configuration is read from the executable's
                                                    // folder, not the working directory.
                                                    c.SetBasePath(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location));
                                                })
                                                .ConfigureServices((context, services) => {
                                                    // Set before the log lines below so that any layout
                                                    // reading the pid property has it from the first
                                                    // entry on.
                                                    log4net.GlobalContext.Properties["pid"] = System.Diagnostics.Process.GetCurrentProcess().Id;
                                                    _logger.Info($"Application Version: {Assembly.GetExecutingAssembly().GetName().Version}");
                                                    _logger.Debug("[Enter] Configure Services");
                                                    services.AddSingleton<IThemeService, ThemeService>();
                                                    services.AddSingleton<IConsoleMode, ConsoleMode>();
                                                    services.AddSingleton<IContentDialogService, ContentDialogService>();
                                                    services.AddSingleton<ScanStatusService>();

                                                    // One window and one view model for the whole run;
                                                    // every resolve returns the same instance.
                                                    services.AddSingleton<MainWindow>();
                                                    services.AddSingleton<MainWindowViewModel>();

                                                    // Menu pages, built by the navigation view on each visit.
                                                    services.AddTransient<ProtectionStatusPage>();
                                                    services.AddTransient<ProtectionStatusViewModel>();
                                                    services.AddTransient<ComponentUpdateFrame>();
                                                    services.AddTransient<ComponentUpdateFrameViewModel>();
                                                    services.AddTransient<ComponentUpdatePage>();
                                                    services.AddTransient<ComponentUpdateViewModel>();
                                                    services.AddTransient<PolicyConnectionOptInPage>();
                                                    services.AddTransient<PolicyConnectionOptInViewModel>();
                                                    services.AddTransient<PolicyConnectionPage>();
                                                    services.AddTransient<PolicyConnectionViewModel>();
                                                    services.AddTransient<TroubleshootingPage>();
                                                    services.AddTransient<TroubleshootingViewModel>();
                                                    services.AddTransient<ZeroTrustSecureAccessPage>();
                                                    services.AddTransient<ZeroTrustSecureAccessViewModel>();

                                                    // One instance each: the scan pages return to the same
                                                    // ManualScanPage, which sits in the frame's own Frame and keeps a
                                                    // running scan across visits; the notification sink is the view
                                                    // model of the page that the menu shows.
                                                    services.AddSingleton<ManualScanFrame>();
                                                    services.AddSingleton<ManualScanFrameViewModel>();
                                                    services.AddSingleton<ManualScanPage>();
                                                    services.AddSingleton<ManualScanViewModel>();
                                                    services.AddSingleton<DetectionLogsPage>();
                                                    services.AddSingleton<DetectionLogsViewModel>();
                                                    _logger.Debug("[Leave] Configure Services");
                                                })
                                                .Build();

    public static T? GetService<T>()
        where T : class
    {
        // Returns null for a type that is not registered; OnStartup dereferences its results
        // directly, so the types it asks for must stay registered above.
        return _host.Services.GetService(typeof(T)) as T;
    }

    /// <summary>
    /// Created with the App instance but not connected until Start in OnStartup, and only when
    /// launching is allowed.
    /// </summary>
    private readonly UiBridgeNotifyRecvClient _notifyRecvClient = new (
        UiBridgeUtility.GetNotificationPipeName,
        UiBridgeUtility.VerifyPipeServer
    );

    private void OnStartup(object sender, StartupEventArgs e)
    {
        _logger.Debug("Command Line Arguments: " + string.Join(", ", e.Args));
        // When launching is refused, the method returns before the host starts and before the pipe
        // client connects, so no window is created.
        if (ConsoleSettingUtility.IsAllowToLaunch() == false)
        {
            _logger.Info("Console is not allowed to launch. Exiting.");
            MessageBox.Show(L10N.Resources.DonotLaunchMessage);
            Shutdown();
            return;
        }
        // Started only after the launch check has passed.
        _host.Start();

        // Subscribed before Start so that no notification arrives without a handler;
        // DetectionLogsViewModel is a singleton, so this is the same instance the Detection Logs
        // page binds to.
        _notifyRecvClient.OnNotify += GetService<DetectionLogsViewModel>().OnNotify;
        _notifyRecvClient.Start();

        var mainWindow = GetService<MainWindow>();
        // Assigned to Application.MainWindow so that WPF treats this window as the main one.
        MainWindow = mainWindow;
        mainWindow.Show();
    }

    private void OnExit(object sender, ExitEventArgs e)
    {
        // Stopped first: its handlers reach into the UI that is going away.
        _notifyRecvClient.Stop();
        // Waited for here: nothing posted to the dispatcher runs once the program is exiting.
        _host.StopAsync().Wait();
        _host.Dispose();
    }
}
