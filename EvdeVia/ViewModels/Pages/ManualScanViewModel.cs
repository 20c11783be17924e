/*
 * Turns agent and module status reports into the scan page's UI state: the scan button's
 * enablement and tooltip, whether more folders may be added, and the selected-folder count text.
 * Two receivers raise events wired in the constructor. Each handler runs on UiDispatcher, which
 * must be set before status arrives, rebuilds the private flags and then calls UpdateUI. UpdateUI
 * recomputes every bound property from those flags, Mode and ManualScanPaths, so callers that
 * change Mode or the path list must call it themselves. A per-path item view model and a
 * radio-button converter for Mode complete the page.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Data;
using CommunityToolkit.Mvvm.ComponentModel;
using log4net;
using UiBridge;
using Utility.Models;
using EvdeVia.L10N;
using System.Windows.Threading;
using System.Reflection;
using System.Windows.Media;
using Application = System.Windows.Application;

namespace EvdeVia.ViewModels.Pages;

public partial class ManualScanViewModel : ObservableObject
{
    /// <summary>
    /// Agent status from this receiver feeds OnAgentStatusDataReceived.
    /// </summary>
    public AgentStatusReceiver StatusReceiver { get; } = new(RequestBy.ConsoleManualScanPanel);
    public FeatureStatusReceiver StatusReceiverForFeature { get; } = new();

    /// <summary>
    /// Once the path list reaches this count, UpdateUI greys out folder selection and clears
    /// AllowPathAddition.
    /// </summary>
    public const int MaxPathNumber = 1000;
    private static readonly Brush colorEnabled = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF559CE4"));

    /// <summary>
    /// Read once during type initialization, so Application.Current and its resources must exist
    /// when the class is first used.
    /// </summary>
    private static readonly Brush colorDisabled =
        (Brush)Application.Current.Resources["TextFillColorLabelBrush"];

    private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);
    public Dispatcher? UiDispatcher { get; set; }

    /// <summary>
    /// These flags are written only by the status handlers and read only by UpdateUI.
    /// </summary>
    private bool IsScanning { get; set; }
    private bool IsScheduledScanning { get; set; }
    private bool IsUpdating { get; set; }
    public bool AllowPathAddition { get; set; } = true;

    private bool IsAMConfigurationOn { get; set; }
    private bool IsScannerRunning { get; set; }

    [ObservableProperty] private bool _scanButtonEnabled;
    [ObservableProperty] private string _scanButtonTooltipContent = "";
    [ObservableProperty] private bool _isShowScanButtonTooltip;
    [ObservableProperty] private ManualScanMode _mode = ManualScanMode.FullScan;
    [ObservableProperty] private Brush _selectFoldersColor = colorEnabled;
    [ObservableProperty] private ObservableCollection<ManualScanPathViewModel> _manualScanPaths = [];

    [ObservableProperty] private string _numberOfSelectedPathStr = string.Empty;
    [ObservableProperty] private bool _isNumOfSelectedPathVisible;

    public ManualScanViewModel()
    {
        StatusReceiver.AgentStatusDataReceived += OnAgentStatusDataReceived;
        StatusReceiverForFeature.ModuleStatusDataReceived += OnModuleStatusDataReceived;
    }

    public void OnAgentStatusDataReceived(Dictionary<AgentId, AgentStatusData> statusData)
    {
        // A null report is ignored, leaving every flag at its previous value.
        if (statusData == null)
        {
            return;
        }

        // Invoke runs synchronously on the UI thread; with no dispatcher set, the whole update is
        // dropped.
        UiDispatcher?.Invoke(() =>
        {
            // The flags are reset first so they OR across agents. For example, agent A scanning
            // and agent B idle gives IsScanning true, and no agent scanning gives false.
            IsUpdating = false;
            IsScanning = false;
            IsScheduledScanning = false;
            foreach (var data in statusData)
            {
                // A missing Status or setting counts as false because of the null-conditional
                // access compared with true.
                IsUpdating = IsUpdating || (data.Value.Status?.IsUpdating == true);
                IsScanning = IsScanning || (data.Value.Status?.IsScanning == true);
                IsScheduledScanning = IsScheduledScanning || (data.Value.ScheduledScanSetting?.IsScheduledScanScanning == true);
            }
            UpdateUI();
        });
    }

    /// <summary>
    /// Only Windows or Linux/Mac agent entries count. If no such entry arrives, IsScannerRunning
    /// stays false and IsAMConfigurationOn keeps its previous value. With several matching entries,
    /// the last one decides IsAMConfigurationOn. Like the agent status handler, it marshals to
    /// UiDispatcher, and with none set the update is dropped.
    /// </summary>
    public void OnModuleStatusDataReceived(List<KeyValuePair<AgentId, List<ModuleStatusData.Types.Item>>> dataList)
    {
        UiDispatcher?.Invoke(() =>
        {
            IsScannerRunning = false;
            foreach (var kv in dataList)
            {
                switch (kv.Key)
                {
                    case AgentId.WindowsAgent:
                    case AgentId.LinuxAndMacAgent:
                        // True only if some item is the AntiMalware module in Run state; an empty
                        // item list gives false.
                        IsAMConfigurationOn = kv.Value.Any(item =>
                            item.Id == ModuleId.AntiMalware && item.Status == ModuleStatus.Run);
                        // The entry's presence alone marks the scanner as running, whatever the
                        // module states.
                        IsScannerRunning = true;
                        _logger.Info(
                            $"Anti-Malware On: {IsAMConfigurationOn}, Scanner Running: {IsScannerRunning}");
                        break;
                }
            }

            UpdateUI();
        });
    }

    public void UpdateUI()
    {
        /* Update the folder selection view */
        if (ManualScanPaths.Count() < MaxPathNumber)
        {
            SelectFoldersColor = colorEnabled;
            AllowPathAddition = true;
        }
        else
        {
            SelectFoldersColor = colorDisabled;
            AllowPathAddition = false;
        }

        /* Update the Scan Button */
        _logger.Debug($"Conditions for ScanButtonEnabled: " +
                      $"IsScanning [{IsScanning}], " +
                      $"IsScheduledScanning[{IsScheduledScanning}], " +
                      $"IsUpdating[{IsUpdating}], " +
                      $"ScanMode[{Mode}], " +
                      $"ManualScanPaths.Count[{ManualScanPaths.Count()}], " +
                      $"IsAMConfigurationOn[{IsAMConfigurationOn}], " +
                      $"IsScannerRunning[{IsScannerRunning}]");
        // Starts from disabled with a tooltip shown, so each branch below only picks the reason or
        // clears the tooltip.
        ScanButtonEnabled = false;
        IsShowScanButtonTooltip = true;
        // Reasons are checked in priority order. For example, with anti-malware on while a
        // scheduled scan runs during an update, only the scheduled-scan tooltip shows.
        if (!IsAMConfigurationOn)
        {
            ScanButtonTooltipContent = Resources.ScanButtonAntiMalwareDisabledTooltip;
        }
        else if (IsScheduledScanning)
        {
            ScanButtonTooltipContent = Resources.ScanButtonScheduleScanningTooltip;
        }
        else if (IsScanning)
        {
            ScanButtonTooltipContent = Resources.ScanButtonManualScanningTooltip;
        }
        else if (IsUpdating)
        {
            ScanButtonTooltipContent = Resources.ScanButtonUpdatingTooltip;
        }
        else if (Mode == ManualScanMode.CustomScan && ManualScanPaths.Count() == 0)
        {
            ScanButtonTooltipContent = Resources.ScanButtonNoFolderSelectedTooltip;
        }
        else if (!IsScannerRunning)
        {
            // The button stays disabled without a tooltip, and ScanButtonTooltipContent keeps
            // whatever text it had before.
            IsShowScanButtonTooltip = false;
        }
        else
        {
            // The button enables only when every check above has passed.
            ScanButtonEnabled = true;
            IsShowScanButtonTooltip = false;
        }

        /* Update the number of selected folder */
        int selectedPathCount = ManualScanPaths.Count();
        // For example, 3 paths formats 3 into the template and shows it, while 0 clears and hides
        // the text.
        if (selectedPathCount > 0)
        {
            NumberOfSelectedPathStr = string.Format(Resources.ManualScanNumberOfSelectedPaths, selectedPathCount);
            IsNumOfSelectedPathVisible = true;
        }
        else
        {
            NumberOfSelectedPathStr = string.Empty;
            IsNumOfSelectedPathVisible = false;
        }
    }
}

public partial class ManualScanPathViewModel : ObservableObject
{
    [ObservableProperty] private Visibility _visibility;
    [ObservableProperty] private string _path;

    public ManualScanPathViewModel(string path)
    {
        // New path items start visible.
        _visibility = Visibility.Visible;
        _path = path;
    }
}

[ValueConversion(typeof(ManualScanMode), typeof(bool))]
public class RadioCheckedToManualScanModeConverter : IValueConverter
{
    /// <summary>
    /// Returns true when the parameter names the bound mode. For example, bound Mode CustomScan
    /// with parameter "CustomScan" gives true and "FullScan" gives false.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value == null || parameter == null)
        {
            return DependencyProperty.UnsetValue;
        }

        var enumType = value.GetType();
        // A number that matches no member of the enum yields UnsetValue instead of a check state.
        if(!Enum.IsDefined(enumType, value))
        {
            return DependencyProperty.UnsetValue;
        }

        bool isMatch = false;
        if(Enum.TryParse(enumType, parameter.ToString(), out var parsedParameter) && null != parsedParameter)
        {
            // Both sides are compared as int, which works for enums with an int underlying type.
            isMatch = (int)parsedParameter == (int)value;
        }
        else
        {
            isMatch = false;
        }

        return isMatch;
    }

    /// <summary>
    /// Only a checked radio button writes back: the parameter names the mode, which is parsed
    /// into the target enum type. An unchecked button, or an empty or missing parameter, leaves the
    /// source unchanged.
    /// </summary>
    public object ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        string strValue = parameter?.ToString() ?? "";
        // A parameter that names no member of the target enum makes Enum.Parse throw.
        return value is not true || strValue == "" ? DependencyProperty.UnsetValue : Enum.Parse(targetType, strValue);
    }
}
