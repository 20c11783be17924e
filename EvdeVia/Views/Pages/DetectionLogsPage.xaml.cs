/*
 * Code-behind for the detection log page. It passes the user's choices from the type, time-range,
 * result and direction combo boxes to the view model, and it sizes the four result grids to fit
 * the window. Picking a detection type clears the log and awaits a new request, and the type box
 * stays disabled until that request returns. The other boxes only change view filters, and a
 * time-range change also rebuilds the result and direction options. Each load measures the height
 * above the grids once and reuses it on every height change to cap each grid's MaxHeight.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using log4net;
using Utility;
using EvdeVia.ViewModels.Pages;
using Wpf.Ui.Abstractions.Controls;

namespace EvdeVia.Views.Pages
{
    /// <summary>
    /// Interaction logic for DetectionLogsPage.xaml
    /// </summary>
    public partial class DetectionLogsPage : Page, INavigableView<DetectionLogsViewModel>
    {
        private static readonly ILog _logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        public DetectionLogsViewModel ViewModel
        {
            get;
        }

        /// <summary>
        /// Height taken on each Loaded and subtracted from the window height in
        /// SetDataGridMaxHeight.
        /// </summary>
        private double _reservedHeightAboveDataGrid;

        /// <summary>
        /// Lets Page_Loaded tell the first load from later loads, such as after navigating back;
        /// only later loads refetch the log.
        /// </summary>
        bool _isFirstPageLoad = true;
        public DetectionLogsPage(DetectionLogsViewModel viewModel)
        {
            // The page itself is the binding source, so XAML bindings reach the view model through
            // the ViewModel property.
            DataContext = this;
            ViewModel = viewModel;
            ViewModel.UiDispatcher = Dispatcher;
            VisibilityChangeNotifier.VisibilityChanged += OnVisibilityChanged;

            // These entries are added before InitializeComponent so that XAML references to these
            // keys resolve while the markup loads.
            Resources["DetectionTypeAntiMalware"] = UiBridge.DetectionType.AntiMalware;
            Resources["DetectionTypeWebReputation"] = UiBridge.DetectionType.WebReputation;
            Resources["DetectionTypeFirewall"] = UiBridge.DetectionType.Firewall;
            Resources["DetectionTypeDeviceControl"] = UiBridge.DetectionType.DeviceControl;

            InitializeComponent();

            // Reads a DWORD from the 32-bit view of HKLM; a null result never equals 2, so it
            // leaves the path column visible.
            uint? v1eAgentFlag = RegistryUtility.GetRegistryDwordData(Microsoft.Win32.RegistryHive.LocalMachine,
                                                                      Microsoft.Win32.RegistryView.Registry32,
                                                                      "SOFTWARE\\AlmeZo\\CalsaRo\\VOM\\UiBridge",
                                                                      "V1ESAgent");
            const uint registryValueOfPathColumnHidden = 2;
            if (v1eAgentFlag == registryValueOfPathColumnHidden)
            {
                WRSPathColumn.Visibility = Visibility.Collapsed;
            }

        }

        /// <summary>
        /// Runs when a type is chosen, and Page_Loaded also calls it directly on a return visit.
        /// The box is disabled across the await so a second selection cannot start an overlapping
        /// request while this one runs.
        /// </summary>
        public async void TypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TypeComboBox.IsEnabled = false;

            ViewModel.ClearLog();
            ViewModel.IsLogEmpty = false;

            #region Show Busy Indication
            ViewModel.LogFetchInProgress = true;
            #endregion

            DetectionTypeComboBoxOption selectedOption = (DetectionTypeComboBoxOption)TypeComboBox.SelectedItem;

            // If an external process triggered this option, its TraceId is passed on; otherwise
            // each request gets a new GUID string.
            string traceId = selectedOption.IsTriggeredByExternalProcess == true ? selectedOption.TraceId : Guid.NewGuid().ToString();

            await ViewModel.RequestLogAsync(selectedOption.Type, traceId);

            // Clearing the flag after the request means a later reselection of the same option,
            // such as the refetch in Page_Loaded, gets a new GUID instead of the external trace
            // id.
            selectedOption.IsTriggeredByExternalProcess = false;

            TypeComboBox.IsEnabled = true;
        }

        /// <summary>
        /// A selection that is not a TimeRangeComboBoxOption, including a null selection, is
        /// ignored; the same pattern guards the result and direction handlers.
        /// </summary>
        private void TimeRangeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox comboBox)
            {
                if (comboBox.SelectedItem is TimeRangeComboBoxOption option)
                {
                    ViewModel.SetTimeRangeViewFilter(option.Range);

                    ViewModel.ReconstructAntiMalwareResultOptions(option.Range);

                    ViewModel.ReconstructFirewallDirectionOptions(option.Range);
                }
            }
        }

        private void AntiMalwareResultComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox comboBox)
            {
                if (comboBox.SelectedItem is AntiMalwareResultComboBoxOption option)
                {
                    ViewModel.SetAntiMalwareResultViewFilter(option.Result);
                }
            }
        }

        private void TrafficDirectionComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox comboBox)
            {
                if (comboBox.SelectedItem is TrafficDirectionComboBoxOption option)
                {
                    ViewModel.SetTrafficDirectionViewFilter(option.Direction);
                }
            }
        }

        /// <summary>
        /// Clearing the selection inside its own SelectionChanged handler keeps rows from staying
        /// selected; the four grid handlers all do this.
        /// </summary>
        private void AntiMalwareGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            AntiMalwareGrid.SelectedItems.Clear(); //JALRETEC28680 row can not be selected in UI
        }

        private void WebReputationGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            WebReputationGrid.SelectedItems.Clear(); //JALRETEC28680 row can not be selected in UI
        }

        private void FirewallGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            FirewallGrid.SelectedItems.Clear(); //JALRETEC28680 row can not be selected in UI
        }

        private void DeviceControlGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DeviceControlGrid.SelectedItems.Clear(); //JALRETEC28680 row can not be selected in UI
        }


        /// <summary>
        /// Acts only when a ComboBox raises the shared VisibilityChanged event. It rebuilds the
        /// FiltersGrid columns for the current type: two equal columns for web reputation and
        /// device control, three equal columns for anti-malware, and 4:4:5 for any other type,
        /// which gives the third column 5/13 of the width.
        /// </summary>
        private void OnVisibilityChanged(object sender, EventArgs e)
        {
            if (sender is ComboBox)
            {
                switch (ViewModel.SelectedTypeComboBoxOption.Type)
                {
                    case UiBridge.DetectionType.WebReputation:
                    case UiBridge.DetectionType.DeviceControl:
                        FiltersGrid.ColumnDefinitions.Clear();
                        FiltersGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                        FiltersGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                        break;
                    case UiBridge.DetectionType.AntiMalware:
                        FiltersGrid.ColumnDefinitions.Clear();
                        FiltersGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                        FiltersGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                        FiltersGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                        break;
                    default:
                        FiltersGrid.ColumnDefinitions.Clear();
                        FiltersGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(4, GridUnitType.Star) });
                        FiltersGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(4, GridUnitType.Star) });
                        FiltersGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(5, GridUnitType.Star) });
                        break;
                }
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Measured on Loaded because element ActualHeight values are still zero before the
            // first layout pass.
            _reservedHeightAboveDataGrid = CalculateReservedHeightAboveDataGrid();

            // Loaded can fire again after navigating back, so the handler is removed before it is added.
            this.SizeChanged -= DetectionLogsPage_SizeChanged;
            this.SizeChanged += DetectionLogsPage_SizeChanged;

            // Applied once here, because SizeChanged fires only when the size actually changes.
            SetDataGridMaxHeight();

            // On later loads, the current type selection is re-run through the handler with empty
            // added and removed lists to refetch the log; the first load only clears the flag.
            if (!_isFirstPageLoad)
            {
                if (TypeComboBox.SelectedItem is DetectionTypeComboBoxOption)
                {
                    this.TypeComboBox_SelectionChanged(this, new SelectionChangedEventArgs(Selector.SelectionChangedEvent, new List<object>(), new List<object>()));
                }
            }
            else
            {
                _isFirstPageLoad = false;
            }
        }

        private void DetectionLogsPage_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Width-only changes leave the grid limits as they are.
            if (e.HeightChanged)
            {
                SetDataGridMaxHeight();
            }
        }

        /// <summary>
        /// Adds the fixed 120 to each element's ActualHeight plus its top and bottom margins,
        /// skipping any name that is not found. For example, title 40+10, duration text 20+5 and
        /// filters 60+5 give 120+50+25+65 = 260.
        /// </summary>
        private double CalculateReservedHeightAboveDataGrid()
        {
            double totalReservedHeight = 0;

            // ItemCount
            totalReservedHeight += 120; //estimation

            FrameworkElement titleElement = FindName("DetectionLogsPageTitleTextBlock") as FrameworkElement;
            if (titleElement != null)
            {
                totalReservedHeight += titleElement.ActualHeight;
                totalReservedHeight += titleElement.Margin.Top + titleElement.Margin.Bottom;
            }

            // KeepLogDuration
            FrameworkElement textBlockElement = FindName("KeepLogDurationTextBlock") as FrameworkElement;
            if (textBlockElement != null)
            {
                totalReservedHeight += textBlockElement.ActualHeight;
                totalReservedHeight += textBlockElement.Margin.Top + textBlockElement.Margin.Bottom;
            }

            // Filter
            FrameworkElement filterElement = FindName("FiltersGrid") as FrameworkElement;
            if (filterElement != null)
            {
                totalReservedHeight += filterElement.ActualHeight;
                totalReservedHeight += filterElement.Margin.Top + filterElement.Margin.Bottom;
            }

            return totalReservedHeight;
        }

        /// <summary>
        /// Each grid's MaxHeight is the window's ActualHeight minus the reserved height, for
        /// example 800 − 260 = 540. A page with no window yet, or a result of zero or less, leaves
        /// the current limits unchanged.
        /// </summary>
        private void SetDataGridMaxHeight()
        {
            Window window = Window.GetWindow(this);

            if (window == null)
            {
                return;
            }

            double maxHeight = window.ActualHeight - _reservedHeightAboveDataGrid;

            if (maxHeight > 0)
            {
                if (AntiMalwareGrid != null)
                    AntiMalwareGrid.MaxHeight = maxHeight;
                if (WebReputationGrid != null)
                    WebReputationGrid.MaxHeight = maxHeight;
                if (FirewallGrid != null)
                    FirewallGrid.MaxHeight = maxHeight;
                if (DeviceControlGrid != null)
                    DeviceControlGrid.MaxHeight = maxHeight;
            }
        }
    }
}
