/*
 * Shows the component update page: component versions, the latest update time, account and agent
 * identifiers, reputation service sources, and whether the Update button can be used. The two
 * receivers push data through events wired in the constructor, and each handler applies its
 * changes on the UI thread through UiDispatcher. Component data is filtered to items the name
 * converter recognises, put into display order, and added as ComponentInfoOptInViewModel rows.
 * Agent status from every reporting agent is combined into one enabled state and tooltip for the
 * Update button.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Google.Protobuf.Collections;
using log4net;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Threading;
using UiBridge;
using Utility.Models;
using EvdeVia.Helpers;
using EvdeVia.L10N;
using EvdeVia.Models;
using Wpf.Ui.Controls;


#nullable disable
namespace EvdeVia.ViewModels.Pages
{
    public partial class ComponentUpdateOptInViewModel : ObservableObject
    {
        //log
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Placeholder text shown for a reputation service when an EPP report has no entries for
        /// it, or when the web service list holds one empty entry.
        /// </summary>
        private const string ReputationServiceEmptyString = "/";

        // Dispatcher for UI commands
        public Dispatcher UiDispatcher { get; set; }

        /// <summary>
        /// Each page instance owns its own receivers, and the constructor subscribes to their
        /// events.
        /// </summary>
        public ComponentInfoReceiver ComponentInfoReceiver { get; } = new ();
        public AgentStatusReceiver AgentStatusReceiver { get; } = new (RequestBy.Ui);

        #region Converters
        /// <summary>
        /// Used only to decide which items count as known components during filtering.
        /// </summary>
        private readonly ToComponentNameConverter _converter = new ToComponentNameConverter();
        #endregion


        #region ViewProperty
        [ObservableProperty]
        private ObservableCollection<ComponentInfoOptInViewModel> _componentInfoList = new ObservableCollection<ComponentInfoOptInViewModel>();

        [ObservableProperty]
        private long _lastComponentUpdate = 0;

        [ObservableProperty]
        private string _businessID = "";

        [ObservableProperty]
        private string _agentVersion = "";

        [ObservableProperty]
        private string _agentGuid = "";

        [ObservableProperty]
        private string _server = "";

        [ObservableProperty]
        private string _fileReputationService = "";

        [ObservableProperty]
        private string _webReputationService = "";

        [ObservableProperty]
        private bool _updateButtonEnabled;

        [ObservableProperty]
        private bool _isShowUpdateButtonTooltip;

        [ObservableProperty]
        private string _updateButtonTooltipContent = "";
        #endregion


        public ComponentUpdateOptInViewModel()
        {
            // If UiDispatcher is never set, these handlers silently drop every update, because
            // each one uses a null-conditional Invoke.
            ComponentInfoReceiver.ComponentInfoDataReceived += OnComponentInfoDataReceived;
            ComponentInfoReceiver.CoreInfoDataReceived += OnCoreInfoDataReceived;
            AgentStatusReceiver.AgentStatusDataReceived += OnAgentStatusDataReceived;
        }


        public void OnComponentInfoDataReceived(ComponentInfoData information, bool isEPP)
        {
            // Invoke blocks the receiver's thread until the UI thread has applied the change, so
            // bound properties and the collection are only touched on the UI thread.
            UiDispatcher?.Invoke(() =>
            {
                // A null report clears the page rather than keeping stale values.
                if (information == null)
                {
                    ClearComponentUpdateInfo();
                    return;
                }

                _logger.Info($"LastComponentUpdate: Current: {LastComponentUpdate}, got: {information.LastComponentUpdate}, {isEPP}");
                // Math.Max stops the shown time from going backwards across reports, e.g. current
                // 500 and received 300 leaves 500.
                LastComponentUpdate = Math.Max(LastComponentUpdate, information.LastComponentUpdate);

                // One entry is shown as it is, even if it is empty. Two or more entries show the
                // local-service resource text instead.
                if (information.FileReputationService is { Count: > 0 } fileReputationService)
                {
                    FileReputationService = (fileReputationService.Count() == 1 ) ? fileReputationService.First() : Resources.FileReputationServiceLocal;
                }
                else if (isEPP)
                {
                    // For a non-EPP report with no entries, the previous value is kept.
                    FileReputationService = ReputationServiceEmptyString;
                }

                if (information.WebReputationService is { Count: > 0 } webReputationService)
                {
                    // One non-empty entry is shown as it is, one empty entry becomes "/", and two
                    // or more entries show the local-service resource text.
                    WebReputationService = webReputationService.Count() == 1
                        ? webReputationService.First() != string.Empty
                            ? webReputationService.First()
                            : ReputationServiceEmptyString
                        : Resources.WebReputationServiceLocal;
                }
                else if (isEPP)
                {
                    WebReputationService = ReputationServiceEmptyString;
                }

                var sortedItems = SortComponents(FilterComponents(information));

                // Rows are appended to whatever the list already holds; only a null report clears
                // it.
                foreach (var item in sortedItems)
                {
                    ComponentInfoList.Add(new ComponentInfoOptInViewModel(item.Kclass, item.Type, item.Version, item.Time));
                }

            });
        }

        public void OnCoreInfoDataReceived(CoreInfoData information)
        {
            UiDispatcher?.Invoke(() =>
            {
                if (information == null)
                {
                    return;
                }

                // Empty or null fields are copied as received, without checks.
                AgentGuid = information.AgentGuid;
                BusinessID = information.CompanyId;

            });
        }

        public void OnAgentStatusDataReceived(Dictionary<AgentId, AgentStatusData> statusData)
        {
            // This null check runs before dispatching, so nothing is queued on the UI thread for a
            // null report.
            if (statusData == null)
            {
                return;
            }

            UiDispatcher?.Invoke(() =>
            {
                var isUpdating = false;
                var isScanning = false;
                var isScheduledScanning = false;

                // The flags are ORed across all agents, so one busy agent is enough. A missing
                // Status or ScheduledScanSetting counts as not busy.
                foreach (var data in statusData)
                {
                    isUpdating = isUpdating || data.Value.Status?.IsUpdating == true;
                    isScanning = isScanning || data.Value.Status?.IsScanning == true;
                    isScheduledScanning = isScheduledScanning || data.Value.ScheduledScanSetting?.IsScheduledScanScanning == true;
                }

                // The updater counts as running only when Updater reports along with GuiExe or
                // Core. For example, Updater alone gives false.
                var isUpdaterRunning = statusData.Keys.Contains(AgentId.Updater)
                                       && (statusData.Keys.Contains(AgentId.GuiExe) || statusData.Keys.Contains(AgentId.Core));

                _logger.Debug($"Conditions for UpdateButtonEnabled: IsScanning [{isScanning}], IsScheduledScanning[{isScheduledScanning}], IsUpdating[{isUpdating}], IsUpdaterRunning[{isUpdaterRunning}]");

                // Start disabled with a tooltip; the branches below pick the first matching
                // reason, in the order scheduled scan, manual scan, updating.
                UpdateButtonEnabled = false;
                IsShowUpdateButtonTooltip = true;

                if (isScheduledScanning)
                {
                    UpdateButtonTooltipContent = Resources.UpdateButtonScheduleScanningTooltip;
                }
                else if (isScanning)
                {
                    UpdateButtonTooltipContent = Resources.UpdateButtonManualScanningTooltip;
                }
                else if (isUpdating)
                {
                    UpdateButtonTooltipContent = Resources.UpdateButtonUpdatingTooltip;
                }
                else if (!isUpdaterRunning)
                {
                    // When the updater is not running, the button stays disabled and no reason is
                    // shown.
                    IsShowUpdateButtonTooltip = false;
                }
                else
                {
                    // Reaching this branch means isUpdaterRunning is true, so the button becomes
                    // enabled.
                    UpdateButtonEnabled = isUpdaterRunning;
                    IsShowUpdateButtonTooltip = false;
                }
            });
        }

        /// <summary>
        /// Resets every view property to its field default. It does no dispatching itself, so
        /// callers off the UI thread must marshal it, as OnComponentInfoDataReceived does.
        /// </summary>
        public void ClearComponentUpdateInfo()
        {
            LastComponentUpdate = 0;
            BusinessID = "";
            AgentVersion = "";
            AgentGuid = "";
            Server = "";
            FileReputationService = "";
            WebReputationService = "";
            ComponentInfoList.Clear();
        }

        private List<ComponentInfoData.Types.Item> FilterComponents(ComponentInfoData componentInfo)
        {
            // An item is kept only when the converter returns a non-empty name for its Kclass and
            // Type pair; the int target types passed in are not used to pick this result.
            return componentInfo.Items.Where(item => !string.IsNullOrEmpty((string)_converter.Convert(new object[] { item.Kclass, item.Type }, typeof(int), typeof(int), CultureInfo.InvariantCulture))).ToList();
        }

        /// <summary>
        /// OrderBy is a stable sort, so items with the same display order keep the order they
        /// arrived in.
        /// </summary>
        private List<ComponentInfoData.Types.Item> SortComponents(List<ComponentInfoData.Types.Item> components) => components.OrderBy(ComponentHelper.GetComponentDisplayOrder).ToList();

    }

    public partial class ComponentInfoOptInViewModel : ObservableObject
    {
        [ObservableProperty]
        private int _kclass;

        [ObservableProperty]
        private int _type;

        [ObservableProperty]
        private string _version;

        [ObservableProperty]
        private long _time;

        /// <summary>
        /// Assigns the backing fields directly, so no change notifications are raised while a row
        /// is built.
        /// </summary>
        public ComponentInfoOptInViewModel(int kclass, int type, string version, long time)
        {
            _kclass = kclass;
            _type = type;
            _version = version;
            _time = time;
        }

    }
}
