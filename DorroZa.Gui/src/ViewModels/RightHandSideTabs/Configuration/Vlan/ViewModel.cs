/*
 * View model for a VLAN editing tab. It loads devices through the VLAN service, lets the user add
 * and remove VLAN configurations, and tracks ports marked untagged in more than one VLAN of the
 * same device. It also bulk-fills addresses and service flags on filtered interfaces and writes
 * the result back through the service. Devices enter via AddSelected, which starts an asynchronous
 * load; the load's continuation runs on the UI task scheduler, attaches the configuration and
 * hooks each port's mode changes. The selected VlanFilter is shared state: it is pushed to every
 * device, gates the address fill, and supplies the VID for AddVlan. Every path that adds or drops
 * a Configuration pairs SubscribeToPortChangeEvents with UnsubscribeFromPortChangeEvents.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using ICommand = System.Windows.Input.ICommand;
using GalaSoft.MvvmLight.CommandWpf;
using log4net;
using log4net.Util;
using VendorBranding;
using DorroZa.ApplicationServices;
using DorroZa.ApplicationServices.Vlan;
using DorroZa.Cli.TaldeVik.Commands;
using DorroZa.Common;
using DorroZa.Models;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services.TaldeVik.Vlan;
using Port = DorroZa.Services.TaldeVik.Vlan.Port;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Vlan
{
	public class ViewModel : WeViewModelBase, IDataErrorInfo, IViewModel
	{
		private readonly ISelectionService m_selectionService;
		private readonly IDialogService m_dialogService;
		private readonly IVendor m_vendor;
		private readonly IDeviceDescriptionFactory m_deviceDescriptionFactory;
		private readonly IService m_vlanService;
		/// <summary>
		/// The entry whose Filter is null, meaning all VLANs. It is created once in the constructor
		/// and added first to AvailableVlanFilters. TrimAvailableVlans falls back to it, because it
		/// only removes entries that have a value.
		/// </summary>
		private readonly VlanFilter m_allVlansFilter;
		/// <summary>
		/// The currently selected filter. IsVlanFilterApplied reads its Filter, so it is expected
		/// to hold an entry from AvailableVlanFilters.
		/// </summary>
		private VlanFilter m_vlanFilter;
		/// <summary>
		/// True while ApplyConfigurations is in flight. DoApply sets it and its continuation clears
		/// it. The Can methods for adding, removing and applying check it.
		/// </summary>
		private bool m_isApplying;
		private bool m_isPrimaryAddressFillEnabled;
		private bool m_isSecondaryAddressFillEnabled;
		/// <summary>
		/// Parsed form of the primary IP and netmask texts, rebuilt by SyncPrimaryFillAddress on
		/// each edit. It is null when either text fails ValidateIpAddress.
		/// </summary>
		private CidrAddress m_primaryFillAddress;
		private string m_primaryFillIpAddressAsString;
		private string m_primaryFillNetmaskAsString;
		/// <summary>
		/// Step applied to the address after each filled interface. It is 0 when the increment text
		/// does not parse, and CanFill rejects 0.
		/// </summary>
		private uint m_primaryFillIncrement;
		private string m_primaryFillIncrementAsString;
		/// <summary>
		/// Secondary counterparts of the primary fill fields, kept in sync the same way.
		/// </summary>
		private CidrAddress m_secondaryFillAddress;
		private string m_secondaryFillIpAddressAsString;
		private string m_secondaryFillNetmaskAsString;
		private uint m_secondaryFillIncrement;
		private string m_secondaryFillIncrementAsString;
		/// <summary>
		/// Kept as a field, unlike the other commands, so RefreshDevice can call
		/// RaiseCanExecuteChanged on the instance the view is bound to.
		/// </summary>
		private readonly RelayCommand m_newVlan;
		private readonly IUIThreadSynchronizer m_uiThreadSynchronizer;
		private bool m_isServicesFillEnabled;
		private bool m_fillSsh;
		private bool m_fillHttp;
		private bool m_fillHttps;
		private bool m_fillIpConfig;
		private bool m_fillSnmp;

		/// <summary>
		/// Devices currently shown. While listed, each entry has IsLoadingChanged hooked and its
		/// configurations' port events subscribed.
		/// </summary>
		public ObservableCollection<Device> Devices { get; } = new ObservableCollection<Device>();

		/// <summary>
		/// Filter choices: the all-VLANs entry plus one per VID found on loaded devices or entered
		/// through DoNewVlan.
		/// </summary>
		public ObservableCollection<VlanFilter> AvailableVlanFilters { get; } = new ObservableCollection<VlanFilter>();

		public ViewModel(
			ISelectionService selectionService, ILog log,
			IDialogService dialogService, IGlobalState globalState, IVendor vendor,
			IDeviceDescriptionFactory deviceDescriptionFactory, IService vlanService,
			IUIThreadSynchronizer uiThreadSynchronizer)
		{
			if(selectionService == null) throw new ArgumentNullException(nameof(selectionService));
			if(log == null) throw new ArgumentNullException(nameof(log));
			if(dialogService == null) throw new ArgumentNullException(nameof(dialogService));
			if(globalState == null) throw new ArgumentNullException(nameof(globalState));
			if(vendor == null) throw new ArgumentNullException(nameof(vendor));
			if(deviceDescriptionFactory == null) throw new ArgumentNullException(nameof(deviceDescriptionFactory));
			if(vlanService == null) throw new ArgumentNullException(nameof(vlanService));
			if(uiThreadSynchronizer == null) throw new ArgumentNullException(nameof(uiThreadSynchronizer));

			m_selectionService = selectionService;
			m_dialogService = dialogService;
			m_vendor = vendor;
			m_deviceDescriptionFactory = deviceDescriptionFactory;
			m_vlanService = vlanService;
			m_uiThreadSynchronizer = uiThreadSynchronizer;

			// Empty strings rather than null, because the validation properties read Length on
			// these fields.
			m_primaryFillIpAddressAsString = "";
			m_primaryFillNetmaskAsString = "";
			m_primaryFillIncrementAsString = "1";

			m_secondaryFillIpAddressAsString = "";
			m_secondaryFillNetmaskAsString = "";
			m_secondaryFillIncrementAsString = "1";

			var availableVlanFilters = AvailableVlanFilters;
			// m_vlanFilter starts on the all-VLANs entry, so IsVlanFilterApplied is false until a
			// specific VLAN is chosen.
			m_vlanFilter = m_allVlansFilter = new VlanFilter{ Filter = null };
			availableVlanFilters.Add(m_allVlansFilter);

			// Turns the initial texts into the parsed fields: both fill addresses become null
			// (empty input) and both increments become 1.
			SyncPrimaryFillAddress();
			SyncSecondaryFillAddress();

			SyncPrimaryFillIncrement();
			SyncSecondaryFillIncrement();

			m_newVlan = new RelayCommand(DoNewVlan, CanDoNewVlan);

			// Loaded devices belong to the open project, so a project change drops them all.
			globalState.CurrentlyOpenProjectChanged += OnProjectChanged;
		}

		private void OnProjectChanged(IProject newProject)
		{
			ClearAllDevices();
		}

		/// <summary>
		/// Iterates a ToArray snapshot because Devices is modified inside the loop. Port handlers
		/// and the IsLoadingChanged handler are detached before each removal.
		/// </summary>
		private void ClearAllDevices()
		{
			foreach(var device in Devices.ToArray())
			{
				foreach(var vlanConfiguration in device.VlanConfigurations) UnsubscribeFromPortChangeEvents(vlanConfiguration);

				device.IsLoadingChanged -= OnIsLoadingChanged;
				Devices.Remove(device);
			}
		}

		public VlanFilter VlanFilter
		{
			get { return m_vlanFilter; }
			set
			{
				// Pushes the chosen VID, or null for all VLANs, to every device before storing the
				// selection. IsVlanFilterApplied is raised as well because it derives from the
				// selection.
				foreach(var device in Devices) device.VlanFilter = value.Filter;

				m_vlanFilter = value;
				RaisePropertyChanged(() => VlanFilter);
				RaisePropertyChanged(() => IsVlanFilterApplied);
			}
		}

		/// <summary>
		/// True only when a specific VLAN is selected. DoFill and CanFill apply address filling
		/// only in this case.
		/// </summary>
		public bool IsVlanFilterApplied => m_vlanFilter.Filter.HasValue;

		public bool IsPrimaryAddressFillEnabled
		{
			get { return m_isPrimaryAddressFillEnabled; }
			set
			{
				m_isPrimaryAddressFillEnabled = value;
				// Also re-raises the three primary text properties, so their IDataErrorInfo
				// messages, which depend on this flag, are re-read.
				RaisePropertyChanged(() => IsPrimaryAddressFillEnabled);
				RaisePropertyChanged(() => PrimaryFillIpAddressAsString);
				RaisePropertyChanged(() => PrimaryFillNetmaskAsString);
				RaisePropertyChanged(() => PrimaryFillIncrementAsString);
			}
		}

		public bool IsSecondaryAddressFillEnabled
		{
			get { return m_isSecondaryAddressFillEnabled; }
			set
			{
				m_isSecondaryAddressFillEnabled = value;
				RaisePropertyChanged(() => IsSecondaryAddressFillEnabled);
				RaisePropertyChanged(() => SecondaryFillIpAddressAsString);
				RaisePropertyChanged(() => SecondaryFillNetmaskAsString);
				RaisePropertyChanged(() => SecondaryFillIncrementAsString);
			}
		}

		public bool IsServicesFillEnabled
		{
			get { return m_isServicesFillEnabled; }
			set
			{
				m_isServicesFillEnabled = value;
				// Raising Fill makes bindings fetch a new command from the getter, so the fill
				// button's enabled state is recomputed.
				RaisePropertyChanged(() => Fill);
				RaisePropertyChanged(() => IsServicesFillEnabled);
			}
		}

		public string PrimaryFillIpAddressAsString
		{
			get { return m_primaryFillIpAddressAsString; }
			set
			{
				m_primaryFillIpAddressAsString = value;
				// Re-parses the address pair and raises all properties. The netmask's validity
				// depends on the address text and vice versa, as IsValidPrimaryFillNetmaskInput
				// shows.
				SyncPrimaryFillAddress();

				RaiseAllPropertiesChanged();
			}
		}

		public string PrimaryFillNetmaskAsString
		{
			get { return m_primaryFillNetmaskAsString; }
			set
			{
				m_primaryFillNetmaskAsString = value;
				SyncPrimaryFillAddress();

				RaiseAllPropertiesChanged();
			}
		}

		public string PrimaryFillIncrementAsString
		{
			get { return m_primaryFillIncrementAsString; }
			set
			{
				m_primaryFillIncrementAsString = value;
				RaisePropertyChanged(() => PrimaryFillIncrementAsString);

				// SyncPrimaryFillIncrement stores the parsed value, or 0 on failure, and reports
				// success; Fill is re-raised only on success. Example: "5" stores 5 and raises
				// Fill; "abc" stores 0; "0" parses and raises Fill, yet CanFill rejects it.
				if(SyncPrimaryFillIncrement()) RaisePropertyChanged(() => Fill);
			}
		}

		public string SecondaryFillIpAddressAsString
		{
			get { return m_secondaryFillIpAddressAsString; }
			set
			{
				m_secondaryFillIpAddressAsString = value;
				// Same handling as the primary address setter, for the secondary pair.
				SyncSecondaryFillAddress();

				RaiseAllPropertiesChanged();
			}
		}

		public string SecondaryFillNetmaskAsString
		{
			get { return m_secondaryFillNetmaskAsString; }
			set
			{
				m_secondaryFillNetmaskAsString = value;
				SyncSecondaryFillAddress();

				RaiseAllPropertiesChanged();
			}
		}

		public string SecondaryFillIncrementAsString
		{
			get { return m_secondaryFillIncrementAsString; }
			set
			{
				m_secondaryFillIncrementAsString = value;
				RaisePropertyChanged(() => SecondaryFillIncrementAsString);

				if(SyncSecondaryFillIncrement()) RaisePropertyChanged(() => Fill);
			}
		}

		/// <summary>
		/// Each of the five service setters re-raises Fill. The values reach interfaces only while
		/// IsServicesFillEnabled is on.
		/// </summary>
		public bool FillSsh
		{
			get { return m_fillSsh; }
			set
			{
				m_fillSsh = value;
				RaisePropertyChanged(() => Fill);
				RaisePropertyChanged(() => FillSsh);
			}
		}

		public bool FillHttp
		{
			get { return m_fillHttp; }
			set
			{
				m_fillHttp = value;
				RaisePropertyChanged(() => Fill);
				RaisePropertyChanged(() => FillHttp);
			}
		}

		public bool FillHttps
		{
			get { return m_fillHttps; }
			set
			{
				m_fillHttps = value;
				RaisePropertyChanged(() => Fill);
				RaisePropertyChanged(() => FillHttps);
			}
		}

		public bool FillIpConfig
		{
			get { return m_fillIpConfig; }
			set
			{
				m_fillIpConfig = value;
				RaisePropertyChanged(() => Fill);
				RaisePropertyChanged(() => FillIpConfig);
			}
		}

		public bool FillSnmp
		{
			get { return m_fillSnmp; }
			set
			{
				m_fillSnmp = value;
				RaisePropertyChanged(() => Fill);
				RaisePropertyChanged(() => FillSnmp);
			}
		}

		/// <summary>
		/// Returns a new RelayCommand on every read. Re-raising Fill is how the view gets CanFill
		/// evaluated again.
		/// </summary>
		public ICommand Fill => new RelayCommand(DoFill, CanFill);

		/// <summary>
		/// Walks each device's filtered VLAN configurations and writes the fill values into every
		/// 4X interface. The fill addresses are copied to locals and advanced by ref after each
		/// interface, so the stored fields stay unchanged. Example: three matching interfaces
		/// receive the start address, the start stepped once, and the start stepped twice by the
		/// increment.
		/// </summary>
		private void DoFill()
		{
			var primaryFillAddress = m_primaryFillAddress;
			var secondaryFillAddress = m_secondaryFillAddress;

			var isPrimaryAddressFillApplicable = m_isPrimaryAddressFillEnabled && IsVlanFilterApplied;
			var isSecondaryAddressFillApplicable = m_isSecondaryAddressFillEnabled && IsVlanFilterApplied;
			foreach(var device in Devices)
			{
				// Only TaldeVik4XInterface exposes the address and service setters used here; other
				// interface types are skipped.
				foreach(
					var configuration in
						device.FilteredVlanConfigurations.Where(configuration => configuration.Interface is TaldeVik4XInterface))
				{
					var @interface = (TaldeVik4XInterface)configuration.Interface;

					// Under CanFill, a null fill address can only come from both texts of its pair
					// being empty. With both pairs empty, the interface's IP address is switched
					// off instead, and services are not filled in this branch.
					if(isPrimaryAddressFillApplicable && isSecondaryAddressFillApplicable && primaryFillAddress == null &&
					   secondaryFillAddress == null)
					{
						@interface.IsIpAddressEnabled = false;
					}
					else
					{
						// When only this pair is empty, FillPrimaryAddress passes null to
						// SetPrimaryAddress and does not advance it.
						if(isPrimaryAddressFillApplicable)
						{
							FillPrimaryAddress(@interface, ref primaryFillAddress, m_primaryFillIncrement);
						}
						if(isSecondaryAddressFillApplicable)
						{
							FillSecondaryAddress(@interface, ref secondaryFillAddress, m_secondaryFillIncrement);
						}
						if(IsServicesFillEnabled)
						{
							FillServices(@interface, FillSsh, FillHttp, FillHttps, FillIpConfig, FillSnmp);
						}
					}
				}
			}
		}

		/// <summary>
		/// Requires at least one enabled action, valid texts and a non-zero increment for every
		/// enabled address pair, and at least one device with none still loading. Address fills
		/// count as actions only while a VLAN filter is applied, matching DoFill.
		/// </summary>
		private bool CanFill()
		{
			var isPrimaryAddressFillEnabled = m_isPrimaryAddressFillEnabled && IsVlanFilterApplied;
			var isSecondaryAddressFillEnabled = m_isSecondaryAddressFillEnabled && IsVlanFilterApplied;
			var oneActionSelected = isPrimaryAddressFillEnabled || isSecondaryAddressFillEnabled || IsServicesFillEnabled;
			if(!oneActionSelected) return false;

			if(isPrimaryAddressFillEnabled)
			{
				// A pair with both texts empty passes these checks, which is how DoFill clears
				// addresses.
				if(!IsValidPrimaryFillIpAddressInput || !IsValidPrimaryFillNetmaskInput) return false;
				if(m_primaryFillIncrement == 0) return false;
			}

			if(isSecondaryAddressFillEnabled)
			{
				if(!IsValidSecondaryFillIpAddressInput || !IsValidSecondaryFillNetmaskInput) return false;
				if(m_secondaryFillIncrement == 0) return false;
			}

			return Devices.Any() && Devices.All(d => !d.IsLoading);
		}


		public ICommand NewVlan => m_newVlan;

		private bool CanDoNewVlan()
		{
			// DoNewVlan adds the VLAN to every device, so all devices must have finished loading.
			// RefreshDevice raises this command's CanExecuteChanged after each load.
			return Devices.Any() && Devices.All(d => !d.IsLoading);
		}

		/// <summary>
		/// Asks for a VID, adds a default configuration to each device that lacks it, then selects
		/// the matching filter, creating it if absent. The validator accepts text only when
		/// ParseVlanFilter returns a value, so empty text and out-of-range numbers are both
		/// refused. uint.Parse relies on that validation having passed.
		/// </summary>
		private void DoNewVlan()
		{
			var enteredVlan =
				m_dialogService.TextInputDialog(
					"Please enter the VLAN ID", "",
					input =>
					{
						try
						{
							var maybeVlanFilter = ParseVlanFilter(input);
							return maybeVlanFilter.HasValue;
						}
						catch(FormatException)
						{
							return false;
						}
					});

			// A null result ends the command without changes.
			if(enteredVlan == null) return;

			var selectedVlan = uint.Parse(enteredVlan);

			foreach(var device in Devices)
			{
				// Devices that already carry this VID are skipped, so repeating the command with
				// the same id adds nothing.
				if(device.VlanConfigurations.Any(c => c.Vid == selectedVlan))
				{
					continue;
				}

				CreateVlanConfigurationAndAddToDevice(device, selectedVlan);
			}

			// If this filter already exists, use it, otherwise add a new one
			if(
				AvailableVlanFilters.Any(
					f =>
					f.Filter.HasValue &&
					f.Filter.Value == selectedVlan))
			{
				// Assigning the property rather than the field pushes the filter to all devices,
				// so the entered VLAN becomes the visible one.
				VlanFilter =
					AvailableVlanFilters.First(
						f => f.Filter.HasValue && f.Filter.Value == selectedVlan);
			}
			else
			{
				var addedVlanFilter = new VlanFilter { Filter = selectedVlan };
				AvailableVlanFilters.Add(addedVlanFilter);
				VlanFilter = addedVlanFilter;
			}
		}

		public ICommand AddVlan => new RelayCommand<Device>(DoAddVlan, CanAddVlan);

		public bool CanAddVlan(Device device) { return !m_isApplying; }

		public ICommand ResolveConflicts => new RelayCommand<Configuration>(DoResolveConflicts);

		/// <summary>
		/// Lists, for each conflicting port of the given configuration, the other VLANs of the same
		/// device where that port is untagged. On Yes it sets those other entries to PortMode.None
		/// and leaves the given configuration's ports untagged. Example: a port untagged in VLANs
		/// 10 and 20, resolved from VLAN 10, is reported as also untagged in VLAN(s) 20 and then
		/// cleared in VLAN 20.
		/// </summary>
		private void DoResolveConflicts(Configuration configuration)
		{
			var tmp = configuration.PortConfigurations.Where(pc => pc.IsInConflict);
			// Materialised once, because it is scanned again for every candidate port of each
			// other configuration.
			var portConfigurations = tmp as PortConfiguration[] ?? tmp.ToArray();

			var device = configuration.OwningDevice;
			var other = device.VlanConfigurations.Where(c => !ReferenceEquals(c, configuration));

			var untaggedPorts = new List<PortConfiguration>();
			foreach(var c in other)
			{
				// A port matches only when type, number, slot and prefix all equal those of one
				// conflicting port; the per-port grouping below matches the same full tuple.
				var q =
					c.PerTypePortConfigurations.SelectMany(kv => kv.PortConfigurations).Where(
						p =>
						p.Mode == PortMode.Untagged &&
						portConfigurations.Any(
							pc => pc.Type == p.Type && pc.Number == p.Number && pc.Slot == p.Slot &&
							      string.Equals(pc.Prefix, p.Prefix)));
				untaggedPorts.AddRange(q);
			}

			var sb = new StringBuilder($"VLAN {configuration.Vid}");
			sb.AppendLine($"\n{configuration.OwningDevice.Hostname}");
			sb.AppendLine($"{configuration.OwningDevice.IpAddress}");
			sb.AppendLine();

			foreach(var port in portConfigurations)
			{
				var conflictingConfigurations =
					untaggedPorts.Where(
						o => o.Type == port.Type && o.Number == port.Number && o.Slot == port.Slot &&
						     string.Equals(o.Prefix, port.Prefix)).ToList();

				// Joins the VIDs of the other configurations that hold the same port untagged,
				// e.g. "20, 30".
				var conflictingVids = string.Join(", ", conflictingConfigurations.Select(p => p.OwningConfiguration.Vid));
				sb.AppendLine($"Port {port.PortName} are also marked as untagged in VLAN(s) {conflictingVids}");
			}

			var result = m_dialogService.MessageBox(
				$"{sb}\nDo you want to remove the ports in the other VLAN(s)?", "Warning",
				MessageBoxButton.YesNo, MessageBoxResult.No);

			// No leaves every port unchanged; only Yes reaches the loop below.
			if(result == MessageBoxResult.No) return;

			foreach(var portConfiguration in untaggedPorts)
			{
				portConfiguration.Mode = PortMode.None;
			}
		}


		public ICommand RemoveVlan => new RelayCommand<Configuration>(DoRemoveVlan, CanRemoveVlan);

		public bool CanRemoveVlan(Configuration device) { return !m_isApplying; }

		/// <summary>
		/// When a VLAN filter is selected, that VID is added to this one device without asking.
		/// Otherwise the user enters one, validated as in DoNewVlan. A device that already has the
		/// VID is left as is. No filter entry is created here; RefreshDevice adds one when the
		/// device is reloaded.
		/// </summary>
		private void DoAddVlan(Device device)
		{
			uint selectedVlan;
			if(m_vlanFilter.Filter.HasValue)
			{
				selectedVlan = m_vlanFilter.Filter.Value;
			}
			else
			{
				var enteredVlan =
					m_dialogService.TextInputDialog(
						"Please enter the VLAN ID", "",
						input =>
						{
							try
							{
								var maybeVlanFilter = ParseVlanFilter(input);
								return maybeVlanFilter.HasValue;
							}
							catch(FormatException)
							{
								return false;
							}
						});

				if(enteredVlan == null) return;

				selectedVlan = uint.Parse(enteredVlan);
			}

			if(device.VlanConfigurations.Any(c => c.Vid == selectedVlan)) return;

			CreateVlanConfigurationAndAddToDevice(device, selectedVlan);
		}

		/// <summary>
		/// Requires four dot-separated groups of one to three digits. Shorter forms that
		/// IPAddress.TryParse also accepts, such as a single integer, are therefore refused; values
		/// above 255 are left for TryParse to reject.
		/// </summary>
		static readonly Regex s_rxIpAddress = new Regex(@"^[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}$", RegexOptions.Compiled);

		private void DoRemoveVlan(Configuration configuration)
		{
			// Detaches the port handlers first, so the removed configuration's ports no longer
			// update conflict flags.
			UnsubscribeFromPortChangeEvents(configuration);

			configuration.OwningDevice.VlanConfigurations.Remove(configuration);
		}

		public ICommand AddSelected => new RelayCommand(DoAddSelected, CanAddSelected);

		/// <summary>
		/// Takes the selected vendor device nodes whose description supports VLAN editing and drops
		/// those with an IP conflict or missing or invalid firmware. The rest are added unless
		/// already present, using the same filter as CanAddSelected.
		/// </summary>
		private void DoAddSelected()
		{
			var selectedSupportedNodes =
				m_selectionService.SelectedNetworkNodesAs<INetworkNode>().OfType<IVendorDeviceNode>().Where(
					n => m_vendor.Devices.Capabilities.SupportsVlanEditing(m_deviceDescriptionFactory.Create(n)));

			foreach(var node in selectedSupportedNodes.Where(n => !n.IpConflict && n.FirmwareVersion != null && n.FirmwareVersion.IsValid))
			{
				if(!HasBeenAdded(node))
				{
					// Only add the device if it has not already been added
					Add(node);
				}
			}
		}

		/// <summary>
		/// Compares the underlying nodes by identity, so one node cannot be listed twice.
		/// </summary>
		private bool HasBeenAdded(INetworkNode node) { return Devices.Any(d => ReferenceEquals(d.NetworkNode, node)); }

		/// <summary>
		/// The device is listed immediately with the current filter, and IsLoadingChanged is hooked
		/// so IsBusy updates. If loading fails, the failure callback unhooks it and removes it
		/// again.
		/// </summary>
		private void Add(IVendorDeviceNode node)
		{
			var deviceObject = new Device(node) { VlanFilter = VlanFilter.Filter };
			Devices.Add(deviceObject);

			deviceObject.IsLoadingChanged += OnIsLoadingChanged;
			RefreshDevice(
				deviceObject, null, () =>
				{
					deviceObject.IsLoadingChanged -= OnIsLoadingChanged;
					Devices.Remove(deviceObject);
				});
		}

		private void OnIsLoadingChanged(object sender, EventArgs eventArgs)
		{
			RaisePropertyChanged(() => IsBusy);
		}

		public bool IsBusy => m_isApplying || Devices.Any(n => n.IsLoading);

		/// <summary>
		/// Loads the device's configuration without cancellation and handles the result on the UI
		/// task scheduler, where Devices, AvailableVlanFilters and bound properties are touched. On
		/// success it attaches the configuration, subscribes port events, runs onSuccess and adds a
		/// filter for any VID not yet listed. A faulted task runs only onFailure, and a canceled
		/// task runs neither; all properties are raised in every case.
		/// </summary>
		private void RefreshDevice(Device device, Action onSuccess = null, Action onFailure = null)
		{
			device.IsLoading = true;

			m_vlanService.GetConfiguration(device.NetworkNode, CancellationToken.None)
						.ContinueWith(
							t =>
							{
								device.IsLoading = false;

								if(t.Status == TaskStatus.RanToCompletion)
								{
									// Port subscriptions are made after AttachConfiguration, so
									// they target the configurations it has just attached.
									device.AttachConfiguration(t.Result);
									foreach(var vlanConfiguration in device.VlanConfigurations)
									{
										SubscribeToPortChangeEvents(vlanConfiguration);
									}

										onSuccess?.Invoke();

									// Add all available VLANs to filter
									foreach(var vlanConfiguration in device.VlanConfigurations)
									{
										if(!AvailableVlanFilters.Any(f => f.Filter.HasValue && f.Filter.Value == vlanConfiguration.Vid))
										{
											// Add new filter
											AvailableVlanFilters.Add(new VlanFilter { Filter = vlanConfiguration.Vid });
										}
									}

									m_newVlan.RaiseCanExecuteChanged();
								}
								else if(t.Exception != null)
								{
									onFailure?.Invoke();
								}

								RaiseAllPropertiesChanged();
							}, m_uiThreadSynchronizer.UITaskScheduler);
		}

		/// <summary>
		/// True only when at least one selected node would pass DoAddSelected's filters and is not
		/// yet added. Returns false during Apply.
		/// </summary>
		private bool CanAddSelected()
		{
			if(m_isApplying) return false;

			return
				m_selectionService.SelectedNetworkNodesAs<INetworkNode>()
								.OfType<IVendorDeviceNode>()
								.Where(n => m_vendor.Devices.Capabilities.SupportsVlanEditing(m_deviceDescriptionFactory.Create(n)))
								.Any(n => !n.IpConflict && n.FirmwareVersion != null && n.FirmwareVersion.IsValid && !HasBeenAdded(n));
		}

		public ICommand RemoveAll => new RelayCommand(DoRemoveAll, CanRemoveAll);

		private void DoRemoveAll()
		{
			// Devices still loading stay in the list. TrimAvailableVlans then drops filter entries
			// whose VID no remaining device uses.
			var removableDevices = Devices.Where(d => !d.IsLoading).ToArray();
			foreach(var device in removableDevices)
			{
				foreach(var vlanConfiguration in device.VlanConfigurations) UnsubscribeFromPortChangeEvents(vlanConfiguration);

				device.IsLoadingChanged -= OnIsLoadingChanged;

				Devices.Remove(device);
			}

			TrimAvailableVlans();
		}

		private bool CanRemoveAll()
		{
			return Devices.Any() && !m_isApplying && !Devices.Any(d => d.IsLoading);
		}

		public ICommand Apply => new RelayCommand(DoApply, CanApply);

		private void DoApply()
		{
			// Two confirmations come first. LockoutDetected flags devices with no SSH, HTTP or
			// HTTPS on any VLAN interface, and LimitedFunctionalityDetected flags devices lacking
			// HTTPS, SNMP or SSH. Answering No to either aborts.
			if(LockoutDetected())
			{
				var result =
					m_dialogService.MessageBox(
						"There are one or more devices where neither SSH, HTTP nor HTTPS are enabled?\n\nAccess to those devices will be prohibited.\n\nDo you really want to apply the configuration?",
						"Warning", MessageBoxButton.YesNo, MessageBoxResult.No);

				if(result == MessageBoxResult.No) return;
			}

			if(LimitedFunctionalityDetected())
			{
				var result =
					m_dialogService.MessageBox(
						"There are one or more devices where SSH, HTTPS, SNMP or IPConfig are disabled?\n\n" +
						m_vendor.ProductName +
						" will only provide limited functionality for those devices.\n\nDo you really want to apply the configuration?",
						"Warning", MessageBoxButton.YesNo, MessageBoxResult.No);

				if(result == MessageBoxResult.No) return;
			}

			// Set before the service call and cleared in the continuation. IsBusy is raised so the
			// view shows the pending apply.
			m_isApplying = true;
			RaisePropertyChanged(() => IsBusy);
			// Built before the call so the continuation can map each result key back to its
			// Device. ToDictionary throws on duplicate keys; HasBeenAdded keeps the nodes unique.
			var viewModelMap = Devices.ToDictionary(d => d.NetworkNode, d => d);

			m_vlanService.ApplyConfigurations(Devices.ToDictionary(d => d.NetworkNode, d => d.GetServiceConfigurationObjects()))
						.ContinueWith(
							t =>
							{
								m_isApplying = false;
								RaiseAllPropertiesChanged();

								// Only devices reported as Success are reloaded, while failed ones
								// keep their edited state. A faulted or canceled task reloads
								// nothing.
								if(t.Status == TaskStatus.RanToCompletion)
								{
									// Refresh all successfully applied devices
									foreach(
										var changedDevice in
											t.Result.Where(k => k.Value == SetVlanConfigurationsResults.Success))
									{
										RefreshDevice(viewModelMap[changedDevice.Key]);
									}
								}
							}, m_uiThreadSynchronizer.UITaskScheduler);
		}

		/// <summary>
		/// For each device with a valid configuration, a flag becomes true if any of its VLAN
		/// interfaces has that service enabled. The first device still missing HTTPS, SNMP or SSH
		/// returns true. Example: SSH on VLAN 1 plus HTTPS and SNMP on VLAN 2 counts as complete.
		/// </summary>
		private bool LimitedFunctionalityDetected()
		{
			bool isHttpsEnabled;
			bool isSnmpEnabled;
			bool isSshEnabled;

			foreach(
				var device in
					Devices.Where(n => n.HasValidConfiguration))
			{
				isHttpsEnabled = false;
				isSnmpEnabled = false;
				isSshEnabled = false;

				foreach(var configuration in device.VlanConfigurations)
				{
					if(configuration.Interface.IsHttpsEnabled) isHttpsEnabled = true;
					if(configuration.Interface.IsSnmpEnabled) isSnmpEnabled = true;
					if(configuration.Interface.IsSshEnabled) isSshEnabled = true;
				}
				
				if(!isHttpsEnabled || !isSnmpEnabled || !isSshEnabled) return true;
			}

			return false;
		}

		/// <summary>
		/// True if some device with a valid configuration has no VLAN interface with HTTP, HTTPS or
		/// SSH enabled. A device with no VLAN configurations also counts, because All is true on an
		/// empty sequence.
		/// </summary>
		private bool LockoutDetected()
		{
			return
				Devices.Where(n => n.HasValidConfiguration)
						.Any(
							device =>
							device.VlanConfigurations.All(
								configuration => !configuration.Interface.IsHttpEnabled && !configuration.Interface.IsHttpsEnabled &&
								                 !configuration.Interface.IsSshEnabled));
		}

		/// <summary>
		/// Requires no apply in flight, at least one device, every device loaded with a valid
		/// configuration, and no port anywhere flagged IsInConflict. Conflicts must be resolved
		/// before applying.
		/// </summary>
		private bool CanApply()
		{
			return !m_isApplying && Devices.Any() && Devices.All(d => !d.IsLoading && d.HasValidConfiguration) &&
			       !Devices.Any(
				       dev =>
				       dev.VlanConfigurations.Any(
					       c => c.PortConfigurations.Any(p => p.IsInConflict)));
		}

		private void TrimAvailableVlans()
		{
			// Collected into a list first, because the collection is modified in the loop. The
			// all-VLANs entry has no value and is never selected for removal.
			var tobeRemoved = AvailableVlanFilters.Where(f => f.Filter.HasValue && !IsVlanReferenced(f.Filter.Value)).ToList();
			foreach(var vlanFilter in tobeRemoved)
			{
				// The selection moves to all VLANs before its entry disappears, so devices are not
				// left filtered on a removed VID.
				if(ReferenceEquals(vlanFilter, m_vlanFilter))
					VlanFilter = m_allVlansFilter;

				AvailableVlanFilters.Remove(vlanFilter);
			}
		}

		private bool IsVlanReferenced(uint vlanId)
		{
			return Devices.Any(d => d.VlanConfigurations.Any(c => c.Vid == vlanId));
		}

		/// <summary>
		/// Has three outcomes: null for null or empty text, the id for a number from 1 to 4096
		/// inclusive, and FormatException for anything else. Example: "100" returns 100, "0" and
		/// "5000" throw, "" returns null. Callers treat both null and the exception as invalid
		/// input.
		/// </summary>
		private uint? ParseVlanFilter(string stringValue)
		{
			if(string.IsNullOrEmpty(stringValue)) return null;

			uint vlanId;
			if(
				!uint.TryParse(stringValue, out vlanId) || vlanId < 1 ||
				vlanId > 4096) throw new FormatException("A VLAN ID must be a number between 1 and 4096");

			return vlanId;
		}


		/// <summary>
		/// Hooks OnPortModeChanged on every port of every port type.
		/// UnsubscribeFromPortChangeEvents walks the same ports, so it must run while the
		/// configuration still holds them.
		/// </summary>
		private void SubscribeToPortChangeEvents(Configuration configuration)
		{
			foreach(
				var p in configuration.PerTypePortConfigurations.SelectMany(kv => kv.PortConfigurations)
			)
			{
				p.PortModeChanged += OnPortModeChanged;
			}
		}

		private void UnsubscribeFromPortChangeEvents(Configuration configuration)
		{
			foreach(
				var p in configuration.PerTypePortConfigurations.SelectMany(kv => kv.PortConfigurations)
			)
			{
				p.PortModeChanged -= OnPortModeChanged;
			}
		}

		/// <summary>
		/// Keeps IsInConflict and HasAnyConflicts in step for untagged ports that share type,
		/// number, slot and prefix across VLANs of one device. A port turning untagged flags itself
		/// and each matching untagged port in other VLANs. A flagged port leaving untagged clears
		/// its own flags.
		/// </summary>
		private void OnPortModeChanged(PortConfiguration portConfiguration, PortMode oldMode, PortMode newMode)
		{
			if(newMode == PortMode.Untagged)
			{
				var device = portConfiguration.OwningConfiguration.OwningDevice;
				var other = device.VlanConfigurations.Where(c => !ReferenceEquals(c, portConfiguration.OwningConfiguration));

				foreach(var c in other)
				{
					var conflictPorts =
						c.PerTypePortConfigurations.SelectMany(kv => kv.PortConfigurations).Where(
							p =>
							p.Type == portConfiguration.Type && p.Mode == PortMode.Untagged &&
							p.Number == portConfiguration.Number && p.Slot == portConfiguration.Slot &&
							string.Equals(portConfiguration.Prefix, p.Prefix)).ToList();

					if(conflictPorts.Any())
					{
						foreach(var p in conflictPorts)
						{
							p.IsInConflict = true;
							p.OwningConfiguration.HasAnyConflicts = true;
						}

						portConfiguration.IsInConflict = true;
						portConfiguration.OwningConfiguration.HasAnyConflicts = true;
					}
				}
			}
			else if(oldMode == PortMode.Untagged && portConfiguration.IsInConflict)
			{
				portConfiguration.IsInConflict = false;
				portConfiguration.OwningConfiguration.HasAnyConflicts = false;

				var device = portConfiguration.OwningConfiguration.OwningDevice;
				var other = device.VlanConfigurations.Where(c => !ReferenceEquals(c, portConfiguration.OwningConfiguration));

				var conflictPorts = new List<PortConfiguration>();
				foreach(var config in other)
				{
					conflictPorts.AddRange(
						config.PerTypePortConfigurations.SelectMany(kv => kv.PortConfigurations).Where(
							p =>
							p.Type == portConfiguration.Type && p.Mode == PortMode.Untagged &&
							p.Number == portConfiguration.Number && p.Slot == portConfiguration.Slot &&
							string.Equals(portConfiguration.Prefix, p.Prefix)));
				}

				// The partner is cleared only when exactly one other untagged copy remains,
				// because two or more copies still conflict with each other. Example: a port
				// untagged in VLANs 10, 20 and 30 that leaves 10 keeps 20 and 30 flagged.
				if(conflictPorts.Count == 1)
				{
					conflictPorts.Single().IsInConflict = false;
					conflictPorts.Single().OwningConfiguration.HasAnyConflicts = false;
				}
			}
		}

		private void SyncPrimaryFillAddress()
		{
			IPAddress address;
			IPAddress netmask;
			if(ParseIpAddress(m_primaryFillIpAddressAsString, out address) &&
				ParseIpAddress(m_primaryFillNetmaskAsString, out netmask))
			{
				m_primaryFillAddress = new CidrAddress(address, netmask);
			}
			else
			{
				m_primaryFillAddress = null;
			}
		}

		private void SyncSecondaryFillAddress()
		{
			IPAddress address;
			IPAddress netmask;
			if(ParseIpAddress(m_secondaryFillIpAddressAsString, out address) &&
				ParseIpAddress(m_secondaryFillNetmaskAsString, out netmask))
			{
				m_secondaryFillAddress = new CidrAddress(address, netmask);
			}
			else
			{
				m_secondaryFillAddress = null;
			}
		}

		/// <summary>
		/// Returns whether the text parsed. On failure 0 is stored, so CanFill sees an unusable
		/// increment.
		/// </summary>
		private bool SyncPrimaryFillIncrement()
		{
			uint increment;
			if(ParseFillIncrement(m_primaryFillIncrementAsString, out increment))
			{
				m_primaryFillIncrement = increment;
				return true;
			}

			m_primaryFillIncrement = 0;
			return false;
		}

		private bool SyncSecondaryFillIncrement()
		{
			uint increment;
			if(ParseFillIncrement(m_secondaryFillIncrementAsString, out increment))
			{
				m_secondaryFillIncrement = increment;
				return true;
			} 
			else
			{
				m_secondaryFillIncrement = 0;
				return false;
			}
			
		}

		/// <summary>
		/// Validating first means IPAddress.Parse only sees text that TryParse has already
		/// accepted.
		/// </summary>
		private bool ParseIpAddress(string addressString, out IPAddress address)
		{
			if(!ValidateIpAddress(addressString))
			{
				address = null;
				return false;
			}

			address = IPAddress.Parse(addressString);
			return true;
		}

		/// <summary>
		/// A plain uint parse: "0" succeeds, while "-1" and "4294967296" fail.
		/// </summary>
		private bool ParseFillIncrement(string incrementString, out uint increment)
		{
			return uint.TryParse(incrementString, out increment);
		}

		private bool ValidateIpAddress(string addressString)
		{
			if(!s_rxIpAddress.Match(addressString).Success) return false;

			IPAddress address;
			return IPAddress.TryParse(addressString, out address);
		}

		/// <summary>
		/// Stricter than ParseFillIncrement because zero is also refused, which matches the
		/// increment error text.
		/// </summary>
		private bool ValidateFillIncrement(string incrementString)
		{
			uint increment;
			if(!uint.TryParse(incrementString, out increment)) return false;

			return increment != 0;
		}

		/// <summary>
		/// Sets the interface address, then advances the caller's local copy by the increment. A
		/// null address is passed through unchanged.
		/// </summary>
		private void FillPrimaryAddress(TaldeVik4XInterface @interface, ref CidrAddress fillAddress, uint increment)
		{
			@interface.SetPrimaryAddress(fillAddress);
			if(fillAddress != null) Increment(ref fillAddress, increment);
		}

		private void FillSecondaryAddress(TaldeVik4XInterface @interface, ref CidrAddress fillAddress, uint increment)
		{
			@interface.SetSecondaryAddress(fillAddress);
			if(fillAddress != null) Increment(ref fillAddress, increment);
		}

		/// <summary>
		/// Keeps the prefix length from BitCount and replaces only the IP. The ref is reassigned to
		/// a new CidrAddress rather than changing the old one.
		/// </summary>
		private void Increment(ref CidrAddress address, uint increment)
		{
			address = new CidrAddress(address.IpAddress.Increment(increment), address.BitCount);
		}

		/// <summary>
		/// Writes all five flags, so unchecked boxes switch those services off on the interface.
		/// </summary>
		private void FillServices(TaldeVik4XInterface @interface, bool ssh, bool http, bool https, bool ipConfig, bool snmp)
		{
			@interface.IsSshEnabled = ssh;
			@interface.IsHttpEnabled = http;
			@interface.IsHttpsEnabled = https;
			@interface.IsIpConfigEnabled = ipConfig;
			@interface.IsSnmpEnabled = snmp;
		}

		private bool IsValidPrimaryFillIpAddressInput
		{
			get
			{
				if(m_primaryFillIpAddressAsString.Length == 0 && m_primaryFillNetmaskAsString.Length == 0)
				{
					return true;
				}
				else if(m_primaryFillIpAddressAsString.Length == 0 && ValidateIpAddress(m_primaryFillNetmaskAsString))
				{
					return false;
				}

				return ValidateIpAddress(m_primaryFillIpAddressAsString);
			}
		}

		private bool IsValidPrimaryFillNetmaskInput
		{
			get
			{
				if(m_primaryFillIpAddressAsString.Length == 0 && m_primaryFillNetmaskAsString.Length == 0)
				{
					return true;
				}
				else if(m_primaryFillNetmaskAsString.Length == 0 && ValidateIpAddress(m_primaryFillIpAddressAsString))
				{
					return false;
				}

				return ValidateIpAddress(m_primaryFillNetmaskAsString);
			}
		}

		/// <summary>
		/// Same rules as the primary pair, applied to the secondary texts.
		/// </summary>
		private bool IsValidSecondaryFillIpAddressInput
		{
			get
			{
				if(m_secondaryFillIpAddressAsString.Length == 0 && m_secondaryFillNetmaskAsString.Length == 0)
				{
					return true;
				}
				else if(m_secondaryFillIpAddressAsString.Length == 0 && ValidateIpAddress(m_secondaryFillNetmaskAsString))
				{
					return false;
				}

				return ValidateIpAddress(m_secondaryFillIpAddressAsString);
			}
		}

		private bool IsValidSecondaryFillNetmaskInput
		{
			get
			{
				if(m_secondaryFillIpAddressAsString.Length == 0 && m_secondaryFillNetmaskAsString.Length == 0)
				{
					return true;
				}
				else if(m_secondaryFillNetmaskAsString.Length == 0 && ValidateIpAddress(m_secondaryFillIpAddressAsString))
				{
					return false;
				}

				return ValidateIpAddress(m_secondaryFillNetmaskAsString);
			}
		}

		/// <summary>
		/// Builds a default configuration for the VID, using the vendor's default priority and IGMP
		/// snooping. It picks a 5X interface when the firmware fulfils Version5 and a 4X interface
		/// otherwise. Physical ports are split into tagged and unconfigured, with none untagged.
		/// The first query gathers this device's port ids on aggregate connections to another
		/// vendor device node.
		/// </summary>
		private void CreateVlanConfigurationAndAddToDevice(Device device, uint selectedVlan)
		{
			var lldpPortIdsToTaldeVikNeighbors =
				device.NetworkNode.Network.Connections.OfType<IAggregatePortConnection>()
					.Where(
						e =>
						(ReferenceEquals(e.Source, device.NetworkNode) && !ReferenceEquals(e.Target, device.NetworkNode) &&
						 e.Target is IVendorDeviceNode) ||
						(!ReferenceEquals(e.Source, device.NetworkNode) && ReferenceEquals(e.Target, device.NetworkNode) &&
						 e.Source is IVendorDeviceNode))
					.SelectMany(e => e.PortConnections.SelectMany(c => new[] { c.SourcePort, c.TargetPort })
													.Where(p => ReferenceEquals(p.Device, device.NetworkNode))
													.Select(p => p.PortId))
					.ToList();

			var allPhysicalPorts =
				device.AllPorts.Where(p => p.PortName.IsPhysical).ToList();

			// A physical port is tagged when it is a Frnt either-port, when RSTP is enabled and it
			// is not an admin edge, or when it links to another vendor device. All other physical
			// ports are unconfigured.
			var taggedPorts =
				allPhysicalPorts.Where(p => !(!p.Frnt.IsEitherPort && (!p.Rstp.IsEnabled || p.Rstp.IsAdminEdge)) ||
											lldpPortIdsToTaldeVikNeighbors.Contains(p.PortId)).ToList();

			var unconfiguredPorts = allPhysicalPorts.Where(p => !taggedPorts.Contains(p)).ToList();

			var untaggedPorts = new List<Port>();

			var deviceViewModel = device;

			var series = new DorroZa.Services.TaldeVik.Vlan.Configuration
			{
				Vid = selectedVlan,
				Name = $"vlan{selectedVlan}",
				Priority = m_vendor.ApplicationLogic.DefaultSettings.Vlan.Priority,
				IgmpSnoopingEnabled = m_vendor.ApplicationLogic.DefaultSettings.Vlan.IgmpSnoopingEnabled,

				Interface =
					device.NetworkNode.FirmwareVersion.Fullfills(DorroZa.Common.Version.Version5)
						? (DorroZa.Services.TaldeVik.Vlan.Interface) new DorroZa.Services.TaldeVik.Vlan.TaldeVik5XInterface()
						: new DorroZa.Services.TaldeVik.Vlan.TaldeVik4XInterface(),
				TaggedPorts = taggedPorts,
				UntaggedPorts = untaggedPorts,
				UnconfiguredPorts = unconfiguredPorts
			};

			// Subscribed before being added, so conflict tracking covers these ports from the
			// start. No port begins untagged, so no conflict arises here.
			var vlanConfiguration = new Configuration(deviceViewModel, series);
			SubscribeToPortChangeEvents(vlanConfiguration);

			device.VlanConfigurations.Add(vlanConfiguration);
		}

		#region IDataErrorInfo

		/// <summary>
		/// Returns an error text for the six fill text properties only while their fill is enabled,
		/// so disabled fields show no error. Other names and valid input give null. The text
		/// setters raise all properties so these results are re-read.
		/// </summary>
		public string this[string columnName]
		{
			get
			{
				switch(columnName)
				{
					case nameof(PrimaryFillIpAddressAsString):

						if(m_isPrimaryAddressFillEnabled && !IsValidPrimaryFillIpAddressInput)
						{
							return "Invalid IP address";
						}
						break;

					case nameof(PrimaryFillNetmaskAsString):

						if(m_isPrimaryAddressFillEnabled && !IsValidPrimaryFillNetmaskInput)
						{
							return "Invalid netmask";
						}
						break;

					case nameof(PrimaryFillIncrementAsString):
						
						// This value is only used when fill is enabled:
						if(m_isPrimaryAddressFillEnabled && !ValidateFillIncrement(m_primaryFillIncrementAsString))
							return "Invalid increment - value must be 1 or larger";
						
						break;

					case nameof(SecondaryFillIpAddressAsString):

						if(m_isSecondaryAddressFillEnabled && !IsValidSecondaryFillIpAddressInput)
						{
							return "Invalid IP address";
						}
						break;

					case nameof(SecondaryFillNetmaskAsString):

						if(m_isSecondaryAddressFillEnabled && !IsValidSecondaryFillNetmaskInput)
						{
							return "Invalid netmask";
						}
						break;

					case nameof(SecondaryFillIncrementAsString):

						// This value is only used when fill is enabled:
						if(m_isSecondaryAddressFillEnabled && !ValidateFillIncrement(m_secondaryFillIncrementAsString))
							return "Invalid increment - value must be 1 or larger";

						break;
				}

				return null;
			}
		}

		/// <summary>
		/// No object-level error is reported; validation happens per property through the indexer.
		/// </summary>
		public string Error => "";
		

		#endregion
	}
}
