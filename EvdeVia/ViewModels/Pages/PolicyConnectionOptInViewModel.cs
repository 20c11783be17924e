/*
 * Holds a policy name, the last policy check time and a fixed list of feature rows, each showing a
 * localized status string. A FeatureStatusReceiver owned by the view model raises module-status
 * and core-info events. The handlers subscribed in the constructor apply each event on
 * UiDispatcher's thread. Every module-status batch first resets the rows to NoData, then applies
 * each agent's items in list order, so a later agent can overwrite an earlier one. The Am row is
 * derived from several modules of the two Tordeto agents instead of being read from a single item.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using UiBridge;
using Utility;
using Utility.Models;
using EvdeVia.L10N;

namespace EvdeVia.ViewModels.Pages
{
	public partial class PolicyConnectionOptInViewModel : ObservableObject
	{
		[ObservableProperty] private string _policyName = string.Empty;
		[ObservableProperty] private long _lastPolicyCheckTime;
		/// <summary>
		/// The constructor fixes the rows and their order; the handlers only update rows in place
		/// and never add or remove one.
		/// </summary>
		[ObservableProperty] private ObservableCollection<FeatureStatusOptInViewModel> _featureStatusList;
		/// <summary>
		/// When this is null, both handlers drop the incoming data without updating anything, so it
		/// must be set before any update can appear.
		/// </summary>
		public Dispatcher? UiDispatcher { get; set; }

		public FeatureStatusReceiver StatusReceiver { get; } = new FeatureStatusReceiver();

		public PolicyConnectionOptInViewModel()
		{
			_featureStatusList = new ObservableCollection<FeatureStatusOptInViewModel>
			{
				new(ModuleId.Am, FeatureStatus.NoData),
				new(ModuleId.BehaviorMonitor, FeatureStatus.NoData),
				new(ModuleId.Ade, FeatureStatus.NoData),
				new(ModuleId.AdExecveHandler, FeatureStatus.NoData),
				new(ModuleId.AdDlopenHandler, FeatureStatus.NoData),
				new(ModuleId.AdFilemodHandler, FeatureStatus.NoData),
				new(ModuleId.SNapshot, FeatureStatus.NoData),
				new(ModuleId.EndpointSensor, FeatureStatus.NoData), 
				new(ModuleId.Saom, FeatureStatus.NoData),
				new(ModuleId.KernelDlpWidgetManager, FeatureStatus.NoData)
			};
			// On an X86 operating system the Nxg row starts as Disabled, and
			// ClearFeatureStatusList leaves it that way; it changes only when a batch reports an
			// Nxg item with a handled status.
			if (RuntimeInformation.OSArchitecture.Equals(Architecture.X86))
			{
				FeatureStatusList.Add(new FeatureStatusOptInViewModel(ModuleId.Nxg, FeatureStatus.Disabled));
			}
			else
			{
				FeatureStatusList.Add(new FeatureStatusOptInViewModel(ModuleId.Nxg, FeatureStatus.NoData));
			}
			StatusReceiver.ModuleStatusDataReceived += OnModuleStatusDataReceived;
			StatusReceiver.CoreInfoDataReceived += OnCoreInfoDataReceived;
		}

		public void OnModuleStatusDataReceived(List<KeyValuePair<AgentId, List<ModuleStatusData.Types.Item>>> dataList)
		{
			// Invoke runs the update synchronously on the dispatcher's thread, so the bound rows
			// are changed only from that thread.
			UiDispatcher?.Invoke(() =>
			{
				// Resetting first means a row that no agent in this batch reports ends up as
				// NoData instead of keeping an older status.
				ClearFeatureStatusList();
				foreach (var data in dataList)
				{
					// ToDictionary below throws if one agent's list holds two items with the same
					// Id, and the exception ends the batch with the rows already cleared.
					var agentId = data.Key;
					// Convert List<Item> to Dictionary<ModuleId, Item>
					var items = data.Value.ToDictionary(item => item.Id, item => item);
					foreach (var featureStatusViewModel in FeatureStatusList)
					{
						// The Am row combines several modules and is only computed from the two
						// Tordeto agent ids; other agents never change it.
						if (featureStatusViewModel.FeatureId == ModuleId.Am)
						{
							if (agentId == AgentId.AgentIdTordeto64bit || agentId == AgentId.AgentIdTordeto32bit)
							{
								// IsModuleEnable gives true, false or null per module, so a module
								// missing from this agent's items stays distinct from one that is
								// present but not enabled.
								var amRelatedModuleStatus = new AMRelatedModuleStatus(agentId)
								{
									trendXEnabled = IsModuleEnable(items, ModuleId.TrendX),
									bmEnabled = IsModuleEnable(items, ModuleId.Bm)
								};

								if (agentId == AgentId.AgentIdTordeto64bit)
								{
									amRelatedModuleStatus.amEnabled = IsModuleEnable(items, ModuleId.Am64);
								}
								else if (agentId == AgentId.AgentIdTordeto32bit)
								{
									// Only the 32-bit agent sets ncieEnabled; for the 64-bit agent
									// it is not assigned here.
									amRelatedModuleStatus.amEnabled = IsModuleEnable(items, ModuleId.Am32);
									amRelatedModuleStatus.ncieEnabled = IsModuleEnable(items, ModuleId.NetworkConnectionInspection32);
								}

								// If both Tordeto agents are in the batch, the later one wins
								// unless its result is NoData. For example, the 64-bit agent
								// giving Enabled followed by the 32-bit agent giving NoData leaves
								// the row Enabled.
								var result = amRelatedModuleStatus.GetAMStatus();
								// NoData don't update status
								if (result != FeatureStatus.NoData)
								{
									featureStatusViewModel.UpdateStatus(result);
								}
							}
						}
						else
						{
							if (items.TryGetValue(featureStatusViewModel.FeatureId, out var moduleStatusData))
							{
								// Only Enabled, PartialEnabled and Disabled are mapped; any other
								// status leaves the row as it was set so far in this batch.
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
				}
			});
		}
		
		public void OnCoreInfoDataReceived(CoreInfoData? data)
		{
			UiDispatcher?.Invoke(() =>
			{
				// A null payload resets the name to empty and the check time to 0.
				if (data == null)
				{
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
				// Skipping Nxg on X86 keeps its initial Disabled status instead of dropping it to
				// NoData.
				if(featureStatusViewModel.FeatureId == ModuleId.Nxg &&
					RuntimeInformation.OSArchitecture.Equals(Architecture.X86))
				{
					continue;
				}
				featureStatusViewModel.UpdateStatus(FeatureStatus.NoData);
			}
		}

		/// <summary>
		/// Returns true only for Enabled, false for any other status of a present module, and null
		/// when the module is absent.
		/// </summary>
		private static bool? IsModuleEnable(Dictionary<ModuleId, ModuleStatusData.Types.Item> dictionary, ModuleId moduleId)
		{
			if (dictionary.TryGetValue(moduleId, out var itemValue))
			{
				return itemValue.Status == ModuleStatus.Enabled;
			}
			return null;
		}
	}

	public partial class FeatureStatusOptInViewModel : ObservableObject
	{
		/// <summary>
		/// Status holds the localized text from Resources, not the enum, so the FeatureStatus
		/// cannot be read back from a row.
		/// </summary>
		[ObservableProperty] private ModuleId _featureId;
		[ObservableProperty] private string _status;

		public FeatureStatusOptInViewModel(ModuleId featureId, FeatureStatus status)
		{
			_featureId = featureId;
			_status = GetStatusString(status);
		}

		public void UpdateStatus(FeatureStatus status)
		{
			Status = GetStatusString(status);
		}
		
		/// <summary>
		/// NoData and any unlisted FeatureStatus value both map to the no-data text.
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
