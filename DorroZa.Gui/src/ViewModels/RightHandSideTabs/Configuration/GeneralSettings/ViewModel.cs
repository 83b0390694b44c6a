/*
 * Drives the general-settings tab: the user gathers target devices from the current selection,
 * edits settings in the editor scope, and applies every set setting to all listed devices. Add
 * subscribes to each new device's idle changes so IsBusy stays current, and RemoveAll unsubscribes
 * them and empties the list. Opening another project also empties the list. Apply builds a
 * per-device value mapping, asks for confirmation, warns if any device is busy, then passes nodes
 * and mapping to the general-settings service and logs any failure.
 */
using GalaSoft.MvvmLight.CommandWpf;
using log4net;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ICommand = System.Windows.Input.ICommand;
using DorroZa.ApplicationServices;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;
using VendorBranding;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.GeneralSettings
{
	public class ViewModel : WeViewModelBase, IViewModel
	{
		private readonly DorroZa.ApplicationServices.IGeneralSettings m_generalSettings;
		private readonly ISelectionService m_selectionService;
		private readonly ILog m_log;
		private readonly IDialogService m_dialogService;
		private readonly IDeviceViewModelFactory m_deviceViewModelFactory;
		private readonly ICommandRunnerService m_commandRunnerService;
		private readonly IVendor m_vendor;
		private readonly IDeviceDescriptionFactory m_deviceDescriptionFactory;

		public ViewModel(
			DorroZa.ApplicationServices.IGeneralSettings generalSettings,
			ISelectionService selectionService,
			ILog log,
			IDialogService dialogService,
			IGlobalState globalState,
			ISettingsEditorScopeFactory settingsEditorScopeFactory,
			IDeviceViewModelFactory deviceViewModelFactory,
			ICommandRunnerService commandRunnerService,
			IVendor vendor,
			IDeviceDescriptionFactory deviceDescriptionFactory
			)
		{
			if (generalSettings == null) throw new ArgumentNullException("generalSettings");
			if (selectionService == null) throw new ArgumentNullException("selectionService");
			if (log == null) throw new ArgumentNullException("log");
			if (dialogService == null) throw new ArgumentNullException("dialogService");
			if (globalState == null) throw new ArgumentNullException("globalState");
			if (settingsEditorScopeFactory == null) throw new ArgumentNullException("settingsEditorScopeFactory");
			if (deviceViewModelFactory == null) throw new ArgumentNullException("deviceViewModelFactory");
			if (commandRunnerService == null) throw new ArgumentNullException("commandRunnerService");
			if (vendor == null) throw new ArgumentNullException ("vendor");
			if (deviceDescriptionFactory == null) throw new ArgumentNullException ("deviceDescriptionFactory");

			// The scope is built once from the schema, so edited settings survive a project
			// change; only the device list is cleared then.
			EditorScope = settingsEditorScopeFactory.Create(generalSettings.Schema);
			m_generalSettings = generalSettings;
			m_selectionService = selectionService;
			m_log = log;
			m_dialogService = dialogService;
			m_deviceViewModelFactory = deviceViewModelFactory;
			m_commandRunnerService = commandRunnerService;
			m_vendor = vendor;
			m_deviceDescriptionFactory = deviceDescriptionFactory;

			globalState.CurrentlyOpenProjectChanged += OnProjectChanged;
		}

		void OnProjectChanged (Models.IProject newProject)
		{
			EditorScope.Devices.Clear ();
		}

		public ISettingsEditorScope EditorScope { get; }

		/// <summary>
		/// A new RelayCommand is created on each property read.
		/// </summary>
		public ICommand Add => new RelayCommand(DoAddDevices, CanAddDevices);

		private void DoAddDevices()
		{
			foreach (var node in
				GetSelectedVendorDevicesNotInConflict()
					.Where(n => EditorScope.Devices.All(d => d.NetworkNode != n))
				)
			{
				m_commandRunnerService.RegisterIdleChangedEvent(node, OnIdleChanged);
				EditorScope.Devices.Add(m_deviceViewModelFactory.Create(node));
				this.RaisePropertyChanged(() => IsBusy);
			}
		}

		void OnIdleChanged(bool isIdle)
		{
			this.RaisePropertyChanged(() => IsBusy);
		}

		private bool CanAddDevices()
		{
			var nodes = GetSelectedVendorDevicesNotInConflict();
			if (nodes.Length == 0)
			{
				return false;
			}

			// For example, with three eligible selected nodes of which two are already listed, All
			// returns false, so the command stays enabled to add the third.
			return nodes.All(n => EditorScope.Devices.Any(d => d.NetworkNode == n)) == false;
		}

		public ICommand RemoveAll => new RelayCommand(DoRemoveAllDevices, CanRemoveAllDevices);

		void DoRemoveAllDevices()
		{
			// ToArray snapshots the nodes before the list is cleared, so each listed node gets its
			// idle callback removed.
			foreach (var node in EditorScope.Devices.Select(d => d.NetworkNode).ToArray())
			{
				m_commandRunnerService.UnregisterIdleChangedEvent(node, OnIdleChanged);
			}
			EditorScope.Devices.Clear();
			this.RaisePropertyChanged(() => IsBusy);
		}

		bool CanRemoveAllDevices()
		{
			return EditorScope.Devices.Count > 0;
		}

		public ICommand Apply => new RelayCommand(DoApply, CanApply);

		/// <summary>
		/// True while any listed device's node is not idle. OnIdleChanged raises this again
		/// whenever a subscribed device changes state.
		/// </summary>
		public bool IsBusy => EditorScope.Devices.Select(d => d.NetworkNode).ToArray().Any(n => m_commandRunnerService.IsIdle(n) == false);

		private bool IsValueApplicable(IVendorDeviceNode target, ISettingViewModel setting)
		{
			return !setting.RouterSwitchesOnly || m_vendor.Devices.IsRouterSwitch(target.Model);
		}

		/// <summary>
		/// For a device that is not a router switch, a setting limited to router switches maps to
		/// null; otherwise the parsed value is read at call time.
		/// </summary>
		private object MapSettingsValue(IVendorDeviceNode target, ISettingViewModel setting)
		{
			return IsValueApplicable(target, setting) ? setting.ParsedValue : null;
		}

		void DoApply()
		{
			// Maps each set setting's Id to a function evaluated per device, so ParsedValue is
			// read only when Apply invokes it. ToDictionary throws if two set settings share an
			// Id.
			var mapping = EditorScope.Categories
				.SelectMany(c => c.GroupedSettings.SelectMany(gs => gs.Settings))
				.Where(s => s.IsSet)
				.ToDictionary(s => s.Id, s => new Func<IVendorDeviceNode, object>(dev => MapSettingsValue(dev, s)));
			var nodes = EditorScope.Devices.Select(d => d.NetworkNode).ToArray();

			var msg = string.Format("You are about to apply general settings to {0} devices.\n\nDo you wish to continue?", nodes.Length);
			if (m_dialogService.MessageBox(msg, "Info", MessageBoxButton.YesNo, MessageBoxResult.No, MessageBoxImage.Question) != MessageBoxResult.Yes)
			{
				return;
			}

			// Busy devices are not skipped: on Yes they receive the settings like the rest.
			if (nodes.Any(n => m_commandRunnerService.IsIdle(n) == false))
			{
				var dlgRes = m_dialogService.MessageBox(
					"Some devices are busy. Do you wish to apply settings anyway?",
					"Confirm",
					MessageBoxButton.YesNo,
					MessageBoxResult.No,
					MessageBoxImage.Warning);
			
				if (dlgRes != MessageBoxResult.Yes)
				{
					return;
				}
			}

			try
			{
				m_generalSettings.Apply(nodes, mapping);
			}
			catch (Exception ex)
			{
				// A failure is only logged; the user is not shown a message here.
				m_log.Error("Failed to apply settings on network nodes.", ex);
			}
		}

		private bool CanApply()
		{
			if (EditorScope.Devices.Count == 0)
			{
				return false;
			}

			int setCount = 0, validCount = 0;
			foreach (var s in EditorScope.Categories
				.SelectMany(c => c.GroupedSettings.SelectMany(gs => gs.Settings))
				.Where(s => s.IsSet))
			{
				setCount++;
				if (s.IsValid)
				{
					validCount++;
				}
			}
			// For example, three set settings with two valid give 3 != 2, so Apply is disabled,
			// and it is also disabled when no setting is set. Requiring every set setting to be
			// valid means its parse succeeded, which ParsedValue needs in the mapping.
			return setCount > 0 && setCount == validCount;
		}

		private IVendorDeviceNode[] GetSelectedVendorDevicesNotInConflict()
		{
			// Eligible nodes are vendor device nodes whose description the vendor marks as
			// supporting general config editing, with no IP conflict and a non-null, valid
			// firmware version.
			return m_selectionService.SelectedNetworkNodesAs<INetworkNode>()
				.OfType<IVendorDeviceNode>()
				.Where(n => m_vendor.Devices.Capabilities.SupportsGeneralConfigEditing(m_deviceDescriptionFactory.Create(n)))
				.Where(n => n.IpConflict == false
					&& n.FirmwareVersion != null
					&& n.FirmwareVersion.IsValid == true)
				.ToArray();
		}
	}
}
