/*
 * Backs the context menu shown for selected nodes of the open project's physical network, exposing
 * each menu entry as a bindable command whose CanExecute predicate reads the current selection
 * from the selection service on every query. Most device commands act on the single selected
 * device, a few act on the whole selection, and all of them work on the project held by the global
 * state. Edits to the network are registered with the action manager so they can be undone. Copy
 * and paste share m_copySourceNode, so the copy command must run before either paste command
 * becomes available.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using DorroZa.Commands;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;
using log4net;
using System.Collections.Generic;
using System.IO;
using DorroZa.ApplicationServices;
using DorroZa.ApplicationServices.Clipart;
using DorroZa.Cli;
using DorroZa.Gui.ViewModels.Dialogs.AddConnection;
using DorroZa.Gui.ViewModels.Dialogs.ConfigCopy;
using DorroZa.Gui.ViewModels.Dialogs.Replace;
using IDialogService = DorroZa.Gui.IDialogService;
using ICommand = System.Windows.Input.ICommand;
using Exception = System.Exception;
using VendorBranding;

namespace DorroZa.Gui.ViewModels
{
	/// <summary>
	/// Most command properties build a new RelayCommand each time they are read, so nothing is
	/// cached between bindings except the menu-opened command and the copy source.
	/// </summary>
	public class DeviceContextMenuViewModel : WeViewModelBase
	{
		private readonly IDialogService m_dialogService;
		private readonly IUserDefinedCommands m_userDefinedCommands;
		private readonly ISelectionService m_selectionService;
		private readonly IGlobalState m_globalState;
		private readonly ILog m_log;
		private readonly IInterpreterFactory m_interpreterFactory;
		/// <summary>
		/// Null until the copy command runs, then kept across later menu openings; it is never
		/// cleared here, so the same source can be pasted onto several devices in turn.
		/// </summary>
		private IVendorDeviceNode m_copySourceNode;
		private readonly Dialogs.ConfigCopy.IDialogViewModelFactory m_configCopyDialogViewModelFactory;
		private readonly Dialogs.Replace.IDialogViewModelFactory m_replaceDialogViewModelFactory;
		private readonly Dialogs.AddConnection.IDialogViewModelFactory m_addConnectionDialogViewModelFactory;
		private readonly IActionManager m_actionManager;
		private readonly IGuiActionExecutor m_guiActionExecutor;
		private readonly IService m_clipartService;
		private readonly ICommandRunnerService m_commandRunnerService;
		private readonly IDorroZaConnectionFactory m_dorroZaConnectionFactory;
		private readonly INetworkTraversalOperations m_networkTraversalOperations;
		private readonly IApplicationMetaDataService m_applicationMetaDataService;
		private readonly IPowerLedBlinkService m_powerLedBlinkService;
		private readonly IVendor m_vendor;
		private readonly IDeviceDescriptionFactory m_deviceDescriptionFactory;
		private readonly INetworkWideTaskRunner m_networkWideTaskRunner;
		private readonly DorroZa.Services.Backup.IService m_backupService;
		private readonly DorroZa.Models.Extensions.IDeviceReferenceFactory m_deviceReferenceFactory;

		public DeviceContextMenuViewModel(
			IDialogService dialogService,
			IUserDefinedCommands userDefinedCommands,
			ISelectionService selectionService,
			IGlobalState globalState,
			ILog log,
			IInterpreterFactory interpreterFactory,
			IConnectionApplicator connectionApplicator,
			Dialogs.ConfigCopy.IDialogViewModelFactory configCopyDialogViewModelFactory,
			Dialogs.Replace.IDialogViewModelFactory replaceDialogViewModelFactory,
			Dialogs.AddConnection.IDialogViewModelFactory addConnectionDialogViewModelFactory,
			IActionManager actionManager,
			IGuiActionExecutor guiActionExecutor,
			IService clipartService,
			ICommandRunnerService commandRunnerService,
			IDorroZaConnectionFactory dorroZaConnectionFactory,
			INetworkTraversalOperations networkTraversalOperations,
			IApplicationMetaDataService applicationMetaDataService,
			IPowerLedBlinkService powerLedBlinkService,
			IVendor vendor,
			IDeviceDescriptionFactory deviceDescriptionFactory,
			INetworkWideTaskRunner networkWideTaskRunner,
			DorroZa.Services.Backup.IService backupService,
			DorroZa.Models.Extensions.IDeviceReferenceFactory deviceReferenceFactory)
		{
			// Every dependency is checked before any field is assigned, so construction either
			// fails on the first null argument or leaves all fields set.
			if (dialogService == null) throw new ArgumentNullException(nameof(dialogService));
			if (userDefinedCommands == null) throw new ArgumentNullException(nameof(userDefinedCommands));
			if (selectionService == null) throw new ArgumentNullException(nameof(selectionService));
			if (globalState == null) throw new ArgumentNullException(nameof(globalState));
			if (log == null) throw new ArgumentNullException(nameof(log));
			if (interpreterFactory == null) throw new ArgumentNullException(nameof(interpreterFactory));
			if (connectionApplicator == null) throw new ArgumentNullException(nameof(connectionApplicator));
			if (configCopyDialogViewModelFactory == null) throw new ArgumentNullException(nameof(configCopyDialogViewModelFactory));
			if (replaceDialogViewModelFactory == null) throw new ArgumentNullException(nameof(replaceDialogViewModelFactory));
			if (addConnectionDialogViewModelFactory == null) throw new ArgumentNullException(nameof(addConnectionDialogViewModelFactory));
			if (actionManager == null) throw new ArgumentNullException(nameof(actionManager));
			if (guiActionExecutor == null) throw new ArgumentNullException(nameof(guiActionExecutor));
			if (clipartService == null) throw new ArgumentNullException(nameof(clipartService));
			if (commandRunnerService == null) throw new ArgumentNullException(nameof(commandRunnerService));
			if (dorroZaConnectionFactory == null) throw new ArgumentNullException(nameof(dorroZaConnectionFactory));
			if (networkTraversalOperations == null) throw new ArgumentNullException(nameof(networkTraversalOperations));
			if (applicationMetaDataService == null) throw new ArgumentNullException(nameof(applicationMetaDataService));
			if (powerLedBlinkService == null) throw new ArgumentNullException(nameof(powerLedBlinkService));
			if (vendor == null) throw new ArgumentNullException(nameof(vendor));
			if (deviceDescriptionFactory == null) throw new ArgumentNullException(nameof(deviceDescriptionFactory));
			if (networkWideTaskRunner == null) throw new ArgumentNullException(nameof(networkWideTaskRunner));
			if (backupService == null) throw new ArgumentNullException(nameof(backupService));
			if (deviceReferenceFactory == null) throw new ArgumentNullException(nameof(deviceReferenceFactory));

			m_dialogService = dialogService;
			m_userDefinedCommands = userDefinedCommands;
			m_selectionService = selectionService;
			m_globalState = globalState;
			m_log = log;
			m_interpreterFactory = interpreterFactory;
			m_configCopyDialogViewModelFactory = configCopyDialogViewModelFactory;
			m_replaceDialogViewModelFactory = replaceDialogViewModelFactory;
			m_addConnectionDialogViewModelFactory = addConnectionDialogViewModelFactory;
			m_actionManager = actionManager;
			m_guiActionExecutor = guiActionExecutor;
			m_clipartService = clipartService;
			m_commandRunnerService = commandRunnerService;
			m_dorroZaConnectionFactory = dorroZaConnectionFactory;
			m_networkTraversalOperations = networkTraversalOperations;
			m_applicationMetaDataService = applicationMetaDataService;
			m_powerLedBlinkService = powerLedBlinkService;
			m_vendor = vendor;
			m_deviceDescriptionFactory = deviceDescriptionFactory;
			m_networkWideTaskRunner = networkWideTaskRunner;
			m_backupService = backupService;
			m_deviceReferenceFactory = deviceReferenceFactory;
			// Created once, unlike the other commands, so the handler subscribed from the view
			// keeps the same instance.
			m_menuOpened = new RelayCommand<RoutedEventArgs>(DoMenuOpened);
		}

		public ICommand MenuOpened => m_menuOpened;
		// hides menu when root object menu is hidden. Binding dependency failed, and code works
		private readonly RelayCommand<RoutedEventArgs> m_menuOpened;
		/// <summary>
		/// Runs when the menu opens: with nothing selected it closes the menu at once, and
		/// otherwise it refreshes every binding so headers and enablement match the current
		/// selection.
		/// </summary>
		private void DoMenuOpened(RoutedEventArgs args)
		{
			var menu = args.OriginalSource as ContextMenu;
			if (ContextMenuVisibility == Visibility.Hidden)
				menu.IsOpen = false;
			RaiseAllPropertiesChanged();
		}

		#region User-Defined Commands
		/// <summary>
		/// Exceptions thrown by the user-defined command are shown in an error box instead of
		/// escaping into the UI; it is enabled only for exactly one selected device that is not in
		/// an IP conflict.
		/// </summary>
		public ICommand ExecuteUserDefinedCommand => new RelayCommand<IUserDefinedNetworkNodeCommand>(
			c =>
			{
				try
				{
					c.Apply(SingleSelectedDevice);
				}
				catch (Exception x)
				{
					m_dialogService.MessageBox(x.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				}
			},
			c => SingleSelectedDevice != null && !IsSelectedNodeInIpConflict);
		#endregion

		#region Copy or replace configuration

		public ICommand ExecuteCopyNodeCommand => new RelayCommand(DoExecuteCopyNodeCommand, CanExecuteCopyNodeCommand);
		public ICommand ExecutePasteConfigsCommand => new RelayCommand(DoExecutePasteConfigsCommand, CanExecutePasteConfigsCommand);
		public ICommand ExecutePasteReplaceNodeCommand => new RelayCommand(DoExecutePasteReplaceNodeCommand, CanExecutePasteReplaceNodeCommand);

		/// <summary>
		/// A copy source without a chassis id cannot be pasted, whatever the target.
		/// </summary>
		private bool CopySourceHasChassisId => m_copySourceNode?.ChassisId != null;
		private bool SelectedDeviceHasChassisId => SingleSelectedDevice?.ChassisId != null;

		/// <summary>
		/// The as-cast stores null for a non-vendor device, but the CanExecute predicate below
		/// allows this only for a single vendor device.
		/// </summary>
		private void DoExecuteCopyNodeCommand() {	m_copySourceNode = SingleSelectedDevice as IVendorDeviceNode; }
		/// <summary>
		/// Copying needs exactly one vendor device whose description the vendor reports as
		/// supporting backup.
		/// </summary>
		private bool CanExecuteCopyNodeCommand() {
			return
				SingleSelectedDevice is IVendorDeviceNode &&
				m_vendor.Devices.Capabilities.SupportsBackup(m_deviceDescriptionFactory.Create(SingleSelectedDevice));
		}

		private void DoExecutePasteConfigsCommand()
		{
			// The cast relies on CanExecutePasteConfigsCommand having required a vendor device as
			// the single selection.
			m_dialogService.ShowModal(m_configCopyDialogViewModelFactory.Create(m_copySourceNode, (IVendorDeviceNode)SingleSelectedDevice));
		}

		/// <summary>
		/// Both ends need a chassis id, and the target must not be in an IP conflict; the same
		/// predicate guards the replace command below.
		/// </summary>
		private bool CanExecutePasteConfigsCommand() {
			return
				m_copySourceNode != null &&
				CopySourceHasChassisId &&
				SingleSelectedDevice is IVendorDeviceNode &&
				SelectedDeviceHasChassisId &&
				!IsSelectedNodeInIpConflict;
		}

		private void DoExecutePasteReplaceNodeCommand()
		{
			// ReSharper disable once PossibleInvalidCastException
			m_dialogService.ShowModal(m_replaceDialogViewModelFactory.Create(m_copySourceNode, (IVendorDeviceNode)SingleSelectedDevice, m_globalState.CurrentlyOpenProject.Settings));
		}

		/// <summary>
		/// Same conditions as pasting configurations; the two commands differ only in the dialog
		/// they open and in the project settings passed to it.
		/// </summary>
		private bool CanExecutePasteReplaceNodeCommand() {
			return
				m_copySourceNode != null &&
				CopySourceHasChassisId &&
				SingleSelectedDevice is IVendorDeviceNode &&
				SelectedDeviceHasChassisId &&
				!IsSelectedNodeInIpConflict;
		}
		#endregion

		#region Delete Node
		/// <summary>
		/// Only device nodes count, so a selection holding just the tool node leaves the entry
		/// disabled.
		/// </summary>
		public ICommand ExecuteDeleteNodeCommand => new RelayCommand(DoExecuteDeleteNodeCommand, () => SelectedDevices.Any());

		private void DoExecuteDeleteNodeCommand()
		{
			// Filled in by the checkbox in the dialog through ref; when ticked, each device's backup
			// folder is deleted before the device leaves the network.
			var force = false;
			// With three devices selected the question reads "delete the devices"; with one,
			// "delete the device".
			var devicesOrDevice = SelectedDevices.Count() > 1 ? "devices" : "device";
			var dialogResult = m_dialogService.CheckBoxMessageBox(
				$"Do you really want to delete the {devicesOrDevice}?",
				"Confirm",
				MessageBoxButton.YesNo,
				MessageBoxResult.No,
				MessageBoxImage.Question,
				"Delete configuration backup files",
				ref force);
			// Any answer other than Yes, including closing the box, leaves the network untouched.
			if (dialogResult != MessageBoxResult.Yes)
				return;

			// The links of the devices go first, each once, through their undo actions (Redo is the
			// first execution), so Undo brings the devices back before their links.
			var network = m_globalState.CurrentlyOpenProject.PhysicalNetwork;
			// A link between two selected devices shows up once for each end, and Distinct removes
			// it only once; ToArray takes the list before removals change the network's
			// connections.
			foreach (var connection in SelectedDevices.SelectMany(network.ConnectionsFor).Distinct().ToArray())
			{
				// Redo performs the removal now, and registering the same action afterwards lets
				// Undo restore the link.
				var action = new PhysicalNetwork.RemoveConnectionAction(network, connection);
				action.Redo();
				m_actionManager.Register(action);
			}

			// The selection is snapshotted so the loop does not re-read the selection service
			// while nodes are removed.
			foreach (var node in SelectedDevices.ToArray())
			{
				// Backup deletion runs through ExecuteSafely under its own message, ahead of the
				// node's removal from the network.
				if (force)
					m_guiActionExecutor.ExecuteSafely("Failed to delete configuration backup files", () => m_backupService.DeleteAll(m_deviceReferenceFactory.Create(node)));
				m_globalState.CurrentlyOpenProject.PhysicalNetwork.RemoveNode(node);
			}
		}

		#endregion

		#region Reboot device

		public ICommand ExecuteRebootDeviceCommand => new RelayCommand(DoExecuteRebootDeviceCommand, CanExecuteRebootDeviceCommand);

		private void DoExecuteRebootDeviceCommand()
		{
			// No is the default button, so pressing Enter does not reboot.
			var result = m_dialogService.MessageBox("Do you really want to reboot the device?", "Warning", MessageBoxButton.YesNo, MessageBoxResult.No, MessageBoxImage.Warning);
			if (result != MessageBoxResult.Yes) return;
			// The reboot command is built for the single selected device and handed to the command
			// runner, with failures reported under the given message.
			m_guiActionExecutor.ExecuteSafely("Failed to reboot device", () => m_commandRunnerService.RunCommand(SingleSelectedDevice, new RebootDeviceCommand(
				(IVendorDeviceNode)SingleSelectedDevice, m_interpreterFactory, m_log, m_vendor)));
		}

		/// <summary>
		/// Needs exactly one selected device whose description the vendor reports as rebootable.
		/// </summary>
		private bool CanExecuteRebootDeviceCommand()
		{
			if (SingleSelectedDevice == null)
				return false;
			return m_vendor.Devices.Capabilities.SupportsReboot(m_deviceDescriptionFactory.Create(SingleSelectedDevice));
		}

		#endregion

		#region Factory reset

		public ICommand ExecuteFactoryResetCommand => new RelayCommand(DoExecuteFactoryResetCommand, CanExecuteFactoryResetCommand);

		/// <summary>
		/// One selected device gets a single reset; otherwise every selected vendor device is reset
		/// in turn inside one network-wide command.
		/// </summary>
		private void DoExecuteFactoryResetCommand()
		{
			m_guiActionExecutor.ExecuteSafely("Failed to factory reset device", () =>
			{
				if (SingleSelectedDevice != null)
				{
					var result = m_dialogService.MessageBox("Do you really want to factory reset the device?", "Warning", MessageBoxButton.YesNo, MessageBoxResult.No, MessageBoxImage.Warning);
					if (result != MessageBoxResult.Yes) return;
					m_commandRunnerService.RunCommand(SingleSelectedDevice, new FactoryResetDeviceCommand((IVendorDeviceNode)SingleSelectedDevice, m_interpreterFactory, m_log, m_vendor));
				}
				else
				{
					var result = m_dialogService.MessageBox("Do you really want to factory reset the devices?", "Warning", MessageBoxButton.YesNo, MessageBoxResult.No, MessageBoxImage.Warning);
					if (result != MessageBoxResult.Yes) return;
					// The set holds the selected vendor devices; the cast below lets nodes typed
					// as INetworkNode from the traversal be matched against it.
					var selectedVendorDevices = new HashSet<IVendorDeviceNode>(SelectedVendorDevices);
					// Post-order visits descendants before their ancestors, so devices farther
					// from the single tool node are reset before the devices they are reached
					// through. Single() throws unless the network holds exactly one tool node, and
					// the filter runs lazily when the command body enumerates it.
					var devices = m_networkTraversalOperations.TraverseSpanningTreePostOrder(
							m_globalState.CurrentlyOpenProject.PhysicalNetwork,
							m_globalState.CurrentlyOpenProject.PhysicalNetwork.Nodes.OfType<IDorroZaNode>().Single())
						.Where(n => ((IEnumerable<INetworkNode>)selectedVendorDevices).Contains(n));
					m_commandRunnerService.RunCommand(m_globalState.CurrentlyOpenProject.PhysicalNetwork, new GenericCommand(
						null,
						reporter =>
						{
							// Each reset is waited on before the next starts, so resets run one
							// after another in traversal order.
							foreach (var device in devices)
							{
								m_commandRunnerService.RunCommand(device, new FactoryResetDeviceCommand(
									(IVendorDeviceNode)device,
									m_interpreterFactory,
									m_log,
									m_vendor)).Wait();
							}
						},
						null,
						null));
				}
			});
		}

		/// <summary>
		/// Disabled without an open project; a single device defers to the vendor capability check.
		/// </summary>
		private bool CanExecuteFactoryResetCommand() {
			if (m_globalState.CurrentlyOpenProject == null)
				return false;
			if (SingleSelectedDevice != null)
				return m_vendor.Devices.Capabilities.SupportsFactoryReset(m_deviceDescriptionFactory.Create(SingleSelectedDevice));
			var canFactoryResetIfMass = SelectedVendorDevices.Select(d => m_vendor.Devices.Capabilities.SupportsFactoryReset(m_deviceDescriptionFactory.Create(d)));
			// Disabled when no vendor device is selected.
			if (!canFactoryResetIfMass.Any())
				return false;
			// The mass reset walks the network from the tool node, so it also needs at least one
			// tool connection.
			return m_globalState.CurrentlyOpenProject.PhysicalNetwork.Connections.Any(c => c is IDorroZaConnection);
		}
		#endregion

		/// <summary>
		/// Exposed for the view to bind menu items to.
		/// </summary>
		public bool IsPrereleaseSoftware => m_applicationMetaDataService.IsPrereleaseSoftware;

		#region Power LED

		public ICommand BlinkPowerLedOnSelectedDevice => new RelayCommand(DoBlinkPowerLedOnSelectedDevice, CanBlinkPowerLedOnSelectedDevice);
		/// <summary>
		/// The blink service works on the selection itself, so no device is passed.
		/// </summary>
		private void DoBlinkPowerLedOnSelectedDevice() { m_powerLedBlinkService.BlinkSelectedDevice(); }
		private bool CanBlinkPowerLedOnSelectedDevice() { return m_powerLedBlinkService.CanBlinkSelectedDevice; }
		/// <summary>
		/// Same value as the CanExecute predicate, offered as a plain bindable flag.
		/// </summary>
		public bool MayBlinkPowerLedOnSelectedDevice => m_powerLedBlinkService.CanBlinkSelectedDevice;
		#endregion

		#region Ports and connections
		public ICommand AddPortConnectionCommand => new RelayCommand(DoSetPortConnection, CanSetPortConnection);
		public ICommand SetDorroZaConnectionCommand => new RelayCommand(DoSetDorroZaConnection, CanSetDorroZaConnection);
		public ICommand SetClipartImage => new RelayCommand(DoSetClipartImage, () => HasAnyUnknownDeviceSelected);

		/// <summary>
		/// Both connection edits are blocked while a network-wide task is running.
		/// </summary>
		private bool CanSetPortConnection() { return m_networkWideTaskRunner.IsIdle && HasExactlyTwoSelectedDevices; }
		private bool CanSetDorroZaConnection() { return m_networkWideTaskRunner.IsIdle && HasExactlyOneDeviceAndDorroZaSelected; }

		private void DoSetDorroZaConnection()
		{
			// Single() relies on the CanExecute check described on
			// HasExactlyOneDeviceAndDorroZaSelected.
			var deviceNode = SelectedNodes.OfType<IDeviceNode>().Single();
			var dorroZaNode = SelectedNodes.OfType<IDorroZaNode>().Single();
			var vm = m_addConnectionDialogViewModelFactory.Create(deviceNode);
			var dialogResult = m_dialogService.ShowModal(vm);
			// ShowModal returns a nullable bool, and both null and false mean the dialog was
			// cancelled.
			if (dialogResult == null || !dialogResult.Value)
				return;
			// Choosing the port that is already connected to the tool changes nothing and
			// registers no action.
			if (dorroZaNode.Connections.Any(c => c.Target == deviceNode && c.DevicePort == vm.SelectedPort.Model))
				return;

			// The dialog may offer a port the device does not list yet, so it is added before
			// being used in a connection.
			if (!deviceNode.Ports.Contains(vm.SelectedPort.Model))
				deviceNode.Ports.Add(vm.SelectedPort.Model);
			// All existing tool connections are removed first, so after this method the tool node
			// has exactly one connection; the old ones are kept for the undo action.
			var oldConnections = dorroZaNode.Connections.ToArray();
			foreach (var wcConnection in oldConnections)
			{
				m_globalState.CurrentlyOpenProject.PhysicalNetwork.RemoveConnection(wcConnection);
			}
			var newConnection = m_dorroZaConnectionFactory.Create(dorroZaNode, deviceNode, vm.SelectedPort.Model);
			m_globalState.CurrentlyOpenProject.PhysicalNetwork.AddConnection(newConnection);

			// The change has already been applied, so the action is only registered, carrying the
			// old connections that Undo needs.
			m_actionManager.Register(new SetDorroZaConnectionAction(m_globalState.CurrentlyOpenProject.PhysicalNetwork, newConnection, oldConnections));
		}

		private void DoSetPortConnection()
		{
			// The first enumerated device becomes the source and the second the target;
			// CanSetPortConnection ensures there are exactly two.
			var selectedDevices = SelectedDevices.ToArray();
			var d1 = selectedDevices[0];
			var d2 = selectedDevices[1];

			var vm = m_addConnectionDialogViewModelFactory.Create(d1, d2);
			var dialogResult = m_dialogService.ShowModal(vm);
			if (dialogResult == null || !dialogResult.Value)
				return;

			// Records the port at the far end of any link already on each chosen port, or null
			// when the port is free, so the undo action can restore those links.
			var oldSourcePortConnected = vm.SelectedSourcePort.Model.PortConnection?.OtherPort(vm.SelectedSourcePort.Model);
			var oldTargetPortConnected = vm.SelectedTargetPort.Model.PortConnection?.OtherPort(vm.SelectedTargetPort.Model);

			if (!d1.Ports.Contains(vm.SelectedSourcePort.Model))
				d1.Ports.Add(vm.SelectedSourcePort.Model);
			if (!d2.Ports.Contains(vm.SelectedTargetPort.Model))
				d2.Ports.Add(vm.SelectedTargetPort.Model);
			// New ports offered by the dialog are added to their devices first, so the connection
			// never refers to a port its device does not list.
			m_globalState.CurrentlyOpenProject.PhysicalNetwork.SetPortConnection(true, vm.SelectedSourcePort.Model, vm.SelectedTargetPort.Model);

			m_actionManager.Register(new SetPortConnectionAction(
				m_globalState.CurrentlyOpenProject.PhysicalNetwork,
				vm.SelectedSourcePort.Model,
				vm.SelectedTargetPort.Model,
				oldSourcePortConnected,
				oldTargetPortConnected));
		}
		#endregion

		#region Clipart
		private void DoSetClipartImage()
		{
			// PNG is the default extension, and the filter also offers JPEG, bitmap and any file.
			var clipartFilePath = m_dialogService.OpenFileDialog(
				null,
				null,
				".png",
				"PNG|*.png|JPEG|*.jpg;*.jpeg|Windows Bitmap|*.bmp|All files|*.*"
				);
			// A null path means the dialog was cancelled.
			if (clipartFilePath == null)
				return;
			m_guiActionExecutor.ExecuteSafely("Failed to load image file", () =>
			{
				// The same image is imported for every selected unknown device; other selected
				// nodes are ignored.
				foreach (var unknownNode in m_selectionService.SelectedNetworkNodesAs<INetworkNode>().OfType<IUnknownDeviceNode>())
				{
					m_clipartService.ImportIcon(unknownNode, clipartFilePath);
				}
			});
		}
		#endregion

		#region Display
		/// <summary>
		/// False whenever zero or several devices are selected, because SingleSelectedDevice is
		/// then null.
		/// </summary>
		private bool IsSelectedNodeInIpConflict => SingleSelectedDevice != null && SingleSelectedDevice.IpConflict;

		/// <summary>
		/// DoMenuOpened reads this to close the menu when nothing is selected.
		/// </summary>
		public Visibility ContextMenuVisibility => SelectedNodes.Any() ? Visibility.Visible : Visibility.Hidden;

		private IEnumerable<IDeviceNode> SelectedDevices => SelectedNodes.OfType<IDeviceNode>();

		private IEnumerable<IVendorDeviceNode> SelectedVendorDevices => SelectedDevices.OfType<IVendorDeviceNode>();

		/// <summary>
		/// A null selection becomes an empty array, so the properties here can call Any and Count
		/// without null checks.
		/// </summary>
		private IEnumerable<INetworkNode> SelectedNodes => m_selectionService.SelectedNetworkNodesAs<INetworkNode>() ?? new INetworkNode[0];

		/// <summary>
		/// Two selected devices give "Delete devices"; one gives "Delete device".
		/// </summary>
		public string DeleteNodesMenuItemHeader => "Delete device" + (SelectedDevices.Count() > 1 ? "s" : "");

		public IEnumerable<IUserDefinedNetworkNodeCommand> UserDefinedCommands => m_userDefinedCommands.NetworkNodeCommands;

		/// <summary>
		/// Counts devices only, so two devices plus the tool node still give true.
		/// </summary>
		public bool HasExactlyTwoSelectedDevices => SelectedDevices.Count() == 2;

		/// <summary>
		/// Exactly two nodes, one device and one tool node, so the Single() calls in
		/// DoSetDorroZaConnection cannot throw.
		/// </summary>
		public bool HasExactlyOneDeviceAndDorroZaSelected => SelectedNodes.Count() == 2 && SelectedNodes.Count(sd => sd is IDeviceNode) == 1 && SelectedNodes.Count(sd => sd is IDorroZaNode) == 1;

		/// <summary>
		/// True whenever at least one unknown device is selected, even alongside
		/// other nodes; it reads through SelectedNodes, so a null selection counts as empty.
		/// </summary>
		public bool HasAnyUnknownDeviceSelected => SelectedNodes.Count(d => d is IUnknownDeviceNode) > 0;

		/// <summary>
		/// Null unless exactly one device is selected; one device plus the tool node yields that
		/// device. Each read enumerates the selection again.
		/// </summary>
		private IDeviceNode SingleSelectedDevice => SelectedDevices.Count() != 1 ? null : SelectedDevices.First();
		#endregion
	}
}
