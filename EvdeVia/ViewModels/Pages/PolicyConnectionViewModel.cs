/*
 * Holds a policy name, the last policy check time and two feature rows, EndpointSensor and
 * SNapshot, each showing a localized status string. A FeatureStatusReceiver owned by the view
 * model raises module-status and core-info events. The handlers subscribed in the constructor
 * apply each event on UiDispatcher's thread. Each module-status batch resets both rows to NoData,
 * then maps every agent's item for a row's module id straight to that row's status, with no
 * combined rows.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Threading;
using UiBridge;
using Utility;
using Utility.Models;
using EvdeVia.L10N;

namespace EvdeVia.ViewModels.Pages
{
	public partial class PolicyConnectionViewModel : ObservableObject
	{
		[ObservableProperty] private string _policyName = string.Empty;
		[ObservableProperty] private long _lastPolicyCheckTime;
		[ObservableProperty]
		private ObservableCollection<FeatureStatusViewModel> _featureStatusList = new ObservableCollection<FeatureStatusViewModel>
		{
			new(ModuleId.EndpointSensor, FeatureStatus.NoData),
			new(ModuleId.SNapshot, FeatureStatus.NoData)
		};
		/// <summary>
		/// When this is null, both handlers silently discard incoming data.
		/// </summary>
		public Dispatcher? UiDispatcher { get; set; }

		public FeatureStatusReceiver StatusReceiver { get; } = new FeatureStatusReceiver();

		public PolicyConnectionViewModel()
		{
			StatusReceiver.ModuleStatusDataReceived += OnModuleStatusDataReceived;
			StatusReceiver.CoreInfoDataReceived += OnCoreInfoDataReceived;
		}

		public void OnModuleStatusDataReceived(List<KeyValuePair<AgentId, List<ModuleStatusData.Types.Item>>> dataList)
		{
			// Invoke runs synchronously, so the whole batch is applied on the dispatcher thread
			// before the handler returns.
			UiDispatcher?.Invoke(() =>
			{
				// Clearing first means a module that no agent in this batch reports shows NoData.
				ClearFeatureStatusList();
				// A duplicate Id inside one agent's list makes ToDictionary throw, leaving the
				// rows cleared.
				foreach (var data in dataList)
				{
					// Convert List<Item> to Dictionary<ModuleId, Item>
					var items = data.Value.ToDictionary(item => item.Id, item => item);
					foreach (var featureStatusViewModel in FeatureStatusList)
					{
						if (items.TryGetValue(featureStatusViewModel.FeatureId, out var moduleStatusData))
						{
							// Statuses other than the three handled leave the row at NoData.
							// Later agents in dataList overwrite earlier ones.
							switch (moduleStatusData.Status)
							{
								case ModuleStatus.Enabled:
									featureStatusViewModel.UpdateStatus(FeatureStatus.Enabled);
									break;
								case ModuleStatus.PartialEnabled:
									featureStatusViewModel.UpdateStatus(FeatureStatus.PartialEnabled);
									break;
								case ModuleStatus.Disabled:
									featureStatusViewModel.UpdateStatus(FeatureStatus.Disabled);
									break;
							}
						}
					}
				}
			});
		}
		
		public void OnCoreInfoDataReceived(CoreInfoData? data)
		{
			UiDispatcher?.Invoke(() =>
			{
				if (data == null)
				{
					// A null payload means there is no core info, so the name becomes empty and
					// the time 0.
					ClearPolicy();
				}
				else
				{
					PolicyName = data.Policy;
					LastPolicyCheckTime = data.LastPolicyUpdate;
				}
			});
		}
		
		public void ClearPolicy()
		{
			PolicyName = string.Empty;
			LastPolicyCheckTime = 0;
		}

		public void ClearFeatureStatusList()
		{
			foreach (var featureStatusViewModel in FeatureStatusList)
			{
				featureStatusViewModel.UpdateStatus(FeatureStatus.NoData);
			}
		}
	}

	public partial class FeatureStatusViewModel : ObservableObject
	{
		/// <summary>
		/// FeatureId is set once by the constructor, and Status is the localized text shown for the
		/// row.
		/// </summary>
		[ObservableProperty] private ModuleId _featureId;
		[ObservableProperty] private string _status;

		public FeatureStatusViewModel(ModuleId featureId, FeatureStatus status)
		{
			_featureId = featureId;
			_status = GetStatusString(status);
		}

		public void UpdateStatus(FeatureStatus status)
		{
			Status = GetStatusString(status);
		}
		
		/// <summary>
		/// Any value other than Enabled, Disabled or PartialEnabled, including NoData, maps to the
		/// no-data text.
		/// </summary>
		private static string GetStatusString(FeatureStatus status)
		{
			return status switch
			{
				FeatureStatus.Enabled => Resources.ModuleStatusEnabled,
				FeatureStatus.Disabled => Resources.ModuleStatusDisabled,
				FeatureStatus.PartialEnabled => Resources.ModuleStatusPartialEnabled,
				_ => Resources.ModuleStatusNoData
			};
		}
	}
}
