/*
 * Runs in one of two roles chosen by the "/starttray" argument. Without that argument it asks
 * UiBridgeClient to start the tray, optionally with the console, and shuts down. With it, the
 * process starts the host, shows a tray icon suited to the console mode and forwards pipe
 * notifications to NotificationHandler. Before either role, it switches the working directory to
 * the console exe directory and exits with a dialog if launching is not allowed. OnExit stops the
 * host, uninitializes whichever tray icon exists, stops the pipe client and disposes the host.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using log4net;
using UiBridge;
using EvdeViaTray.L10N;
using EvdeViaTray.ViewModels;
using EvdeViaTray.Views;
using Utility;
using Utility.Models;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Wpf.Ui.Controls;
using Wpf.Ui;

namespace EvdeViaTray;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : Application
{
    private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Declared after _logger because static fields initialize in textual order, and the
    /// ConfigureServices lambda runs inside Build() and writes through _logger.
    /// </summary>
    private static readonly IHost _host = Host.CreateDefaultBuilder()
                                                .ConfigureAppConfiguration(c => {
                                                    // Anchors configuration lookup at the exe's folder,
                                                    // independent of the working directory that
                                                    // OnStartup may change.
                                                    c.SetBasePath(Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location));
                                                })
                                                .ConfigureServices((context, services) => {
                                                    // Sets the process id as a log4net global property
                                                    // so log layouts can include it in every entry.
                                                    log4net.GlobalContext.Properties["pid"] = System.Diagnostics.Process.GetCurrentProcess().Id;
                                                    _logger.Info($"Application Version: {System.Reflection.Assembly.GetExecutingAssembly().GetName().Version}");
                                                    _logger.Debug("[Enter] Configure Services");
                                                    // Registered as singletons, so repeated GetService
                                                    // calls return the same instance.
                                                    services.AddSingleton<IThemeService, ThemeService>();
                                                    services.AddSingleton<IConsoleMode, ConsoleMode>();
                                                    _logger.Debug("[Leave] Configure Services");
                                                })
                                                .Build();

    /// <summary>
    /// Returns null when T is not registered; for example, GetService&lt;IConsoleMode&gt;() yields
    /// the shared ConsoleMode.
    /// </summary>
    public static T? GetService<T>()
        where T : class
    {
        return _host.Services.GetService(typeof(T)) as T;
    }

    private async void OnStartup(object sender, StartupEventArgs e)
    {
        string consoleExeDir = PathUtility.GetConsoleExeDirectory();
        // A null or empty result leaves the working directory unchanged.
        if (!String.IsNullOrEmpty(consoleExeDir))
        {
            Directory.SetCurrentDirectory(consoleExeDir);
        }
        _logger.Debug("Current Directory: " + Directory.GetCurrentDirectory());
        _logger.Debug("Command Line Arguments: " + string.Join(", ", e.Args));

        // Checked before the arguments are read, so a disallowed launch ends even a "/starttray"
        // instance.
        if (ConsoleSettingUtility.IsAllowToLaunch() == false)
        {
            _logger.Info("Console is not allowed to launch. Displaying flyout and exiting.");
            new DonotLaunchWindow().ShowDialog();
            Shutdown();
            return;
        }

        var args = ParseCommandLine(e.Args);
        // Only the presence of a key matters; the stored "true" is never read.
        bool startTray = args.ContainsKey("/starttray");
        bool startConsole = args.ContainsKey("/startconsole");
        _logger.Debug($"Parsed Command Line Arguments: starttray={startTray}, startconsole={startConsole}");

        // This instance only relays the request, and it shuts down whether or not the request
        // succeeded.
        if (!startTray)
        {
            await RequestStartTrayAsync(startConsole);
            Shutdown();
            return;
        }
        
        _host.Start();

        // Exactly one of the two tray fields gets set here, which is why OnExit uses ?. on both.
        if (GetService<IConsoleMode>().Mode == ConsoleModeType.OptIn)
        {
            _trayIconOptIn = new TrayIconOptIn(new TrayIconOptInViewModel(OverallProtectionStatus.Status.FullProtection));
            _trayIconOptIn.Initialize(Current);
        }
        else
        {
            _trayIcon = new TrayIcon(new TrayIconViewModel(AgentStatus.Protected));
            _trayIcon.Initialize();
        }
        // The handler is attached before Start so that the client has it from its first
        // notification.
        _notifyRecvClient.OnNotify += OnPipeNotify;
        _notifyRecvClient.Start();
    }

    private void OnExit(object sender, ExitEventArgs e)
    {
        // Waited for here: the process ends when this handler returns.
        _host.StopAsync().Wait();
        // In the relaying role neither tray icon was created, and ?. skips both calls.
        _trayIconOptIn?.Uninitialize();
        _trayIcon?.Uninitialize();
        _notifyRecvClient.Stop();
        _host.Dispose();
    }

    private void OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
    {

    }

    /// <summary>
    /// Created for every App instance, but Start is called only in the tray role.
    /// </summary>
    private readonly UiBridgeNotifyRecvClient _notifyRecvClient = new (
        UiBridgeUtility.GetNotificationPipeName,
        UiBridgeUtility.VerifyPipeServer
    );

    private static void OnPipeNotify(Notification notification)
    {
        NotificationHandler.HandleNotification(Current, notification);
    }

    /// <summary>
    /// Matches only the exact, case-sensitive strings "/starttray" and "/startconsole" and ignores
    /// everything else. A repeated flag makes Add throw ArgumentException.
    /// </summary>
    private Dictionary<string, string> ParseCommandLine(string[] args)
    {
        var keyValuePairs = new Dictionary<string, string>();
        foreach (var arg in args)
        {
            if (arg == "/starttray")
            {
                keyValuePairs.Add("/starttray", "true");
            }
            else if (arg == "/startconsole")
            {
                keyValuePairs.Add("/startconsole", "true");
            }
        }

        return keyValuePairs;
    }

    /// <summary>
    /// A timeout or any exception is logged and swallowed. Success requires tray OK, plus console
    /// OK only when openConsole is true. With openConsole false, any console result still counts as
    /// success.
    /// </summary>
    private async Task RequestStartTrayAsync(bool openConsole)
    {
        _logger.Info("Request start tray.");
        // After one minute the token cancels and the await throws OperationCanceledException.
        CancellationTokenSource? cts = new(TimeSpan.FromMinutes(1));
        StartTrayResult result = default;
        try
        {
            result = await UiBridgeClient.RequestStartTrayAsync(openConsole, cts.Token);
        }
        catch (OperationCanceledException ex)
        {
            _logger.Error($"Timeout in RequestStartTray: [{ex.Message}]");
            return;
        }
        catch (Exception ex)
        {
            _logger.Error($"Exception in RequestStartTray: [{ex.Message}]");
            return;
        }
        finally
        {
            // Runs on every path, including the early returns from the catch blocks.
            cts?.Dispose();
        }
        
        if (result.StartTrayRequestResult != StartTrayRequestResult.OK || (openConsole && result.OpenConsoleRequestResult != OpenConsoleRequestResult.OK))
        {
            _logger.Error($"Start tray request failed: tray={result.StartTrayRequestResult}, console={result.OpenConsoleRequestResult}");
            return;
        }
        _logger.Info("Start tray request succeeded.");
    }

    private TrayIcon? _trayIcon = null;
    private TrayIconOptIn? _trayIconOptIn = null;
}
