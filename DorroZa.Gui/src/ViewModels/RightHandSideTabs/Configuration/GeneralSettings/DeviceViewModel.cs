/*
 * Wraps a vendor device node for the general-settings view and adds a selection flag the view can
 * bind to. Address, family, model, location and hostname are read straight from the node on each
 * access. The factory only forwards to the constructor, which rejects a null node.
 */
using System;
using System.Net;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.GeneralSettings
{
	public class DeviceViewModel : WeViewModelBase, IDeviceViewModel
	{
		public DeviceViewModel(IVendorDeviceNode networkNode)
		{
			if(networkNode == null)
				throw new ArgumentNullException("networkNode");

			NetworkNode = networkNode;
		}

		public IPAddress Address => NetworkNode.IPAddress;

		public string Family => NetworkNode.Family;

		public string Model => NetworkNode.Model;

		public string Location => NetworkNode.Location;

		public string Hostname => NetworkNode.Hostname;

		public IVendorDeviceNode NetworkNode { get; }

		public bool IsSelected
		{
			get { return m_isSelected; }
			set
			{
				// Returning on an equal value keeps PropertyChanged from firing when a binding
				// writes back the state it already has.
				if (m_isSelected == value)
					return;
				m_isSelected = value;
				RaisePropertyChanged(() => IsSelected);
			}
		}

		private bool m_isSelected;
	}

	public class DeviceViewModelFactory : IDeviceViewModelFactory
	{
		/// <summary>
		/// Create a IDeviceViewModel
		/// </summary>
		/// <param name="networkNode">The network node object</param>
		public IDeviceViewModel Create(IVendorDeviceNode networkNode)
		{
			return new DeviceViewModel(networkNode);
		}
	}
}
