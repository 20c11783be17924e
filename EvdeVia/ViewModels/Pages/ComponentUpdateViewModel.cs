/*
 * Backs the component update page: the receiver raises component and core info events, and each
 * handler runs on the UI dispatcher to update bound properties. Component data is filtered to
 * items the name converter can label, ordered by display order and rebuilt into the list. Null
 * component data resets every field, while null core data is ignored. UiDispatcher must be set
 * before events arrive, or the updates are skipped.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using log4net;
using EvdeVia.Helpers;
using EvdeVia.Models;

namespace EvdeVia.ViewModels.Pages
{
    public partial class ComponentUpdateViewModel : ObservableObject
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Invoke runs each handler's body on this dispatcher's thread and blocks the caller until
        /// it finishes; while this is null the ?. skips the call and the incoming data is lost.
        /// </summary>
        public Dispatcher UiDispatcher { get; set; }

        [ObservableProperty]
        private ObservableCollection<ComponentInfoViewModel> _componentInfoList = new ObservableCollection<ComponentInfoViewModel>();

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

        public ComponentInfoReceiver ComponentInfoReceiver { get; } = new ComponentInfoReceiver();

        private readonly ToComponentNameConverter _converter = new ToComponentNameConverter();

        public ComponentUpdateViewModel()
        {
            // The receiver is created with this view model, so subscribing here wires both events
            // before any data can be handled.
            ComponentInfoReceiver.ComponentInfoDataReceived += OnComponentInfoDataReceived;
            ComponentInfoReceiver.CoreInfoDataReceived += OnCoreInfoDataReceived;
        }

        public void OnComponentInfoDataReceived(UiBridge.ComponentInfoData information, bool isEPP)
        {
            UiDispatcher?.Invoke(() =>
            {
                // A null payload clears the core info fields too (AgentGuid, BusinessID), not only
                // the list.
                if (information == null)
                {
                    ClearComponentUpdateInfo();
                    return;
                }
                LastComponentUpdate = information.LastComponentUpdate;
                _logger.Info($"LastComponentUpdate: {LastComponentUpdate}");

                // Filtering runs before sorting so the display order key is only computed for
                // items that will be shown.
                var sortedComponents = SortComponents(FilterComponents(information));
                // The existing collection is cleared and refilled rather than replaced, so views
                // bound to it keep the same instance and get change notifications per item.
                ComponentInfoList.Clear();
                foreach (var com in sortedComponents)
                    ComponentInfoList.Add(new ComponentInfoViewModel(com.Kclass, com.Type, com.Version, com.Time));
            });
        }

        public void OnCoreInfoDataReceived(UiBridge.CoreInfoData information)
        {
            UiDispatcher?.Invoke(() =>
            {
                // Unlike null component data, null core data leaves the previous AgentGuid and
                // BusinessID in place.
                if (information == null)
                    return;
                AgentGuid = information.AgentGuid;
                BusinessID = information.CompanyId;
            });
        }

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

        private List<UiBridge.ComponentInfoData.Types.Item> FilterComponents(UiBridge.ComponentInfoData componentInfo)
        {
            // 只顯示組件器清單中有登記説明的組件
            return componentInfo.Items
                .Where(item => !string.IsNullOrEmpty((string)_converter.Convert(new object[] { item.Kclass, item.Type }, typeof(int), typeof(int), System.Globalization.CultureInfo.InvariantCulture)))
                .ToList();
        }

        private List<UiBridge.ComponentInfoData.Types.Item> SortComponents(List<UiBridge.ComponentInfoData.Types.Item> components)
        {
            // OrderBy is a stable sort, so items with equal display order keep the order in which
            // they were received.
            return components.OrderBy(ComponentHelper.GetComponentDisplayOrder).ToList();
        }
    }

    public partial class ComponentInfoViewModel : ObservableObject
    {
        [ObservableProperty]
        private int _kclass;

        [ObservableProperty]
        private int _type;

        [ObservableProperty]
        private string _version;

        [ObservableProperty]
        private long _time;

        public ComponentInfoViewModel(int kclass, int type, string version, long time)
        {
            // Assigning the backing fields directly sets the values without raising property
            // change notifications during construction.
            _kclass = kclass;
            _type = type;
            _version = version;
            _time = time;
        }
    }

    /// <summary>
    /// Carries the outcome of an update run together with how long it took.
    /// </summary>
    public class UpdateFinishedEventArgs : EventArgs
    {
        public UpdateFinishedEventArgs(UiBridge.UpdateNowResult updateResult, TimeSpan timeElapsed)
        {
            UpdateResult = updateResult;
            TimeElapsed = timeElapsed;
        }

        public UiBridge.UpdateNowResult UpdateResult { get; }
        public TimeSpan TimeElapsed { get; }
    }
}
