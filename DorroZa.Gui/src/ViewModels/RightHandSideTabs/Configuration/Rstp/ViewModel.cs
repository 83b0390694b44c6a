/*
 * Drives the RSTP configuration tab. Devices that pass the vendor's RSTP-editing check have their
 * STP status read asynchronously, are turned into device and port view models, and are listed in
 * Devices. Apply gathers each device's enable flag, bridge priority and port settings into one
 * dictionary keyed by node and hands it to the RSTP service in a single call. Continuations for
 * both reads and applies run on the UI task scheduler, so Devices and IsBusy change on the UI
 * thread. Read failures go to the node's OperationStatus; apply failures go to a message box.
 */
using System;
using System.Linq;
using DorroZa.ApplicationServices;
using DorroZa.Common.GeneralSettings;
using DorroZa.Gui.ViewModels.Common;
using DorroZa.Services.TaldeVik.Stp;

using IDeviceDescriptionFactory = DorroZa.Models.PhysicalNetwork.IDeviceDescriptionFactory;
using IGlobalState = DorroZa.ApplicationServices.IGlobalState;
using INetworkNode = DorroZa.Models.PhysicalNetwork.INetworkNode;
using IRstpService = DorroZa.ApplicationServices.Rstp.IService;
using IVendorDeviceNode = DorroZa.Models.PhysicalNetwork.IVendorDeviceNode;
using IDorroZaConnection = DorroZa.Models.PhysicalNetwork.IDorroZaConnection;
using IUIThreadSynchronizer = DorroZa.Common.IUIThreadSynchronizer;
using DorroZa.Common;
using System.Windows;
using System.Threading.Tasks;
using VendorBranding;
using DorroZa.Models.PhysicalNetwork;
using Port = DorroZa.Services.TaldeVik.Stp.Port;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Rstp
{
	public class ViewModel : CfgNodeListViewModelBase<IDeviceViewModel>, IViewModel
	{
		/// <summary>
		/// The lambda passed to the base tests whether the vendor capabilities allow RSTP editing
		/// for a node's device description.
		/// </summary>
		public ViewModel(ISelectionService selectionService, IRstpService rstpService, IGlobalState globalState, IDialogService dialogService, IDeviceViewModelFactory deviceViewModelFactory, IPortViewModelFactory portViewModelFactory, IVendor vendor, IDeviceDescriptionFactory deviceDescriptionFactory, IUIThreadSynchronizer uiThreadSynchronizer) : base(selectionService, globalState, d => vendor.Devices.Capabilities.SupportsRstpEditing(deviceDescriptionFactory.Create(d)))
		{
			if (rstpService == null)
				throw new ArgumentNullException("rstpService");
			if (globalState == null)
				throw new ArgumentNullException("globalState");
			if (dialogService == null)
				throw new ArgumentNullException("dialogService");
			if (deviceViewModelFactory == null)
				throw new ArgumentNullException("deviceViewModelFactory");
			if (portViewModelFactory == null)
				throw new ArgumentNullException("portViewModelFactory");
			if (vendor == null)
				throw new ArgumentNullException("vendor");
			if (deviceDescriptionFactory == null)
				throw new ArgumentNullException("deviceDescriptionFactory");
			if (uiThreadSynchronizer == null)
				throw new ArgumentNullException("uiThreadSynchronizer");

			m_rstpService			= rstpService;
			m_globalState			= globalState;
			m_dialogService			= dialogService;
			m_deviceViewModelFactory= deviceViewModelFactory;
			m_portViewModelFactory	= portViewModelFactory;
			m_uiThreadSynchronizer = uiThreadSynchronizer;

			// HasAddedDevices is computed from Devices, so it is announced again on every
			// collection change to keep bindings current.
			Devices.CollectionChanged += (sender, args) => RaisePropertyChanged(() => HasAddedDevices);

			AllowOrdering = false;
		}

		/// <summary>
		/// Creates a port view model for every available port, giving each non-aggregate port the
		/// aggregate that lists it as a component. It then copies the stored settings onto the
		/// device and its ports. Ports with no matching configuration entry keep their constructor
		/// defaults. With no configuration at all, the device is shown disabled with priority 8.
		/// </summary>
		private void PrepareViewModel(IDeviceViewModel item, Status stpStatus)
		{
			foreach (Port port in stpStatus.AvailablePorts)
			{
				item.Ports.Add(m_portViewModelFactory.Create(port, GetAggregateParent(port, stpStatus.AvailablePorts)));
			}

			if (stpStatus.Configuration != null)
			{
				item.Enable = stpStatus.Configuration.Enabled;
				item.BridgePrio = stpStatus.Configuration.BridgePriority;
				foreach (IPortViewModel portViewModel in item.Ports)
				{
					// Ports are matched by PortName equality. If several entries share a name, the
					// last one wins because the loop does not stop at a match.
					foreach (PortConfiguration portConfig in stpStatus.Configuration.Ports)
					{
						if (Equals(portConfig.PortName, portViewModel.PortName))
						{
							portViewModel.Enable = portConfig.Enabled;
							portViewModel.AdminEdge = portConfig.AdminEdge;
						}
					}
				}
			}
			else
			{
				item.Enable = false;
				item.BridgePrio = 8;
			}
		}

		/// <summary>
		/// Returns the first aggregate in availablePorts whose ComponentPorts include a port of the
		/// same name, or null if there is none. Example: with ports A and B and an aggregate G
		/// whose components are A and B, both A and B get G as parent, while G itself gets null
		/// from the check below.
		/// </summary>
		private AggregatePort GetAggregateParent(Port port, System.Collections.Generic.IList<Port> availablePorts)
		{
			if (port is AggregatePort)
				return null; // aggregate port can't be part of another aggregate port

			return availablePorts.OfType<AggregatePort>()
				.FirstOrDefault(
					aggregatePort =>
						aggregatePort.ComponentPorts.Any(cp => Equals(cp.Name, port.Name))
				);
		}

		/// <summary>
		/// Reads the node's STP status with no cancellation. The continuation runs on the UI
		/// scheduler and adds a prepared view model only when the read ran to completion. A faulted
		/// read writes the unpacked error to the node's OperationStatus, and a cancelled read does
		/// neither. Count is lowered by one in every continuation outcome, and also when GetStatus
		/// throws before returning a task.
		/// </summary>
		protected override void Add(IVendorDeviceNode networkNode)
		{
			try
			{
				m_rstpService.GetStatus(networkNode, System.Threading.CancellationToken.None)
					.ContinueWith(
						(System.Threading.Tasks.Task<Status> t) =>
						{
							if (t.Status == System.Threading.Tasks.TaskStatus.RanToCompletion)
							{
								IDeviceViewModel viewModelItem = m_deviceViewModelFactory.Create(networkNode);
								PrepareViewModel(viewModelItem, t.Result);
								Devices.Add(viewModelItem);
							}
							else if (t.Status == System.Threading.Tasks.TaskStatus.Faulted && t.Exception != null)
							{
								networkNode.OperationStatus = string.Format(
									"Failed to read spanning tree configuration: {0}",
									t.Exception.UnpackSingleAggregatedOrSelf().Message);
							}
							Count -= 1;
						},
						m_uiThreadSynchronizer.UITaskScheduler);
			}
			catch (Exception ex)
			{
				networkNode.OperationStatus = string.Format("Failed to read spanning tree configuration: {0}", ex.Message);
				Count -= 1;
			}
		}

		/// <summary>
		/// True once the open network holds at least one connection of the DorroZa-connection type.
		/// </summary>
		private bool DorroZaPositionIsKnown
		{
			get { return Network.Connections.OfType<IDorroZaConnection>().Any(); }
		}

		/// <summary>
		/// When more than one device is listed and no DorroZa connection is known, it shows an
		/// error and sends nothing. Otherwise IsBusy stays set while the apply runs. The
		/// UI-scheduled continuation clears it, or the catch block does if the call throws before a
		/// task exists.
		/// </summary>
		protected override void CommandApply()
		{
			// This can be misleading, as sometimes the configuration is transmitted from a DorroZa directly connected to the devices, while sometimes it is propagated. However, generally if there is a problem with WE position, we are better of displaying the message:
			if (Devices.Count > 1 && !DorroZaPositionIsKnown)
			{
				m_dialogService.MessageBox("It is not known where DorroZa connects to your network. Either wait for DorroZa to discover the connection, or add the connection manually.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
				return;
			}

			IsBusy = true;
			try
			{
				// ToDictionary snapshots every device's current settings at this moment, so later
				// edits are not sent. It also requires each node to appear only once among
				// Devices.
				m_rstpService.ApplyConfigurations(
					m_globalState.CurrentlyOpenProject.PhysicalNetwork,
					Devices.ToDictionary(
						d => d.Model,
						d => new DorroZa.Services.TaldeVik.Stp.Configuration
						{
							Enabled = d.Enable,
							BridgePriority = d.BridgePrio,
							Ports = d.Ports.Select(
								port => new PortConfiguration(port.PortName, port.Enable, port.AdminEdge)
							).ToList()
						}
					)
				).ContinueWith((Task t) => {
					IsBusy = false;
					// Only a faulted apply is reported; a cancelled one ends silently after
					// clearing IsBusy.
					if (t.Status == TaskStatus.Faulted && t.Exception != null)
					{
						m_dialogService.MessageBox(string.Format("Failed to apply RSTP configuration: {0}", t.Exception.UnpackSingleAggregatedOrSelf().Message), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
					}
				}, m_uiThreadSynchronizer.UITaskScheduler);
			}
			catch (Exception ex)
			{
				IsBusy = false;
				m_dialogService.MessageBox(string.Format("Failed to apply RSTP configuration: {0}", ex.Message), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		public bool HasAddedDevices => Devices.Any();

		private readonly IRstpService				m_rstpService;
		private readonly IGlobalState				m_globalState;
		private readonly IDialogService				m_dialogService;
		private readonly IDeviceViewModelFactory	m_deviceViewModelFactory;
		private readonly IPortViewModelFactory		m_portViewModelFactory;
		private readonly IUIThreadSynchronizer m_uiThreadSynchronizer;
	}
}
