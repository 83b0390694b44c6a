/*
 * Wraps a logical device node for display and follows whichever physical node it currently points
 * at. The constructor subscribes to that physical node's change events and, for a known device,
 * hands it to HookModelAlarms. OnModelChanged moves both subscriptions from the old physical node
 * to the new one, and Dispose removes those of the current node, so every hook is paired with an
 * unhook on the same object. An IP address change refreshes IconText, while model, family and
 * chassis id changes are reported as a change of Model.
 */
using DorroZa.Models.LogicalNetwork;
using Alarms = DorroZa.ApplicationServices.Alarms;
using DorroZa.ApplicationServices;
using DorroZa.Common;

namespace DorroZa.Gui.ViewModels.LogicalNetwork
{
	using PhysicalNetwork = DorroZa.Models.PhysicalNetwork;

	public class DeviceNodeViewModel : NodeViewModel, IDeviceNodeViewModel
	{
		#region Constructor

		public DeviceNodeViewModel(IDeviceNode node, ISelectionService selectionService, Alarms.IAlarmService alarmService, IUIThreadSynchronizer uiThreadSynchronizer)
			: base(node, selectionService, alarmService, uiThreadSynchronizer)
		{
			// The cast yields null when the wrapped physical node is not a device node, and then
			// no device events are followed.
			var physicalDevice = Model.Model as PhysicalNetwork.IDeviceNode;
			if (physicalDevice != null) HookPhysicalDevice(physicalDevice);

			Model.ModelChanged += OnModelChanged;
			if (Model.Model is PhysicalNetwork.IKnownDeviceNode) HookModelAlarms((PhysicalNetwork.IKnownDeviceNode)Model.Model);
		}

		private void OnModelChanged(IDeviceNode deviceNode, PhysicalNetwork.INetworkNode old, PhysicalNetwork.INetworkNode @new)
		{
			// Unhooking the old node before hooking the new one keeps this view model from
			// reacting to a node it no longer shows.
			if (old is PhysicalNetwork.IKnownDeviceNode) UnhookModelAlarms((PhysicalNetwork.IKnownDeviceNode)old);
			if (@new is PhysicalNetwork.IKnownDeviceNode) HookModelAlarms((PhysicalNetwork.IKnownDeviceNode)@new);
			if (old is PhysicalNetwork.IDeviceNode) UnhookPhysicalDevice((PhysicalNetwork.IDeviceNode)old);
			if (@new is PhysicalNetwork.IDeviceNode) HookPhysicalDevice((PhysicalNetwork.IDeviceNode)@new);
			// The icon text depends on both the type and the address of the physical node, so any
			// swap must refresh it.
			RaisePropertyChanged(() => IconText);
		}

		private void HookPhysicalDevice(PhysicalNetwork.IDeviceNode physicalDevice)
		{
			// The icon text is built from the IP address, so an address change must refresh
			// it. Only the device currently wrapped is followed.
			physicalDevice.IPAddressChanged += OnPhysicalDeviceIPAddressChanged;
			physicalDevice.ModelChanged += OnPhysicalDeviceChanged;
			physicalDevice.FamilyChanged += OnPhysicalDeviceChanged;
			physicalDevice.ChassisIdChanged += OnPhysicalDeviceChanged;
		}

		private void UnhookPhysicalDevice(PhysicalNetwork.IDeviceNode physicalDevice)
		{
			physicalDevice.IPAddressChanged -= OnPhysicalDeviceIPAddressChanged;
			physicalDevice.ModelChanged -= OnPhysicalDeviceChanged;
			physicalDevice.FamilyChanged -= OnPhysicalDeviceChanged;
			physicalDevice.ChassisIdChanged -= OnPhysicalDeviceChanged;
		}

		private void OnPhysicalDeviceIPAddressChanged(PhysicalNetwork.IDeviceNode physicalDevice, System.Net.IPAddress oldAddress, System.Net.IPAddress newAddress)
		{
			RaisePropertyChanged(() => IconText);
		}

		/// <summary>
		/// Model, family and chassis id changes are all reported as Model changing, so bindings
		/// that read through Model pick up the new values.
		/// </summary>
		private void OnPhysicalDeviceChanged()
		{
			RaisePropertyChanged(() => Model);
		}

		#endregion

		#region Methods

		public override void Dispose()
		{
			Model.ModelChanged -= OnModelChanged;
			// Only the currently wrapped node still holds handlers, because earlier nodes were
			// unhooked when the model changed.
			if (Model.Model is PhysicalNetwork.IKnownDeviceNode) UnhookModelAlarms((PhysicalNetwork.IKnownDeviceNode)Model.Model);
			if (Model.Model is PhysicalNetwork.IDeviceNode) UnhookPhysicalDevice((PhysicalNetwork.IDeviceNode)Model.Model);

			base.Dispose();
		}

		#endregion

		#region Properties

		public IDeviceNode Model => (IDeviceNode)base.Model;

		public override string IconText
		{
			get
			{
				// Any physical node that is not this PC node is cast to a device node, so it must
				// be one with an address, or the cast or ToString throws.
				if (Model.Model is PhysicalNetwork.IDorroZaNode) return "My PC";
				return ((PhysicalNetwork.IDeviceNode)Model.Model).IPAddress.ToString();
			}
		}

		#endregion

		protected override bool DoesAlarmAffectThisNode(Alarms.IAlarm alarm)
		{
			// Whether an alarm matters is decided by the alarm itself, against the physical node
			// rather than the logical wrapper.
			return alarm.Affects(Model.Model);
		}
	}
}
