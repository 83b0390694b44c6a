/*
 * Keeps the list of devices shown in the SNMP configuration tab and the user's selection within
 * it. AddSelectedNodesToSelection takes the nodes picked in the selection service and keeps those
 * that support SNMP editing, have no IP conflict and are not yet listed. It then reads each one's
 * SNMP configuration through the command runner. Each read either adds a device view model filled
 * from its result or reports the failure on the node. A shared counter clears IsBusy and raises
 * AddCompleted once every read has ended. DoRemove and DoClear take devices off the list.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using DorroZa.Common;
using DorroZa.ApplicationServices;
using DorroZa.Services.TaldeVik.Snmp;

using IDeviceReferenceFactory = DorroZa.Models.Extensions.IDeviceReferenceFactory;
using IVendorDeviceNode = DorroZa.Models.PhysicalNetwork.IVendorDeviceNode;
using IDeviceDescriptionFactory = DorroZa.Models.PhysicalNetwork.IDeviceDescriptionFactory;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Snmp
{
	public class List : WeViewModelBase, IList
	{
		/// <summary>
		/// Raised once per add batch that had at least one node, after its last read has ended,
		/// whether that read succeeded or failed.
		/// </summary>
		public event EventHandler<EventArgs>		AddCompleted;

		public List(ISelectionService selectionService, ISnmpService snmpService, IDeviceViewModelFactory deviceViewModelFactory, ICommandRunnerService commandRunnerService, VendorBranding.IVendor vendor, IDeviceReferenceFactory deviceReferenceFactory, IDeviceDescriptionFactory deviceDescriptionFactory)
		{
			if (selectionService == null)
				throw new ArgumentNullException("selectionService");
			if (snmpService == null)
				throw new ArgumentNullException("snmpService");
			if (deviceViewModelFactory == null)
				throw new ArgumentNullException("deviceViewModelFactory");
			if (commandRunnerService == null)
				throw new ArgumentNullException("commandRunnerService");
			if (vendor == null)
				throw new ArgumentNullException("vendor");
			if (deviceReferenceFactory == null)
				throw new ArgumentNullException("deviceReferenceFactory");
			if (deviceDescriptionFactory == null)
				throw new ArgumentNullException("deviceDescriptionFactory");

			m_selectionService		= selectionService;
			m_snmpService			= snmpService;
			m_deviceViewModelFactory= deviceViewModelFactory;
			m_commandRunnerService	= commandRunnerService;
			m_vendor				= vendor;
			m_deviceReferenceFactory= deviceReferenceFactory;
			m_deviceDescriptionFactory= deviceDescriptionFactory;
			Nodes					= new ObservableCollection<IDeviceViewModel>();
			SelectedItems			= new ObservableCollection<IDeviceViewModel>();
		}

		public ObservableCollection<IDeviceViewModel> Nodes
		{
			get;
		}

		public ObservableCollection<IDeviceViewModel> SelectedItems
		{
			get { return m_selectedItems; }
			set
			{
				if (Equals(m_selectedItems, value))
					return;
				m_selectedItems = value;
				RaisePropertyChanged("SelectedItems");
			}
		}

		public bool IsBusy
		{
			get { return m_isBusy; }
			set
			{
				if (m_isBusy == value)
					return;
				m_isBusy = value;
				RaisePropertyChanged("IsBusy");
			}
		}

		public void AddSelectedNodesToSelection()
		{
			// This is the same filter as CanAddSelectedNodesToSelection. Keep the two alike so
			// that the command is enabled exactly when this method would add something.
			IVendorDeviceNode[] networkNodesToAdd = m_selectionService.SelectedNetworkNodesAs<DorroZa.Models.PhysicalNetwork.INetworkNode>()
				.OfType<IVendorDeviceNode>()
				.Where(n => m_vendor.Devices.Capabilities.SupportsSnmpEditing(m_deviceDescriptionFactory.Create(n)))
				.Where(n => !n.IpConflict && !Nodes.Any(m => ReferenceEquals(m.OriginalNode, n)))
				.ToArray();

			if (!networkNodesToAdd.Any())
				return;

			// We can assume now that networkNodesToAdd contains only devices that have valid IP information and don't already appear in the Nodes collection.

			int counter = networkNodesToAdd.Length;
			// counter is shared by every callback below and counts the reads still outstanding.
			// Whichever path takes it to zero ends the busy state. Example: with three nodes, one
			// of which throws at once, the throw takes it to 2, and the two later completions take
			// it to 1 and then 0. Only the last of these raises AddCompleted.
			IsBusy = true;
			foreach (IVendorDeviceNode node in networkNodesToAdd)
			{
				IVendorDeviceNode n = node;
				// The device reference is created here, before the command runs, and is then used
				// by the read delegate.
				DorroZa.Services.IDeviceReference deviceReference = m_deviceReferenceFactory.Create(n);

				try
				{
					// The first delegate reads the configuration and reports 0 and 100 percent
					// progress. The next receives the read result, and the last receives an
					// exception. The command runner decides when and where each of them runs.
					m_commandRunnerService.RunCommand(node, new GenericCommand<DorroZa.Services.TaldeVik.Snmp.Configuration>(
						null,
						(statusReporter) =>
						{
							statusReporter.ReportProgress(0, "Reading SNMP configuration.");

							var configuration = m_snmpService.GetConfiguration(deviceReference);

							statusReporter.ReportProgress(100, "Reading SNMP configuration.");

							return configuration;
						},
						(data) =>
						{
							// The device is listed even when the read returns no configuration.
							IDeviceViewModel deviceViewModel = m_deviceViewModelFactory.Create(n);
							Nodes.Add(deviceViewModel);
							
							// A null configuration is shown as SNMP disabled with every field
							// blank. Otherwise, missing communities and trap hosts become empty
							// strings, and trap hosts are shown using ToString.
							if (data != null)
							{
								deviceViewModel.SnmpEnabled = true;
								deviceViewModel.ReadCommunity = data.ReadOnlyCommunity ?? "";
								deviceViewModel.WriteCommunity = data.ReadWriteCommunity ?? "";
								deviceViewModel.TrapCommunity = data.TrapCommunity ?? "";
								deviceViewModel.TrapHost1 = (data.TrapHost1 != null) ? data.TrapHost1.ToString() : "";
								deviceViewModel.TrapHost2 = (data.TrapHost2 != null) ? data.TrapHost2.ToString() : "";
								deviceViewModel.TrapHost3 = (data.TrapHost3 != null) ? data.TrapHost3.ToString() : "";
							}
							else
							{
								deviceViewModel.SnmpEnabled = false;
								deviceViewModel.ReadCommunity = "";
								deviceViewModel.WriteCommunity = "";
								deviceViewModel.TrapCommunity = "";
								deviceViewModel.TrapHost1 = "";
								deviceViewModel.TrapHost2 = "";
								deviceViewModel.TrapHost3 = "";
							}

							// The decrement comes after the node is added, so by the time
							// AddCompleted fires, Nodes already holds this device.
							if (--counter == 0)
							{
								IsBusy = false;
								RaiseAddCompleted();
							}
						},
						(ex) =>
						{
							n.OperationStatus = 
								string.Format("Failed to read SNMP configuration ({0})", ex.Message);
							if (--counter == 0)
							{
								IsBusy = false;
								RaiseAddCompleted();
							}
						}));
				}
				catch (Exception ex)
				{
					// If RunCommand throws synchronously, the read still counts as finished so the
					// counter can reach zero.
					n.OperationStatus = string.Format("Failed to read SNMP configuration ({0})", ex.Message);
					if (--counter == 0)
					{
						IsBusy = false;
						RaiseAddCompleted();
					}
				}
			}
		}

		private void RaiseAddCompleted()
		{
			AddCompleted?.Invoke(this, new EventArgs());
		}

		/// <summary>
		/// Uses the same filter as AddSelectedNodesToSelection and is true when at least one node
		/// would be added.
		/// </summary>
		public bool CanAddSelectedNodesToSelection()
		{
			return m_selectionService.SelectedNetworkNodesAs<DorroZa.Models.PhysicalNetwork.INetworkNode>()
				.OfType<IVendorDeviceNode>()
				.Where(n => m_vendor.Devices.Capabilities.SupportsSnmpEditing(m_deviceDescriptionFactory.Create(n)))
				.Where(n => !n.IpConflict && !Nodes.Any(m => ReferenceEquals(m.OriginalNode, n)))
				.Any();
		}

		/// <summary>
		/// Walks Nodes from the end so that RemoveAt does not shift entries not yet visited. It
		/// removes each node that is, by reference, one of the selected items, and then clears the
		/// selection.
		/// </summary>
		public void DoRemove()
		{
			if (SelectedItems == null || !SelectedItems.Any())
				return;

			// toBeRemoved is the SelectedItems collection itself, not a copy, so clearing it below
			// empties the bound selection.
			var toBeRemoved = SelectedItems;
			for (int nodesIndex = Nodes.Count - 1; nodesIndex >= 0; nodesIndex--)
			{
				for (int removeIndex = toBeRemoved.Count - 1; removeIndex >= 0; removeIndex--)
				{
					if (ReferenceEquals(Nodes[nodesIndex], toBeRemoved[removeIndex]))
					{
						Nodes.RemoveAt(nodesIndex);
						// The node at this index is already gone, so the inner search stops at the
						// first match.
						break;
					}
				}
			}
			toBeRemoved.Clear();
		}

		/// <summary>
		/// Both collections are cleared in place, so bindings keep the same instances.
		/// </summary>
		public void DoClear()
		{
			Nodes.Clear();
			SelectedItems.Clear();
		}

		private readonly ISelectionService				m_selectionService;
		private readonly ISnmpService					m_snmpService;
		private readonly IDeviceViewModelFactory		m_deviceViewModelFactory;
		private readonly ICommandRunnerService			m_commandRunnerService;
		private readonly VendorBranding.IVendor			m_vendor;
		private readonly IDeviceReferenceFactory		m_deviceReferenceFactory;
		private readonly IDeviceDescriptionFactory		m_deviceDescriptionFactory;

		private ObservableCollection<IDeviceViewModel>	m_selectedItems;
		private bool									m_isBusy;
	}
}
