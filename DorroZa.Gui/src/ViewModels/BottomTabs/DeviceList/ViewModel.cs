/*
 * Keeps a bindable list of device rows in step with the physical network of the open project, and
 * offers commands to export that list to CSV, run a user-defined command on one selected row, and
 * download tech-support files. m_allNodes holds one factory-made view model per device node, and
 * Nodes holds the subset whose IsFilterHidden is false. Network add, replace and remove events
 * create or dispose these view models. A project switch unhooks the old network before hooking the
 * new one. A filter change re-sorts rows between the two lists, and the firmware list arrives
 * asynchronously and is swapped in whole.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using log4net;
using DorroZa.ApplicationServices;
using DorroZa.ApplicationServices.Filtering;
using DorroZa.Commands;
using DorroZa.Common;
using DorroZa.Models;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;
using ICommand = System.Windows.Input.ICommand;

namespace DorroZa.Gui.ViewModels.BottomTabs.DeviceList
{
	public class ViewModel : WeViewModelBase, IViewModel
	{
		private readonly ISelectionService m_selectionService;
		private readonly ILog m_log;
		private readonly IDialogService m_dialogService;
		private readonly ICsvIo m_csvIo;
		private readonly IDeviceTechSupport m_deviceTechSupport;
		private readonly IDeviceViewModelFactory m_deviceViewModelFactory;
		private readonly ICommandRunnerService m_commandRunnerService;
		private IProject m_project;
		private ObservableCollection<FirmwareFile> m_availableFirmwares;

		/// <summary>
		/// Every device view model built for the current network, hidden or not; Nodes is the
		/// visible subset drawn from this list.
		/// </summary>
		private readonly IList<IDeviceViewModel> m_allNodes = new List<IDeviceViewModel>();

		public ViewModel(ISelectionService selectionService, IGlobalState globalState, IFirmwareDatabase firmwareDatabase, IMessenger messenger, ILog log, IDialogService dialogService, 
			ICsvIo csvIo, IFilteringModeService filteringModeService, IDeviceTechSupport deviceTechSupport, IDeviceViewModelFactory deviceViewModelFactory, ICommandRunnerService commandRunnerService)
		{
			if (selectionService == null)
				throw new ArgumentNullException("selectionService");
			if (globalState == null)
				throw new ArgumentNullException("globalState");
			if (firmwareDatabase == null)
				throw new ArgumentNullException("firmwareDatabase");
			if (messenger == null)
				throw new ArgumentNullException("messenger");
			if (log == null)
				throw new ArgumentNullException("log");
			if (dialogService == null)
				throw new ArgumentNullException("dialogService");
			if (csvIo == null)
				throw new ArgumentNullException("csvIo");
			if (filteringModeService == null)
				throw new ArgumentNullException("filteringModeService");
			if (deviceTechSupport == null)
				throw new ArgumentNullException("deviceTechSupport");
			if (deviceViewModelFactory == null)
				throw new ArgumentNullException("deviceViewModelFactory");
			if (commandRunnerService == null)
				throw new ArgumentNullException("commandRunnerService");
			m_selectionService = selectionService;
			m_log = log;
			m_dialogService = dialogService;
			m_csvIo = csvIo;
			m_deviceTechSupport = deviceTechSupport;
			m_deviceViewModelFactory = deviceViewModelFactory;
		    m_commandRunnerService = commandRunnerService;
		    // Either filter change re-reads each view model's IsFilterHidden, so rows appear or
		    // vanish without being rebuilt.
		    filteringModeService.CurrentModeChanged += OnCurrentFilteringModeChanged;
		    filteringModeService.CurrentFilterExpressionChanged += OnCurrentFilterExpressionChanged;

			Nodes = new ObservableCollection<IDeviceViewModel>();
			AvailableFirmwares = new ObservableCollection<FirmwareFile>();

			firmwareDatabase.GetImageListCompleted += FirmwareDatabaseGetImageListCompleted;
			// AvailableFirmwares stays an empty collection until the completion handler replaces
			// it.
			firmwareDatabase.GetImageListAsync(null);

			globalState.CurrentlyOpenProjectChanged += OnProjectChanged;
			// Hooks whatever project is open now; when it is null, nothing is hooked until
			// OnProjectChanged supplies a project.
			m_project = globalState.CurrentlyOpenProject;
			HookNetwork(m_project);

			messenger.Register<Messages.SelectNodeMessage>(this, SelectNode);
		}

		private void HookNetwork(IProject project)
		{
			if (project == null)
				return;

			project.PhysicalNetwork.NodeAdded += OnNetworkNodeAdded;
			project.PhysicalNetwork.NodeReplaced += OnNetworkNodeReplaced;
			project.PhysicalNetwork.NodeRemoved += OnNetworkNodeRemoved;
			AttachNetworkNodeViewModels();
		}

		private void UnhookNetwork(IProject project)
		{
			if (project == null)
				return;

			// Rows are cleared here without Dispose; only DetachNetworkNodeViewModel disposes view
			// models.
			ClearNetworkNodeViewModels();
			project.PhysicalNetwork.NodeAdded -= OnNetworkNodeAdded;
			project.PhysicalNetwork.NodeReplaced -= OnNetworkNodeReplaced;
			project.PhysicalNetwork.NodeRemoved -= OnNetworkNodeRemoved;
		}

		private void OnNetworkNodeAdded(INetwork network, INetworkNode node)
		{
			// Only IDeviceNode nodes get rows; other node kinds are ignored, both here and on
			// removal.
			if (node is IDeviceNode)
			{
				AttachNetworkNodeViewModel((IDeviceNode)node);
			}
		}

		private void OnNetworkNodeReplaced(INetwork network, INetworkNode old, INetworkNode @new)
		{
			// A replacement is handled as a removal then an addition, so the old view model is
			// disposed and a fresh one is appended at the end of both lists.
			OnNetworkNodeRemoved(network, old);
			OnNetworkNodeAdded(network, @new);
		}

		private void OnNetworkNodeRemoved(INetwork network, INetworkNode node)
		{
			if (node is IDeviceNode)
			{
				// Matches by reference on NodeModel, and First throws InvalidOperationException if
				// no view model wraps the node.
				DetachNetworkNodeViewModel(m_allNodes.Where(n => n.NodeModel == node).First());
			}
		}

		private void OnProjectChanged(IProject project)
		{
			// The old project must be unhooked through m_project before the field is overwritten,
			// or its handlers would stay attached.
			UnhookNetwork(m_project);
			m_project = project;
			HookNetwork(m_project);
		}

	    private void OnCurrentFilteringModeChanged(FilteringMode obj)
	    {
	        UpdateNodesAccordingToFilter();
	    }

	    private void OnCurrentFilterExpressionChanged(IFilterExpression obj)
	    {
            UpdateNodesAccordingToFilter();
	    }

	    private void AttachNetworkNodeViewModel(IDeviceNode node)
		{
		    var vm = m_deviceViewModelFactory.Create(node);
			m_allNodes.Add(vm);
			// Filter state is read once at creation; later changes reach Nodes only through
			// UpdateNodesAccordingToFilter.
			if (!vm.IsFilterHidden)
                Nodes.Add(vm);
		}

		private void DetachNetworkNodeViewModel(IDeviceViewModel vm)
		{
			m_allNodes.Remove(vm);
            // Removing a hidden view model from Nodes is a no-op.
            Nodes.Remove(vm);
			vm.Dispose();
		}

	    private void UpdateNodesAccordingToFilter()
	    {
	        // Newly visible rows are appended, so display order can drift from m_allNodes: with A,
	        // B, C visible, hiding B gives A, C, and showing it again gives A, C, B.
	        foreach (var vm in m_allNodes)
	        {
	            if (!vm.IsFilterHidden)
	            {
	                // The Contains check keeps an already visible row from being added twice.
	                if (!Nodes.Contains(vm))
                        Nodes.Add(vm);
	            }
	            else
	            {
                    Nodes.Remove(vm);
	            }
	        }
	    }

		private void AttachNetworkNodeViewModels()
		{
			foreach (var vm in m_allNodes)
			{
				DetachNetworkNodeViewModel(vm);
			}
			Nodes.Clear(); m_allNodes.Clear();
			// Builds from m_project, so it must run only after m_project has been assigned.
			foreach (var node in m_project.PhysicalNetwork.Nodes.OfType<IDeviceNode>())
			{
				AttachNetworkNodeViewModel(node);
			}
			RaiseAllPropertiesChanged();
		}

		private void ClearNetworkNodeViewModels()
		{
			Nodes.Clear();
			m_allNodes.Clear();
			RaiseAllPropertiesChanged();
		}

		private void FirmwareDatabaseGetImageListCompleted(object sender, GetImageListCompletedEventArgs e)
		{
			// Replacing the whole collection makes the setter raise a change notification, so
			// bindings pick up the new list.
			AvailableFirmwares = new ObservableCollection<FirmwareFile>(e.Images);
		}

	    public ObservableCollection<IDeviceViewModel> Nodes
	    {
	        get;
	    }

	    public ObservableCollection<FirmwareFile> AvailableFirmwares
		{
			get { return m_availableFirmwares; }
			private set
			{
				// ObservableCollection compares by reference here, so only reassigning the same
				// instance skips the notification.
				if (Equals(m_availableFirmwares, value))
					return;
				m_availableFirmwares = value;
				RaisePropertyChanged("AvailableFirmwares");
			}
		}

		public ICommand ExecuteUserDefinedCommand
		{
			get
			{
				// CanExecute allows only exactly one selected visible row, and Apply gets that
				// row's model; any exception is shown in an error box rather than propagated.
				return new RelayCommand<IUserDefinedNetworkNodeCommand>(
					c =>
					{
						try
						{
							c.Apply(Nodes.First(n => n.IsSelected).NodeModel);
						}
						catch (Exception ex)
						{
							m_dialogService.MessageBox(ex.Message, "Error",
								System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
						}
					},
					c => Nodes.Count(n => n.IsSelected) == 1
				);
			}
		}

		private void SelectNode(Messages.SelectNodeMessage message)
		{
			foreach (var node in Nodes)
			{
				// Selects the row whose model is the message's node and deselects every other
				// visible row; hidden view models are left unchanged.
				node.IsSelected = node.NodeModel == message.Select;
			}
		}

		public ICommand ExportNetworkList
		{
			get
			{
				// Enabled only while at least one visible row exists.
				return new RelayCommand(DoExportNetworkList, () => Nodes.Count > 0);
			}
		}

		private void DoExportNetworkList()
		{
			var path = m_dialogService.SaveFileDialog(
				Environment.GetFolderPath(Environment.SpecialFolder.Personal), "", ".csv", "CSV|*.csv");
			// A null path means the dialog was cancelled, and nothing is written.
			if (path != null)
			{
				try
				{
					ExportToCsv(path);
				}
				catch (Exception ex)
				{
					m_dialogService.MessageBox(string.Format("Failed to export to CSV: {0}", ex.Message), "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
				}
			}
		}

		private void ExportToCsv(string path)
		{
			// Only the visible rows in Nodes are exported, in display order, with each value array
			// matching the header positions. The MAC column is empty without a chassis id, uses
			// MAC formatting when the id type is MacAddress, and otherwise uses the id's ToString;
			// a null firmware version becomes an empty string.
			m_csvIo.Export(path,
				new[] { "IP Address", "Netmask", "MAC", "Family", "Model", "FRNT Mode", "Firmware", "Backup Firmware",
					"Serial Number", "Hostname", "Location", "SNMP Reachable", "IP Conflict", "SNMP Read Community" },
				Nodes.Select(
					entry => new[]
					{
						entry.IPAddress, entry.Netmask,
						entry.LldpChassisId == null ? "" : entry.LldpChassisId.Type == LldpChassisIdType.MacAddress ? entry.LldpChassisIdAsMAC : entry.LldpChassisId.ToString(),
						entry.Family,
						entry.Model,
						entry.FrntMode.ToString(),
						entry.FirmwareVersion?.ToString() ?? "",
						entry.FirmwareBackupVersion?.ToString() ?? "",
						entry.SerialNumber,
						entry.Hostname,
						entry.Location,
						entry.SNMPReachable.ToString(),
						entry.IPConflict.ToString(),
						entry.SNMPReadCommunity.ToString(),
					}
				)
			);
		}

		public ICommand ExecuteTechSupportCommand
		{
			get { return new RelayCommand(DoExecuteTechSupportCommand, DevicesValidForTechSupportSelected); }
		}

		private void DoExecuteTechSupportCommand()
		{
			// The selection service decides the target devices, not the IsSelected flags on rows,
			// and only IVendorDeviceNode items qualify.
			var nodes = m_selectionService.SelectedNetworkNodesAs<INetworkNode>().OfType<IVendorDeviceNode>().ToArray();
			if (!nodes.Any())
				return;

			// The dialog defaults to No, so an accidental Enter cancels.
			var confirmed = System.Windows.MessageBoxResult.Yes == m_dialogService.MessageBox(
				"Proceed to select target folder to download Tech Support file(s) for selected device(s).", "Confirm",
				System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxResult.No, System.Windows.MessageBoxImage.Exclamation);
			if (!confirmed)
				return;

			var path = m_dialogService.OpenFolderDialog(Environment.GetFolderPath(Environment.SpecialFolder.Personal));
			if (string.IsNullOrEmpty(path))
				return;

			try
			{
			    foreach (var node in nodes)
			    {
			        m_log.Debug("Download tech support file for " + node.IPAddress + " (chassis: " + node.ChassisId + ")");

			        // Each device gets its own download command, handed to the command runner with
			        // no cancellation token. Only exceptions raised by RunCommand itself reach the
			        // catch below, where a lone aggregated inner exception is unwrapped for the
			        // message.
			        m_commandRunnerService.RunCommand(node, new TechSupportDownloadCommand(node, m_deviceTechSupport, m_log, path, CancellationToken.None));
                }
			}
			catch (Exception ex)
			{
				m_log.Error("Failed to execute tech support command", ex);
				m_dialogService.MessageBox(string.Format("Failed to execute the tech support command: {0}",
					ex.UnpackSingleAggregatedOrSelf().Message),
					"Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
			}
		}

	    private bool DevicesValidForTechSupportSelected()
		{
			// Applies the same vendor-device filter as DoExecuteTechSupportCommand, so the command
			// is enabled exactly when that method would find at least one device.
			return m_selectionService.SelectedNetworkNodesAsListOf<INetworkNode>().OfType<IVendorDeviceNode>().Any();
		}
	}
}
