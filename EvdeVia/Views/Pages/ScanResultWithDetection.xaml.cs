/*
 * Code-behind for the page that lists scan detections. The constructor hands the view model this
 * page's dispatcher and binds the page to itself. Initialization starts loading the detections,
 * and the Done button navigates back to the manual scan page inside the same host frame.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using EvdeVia.ViewModels.Pages;

namespace EvdeVia.Views.Pages;

/// <summary>
/// Scan detections UI — logic only; layout: ScanResultWithDetection.xaml.
/// Loads detections on Initialized.
/// </summary>
public partial class ScanResultWithDetection : Page
{
    private static readonly log4net.ILog _logger =
        log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);

    public ScanResultWithDetectionViewModel ViewModel { get; }
    public ManualScanFrame Frame { get; set; }

    public ScanResultWithDetection(ScanResultWithDetectionViewModel viewModel)
    {
        ViewModel = viewModel;
        // The view model gets this page's dispatcher before the XAML is built, so it is already
        // set when loading begins.
        ViewModel.UiDispatcher = Dispatcher;
        DataContext = this;
        InitializeComponent();
    }

    /// <summary>
    /// As an async void event handler, its caller does not wait for the load to finish.
    /// </summary>
    private async void Page_Initialized(object sender, EventArgs e)
    {
        await ViewModel.LoadScanDetectionsAsync();
    }

    private void DoneButton_Click(object sender, RoutedEventArgs e)
    {
        ManualScanPage? manualScanPage = App.GetService<ManualScanPage>();
        if (manualScanPage == null)
        {
            _logger.Error("Could not get instance of ManualScanPage.");
            return;
        }

        // The manual scan page reuses this page's Frame, so later navigation stays in the same
        // host; a null Frame skips the navigation.
        manualScanPage.Frame = Frame;
        Frame?.manualScanFrame.Navigate(manualScanPage);
    }
}
