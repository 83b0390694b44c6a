/*
 * Holds the editable RSTP settings for one vendor device: an enable flag, a bridge priority and an
 * observable list of port view models. Read-only details come from the owned node. The constructor
 * starts a device as enabled with bridge priority 8. PrepareViewModel in the RSTP ViewModel then
 * overwrites these settings through IDeviceViewModel and fills Ports. The factory only forwards to
 * the constructor.
 */
using System;
using System.Collections.ObjectModel;
using DorroZa.Gui.ViewModels.Common;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Rstp
{
    /// <summary>
    /// This class holds information for rstp configuration.
    /// </summary>
    public class DeviceViewModel : WeViewModelBase, IDeviceViewModel, INodeOwner
    {
        public DeviceViewModel(IVendorDeviceNode ownedNode)
        {
            if (ownedNode == null)
                throw new ArgumentNullException(nameof(ownedNode));

            Model = ownedNode;
            Enable = true;
            BridgePrio = 8;
        }

        /// <summary>
        /// The list is created empty and filled by the owner after construction. The property has
        /// no setter, so bindings to it always see the same collection.
        /// </summary>
        public ObservableCollection<IPortViewModel> Ports { get; } = new ObservableCollection<IPortViewModel>();

        public IVendorDeviceNode Model { get; }

        public LldpChassisId LldpChassisId => Model.ChassisId;

        /// <summary>
        /// Gives the chassis ID text only when an ID exists and its type is MacAddress. Otherwise
        /// it gives an empty string, so a chassis ID of another type is never shown as a MAC.
        /// </summary>
        public string LldpChassisIdAsMAC => (LldpChassisId != null && LldpChassisId.Type == LldpChassisIdType.MacAddress) ? LldpChassisId.Value : "";

        public string IPAddress => Model.IPAddress.ToString();

        public string Netmask => Model.Netmask.ToString();

        public string Hostname => Model.Hostname;

        public string Location => Model.Location;

        public bool Enable
        {
            get { return m_enable; }
            set
            {
                // Skipping equal values avoids a redundant change notification when settings are
                // copied in from a status read.
                if (m_enable == value)
                    return;

                m_enable = value;
                RaisePropertyChanged("Enable");
            }
        }

        public int BridgePrio
        {
            get { return m_bridgePrio; }
            set
            {
                if (m_bridgePrio == value)
                    return;

                m_bridgePrio = value;
                RaisePropertyChanged("BridgePrio");
            }
        }

        private bool m_enable;
        private int m_bridgePrio;
    }
    public class DeviceViewModelFactory : IDeviceViewModelFactory
    {
        /// <summary>
        /// Create a IDeviceViewModel
        /// </summary>
        /// <param name="node">IVendorDeviceNode instance</param>
        public IDeviceViewModel Create(IVendorDeviceNode node)
        {
            return new DeviceViewModel(node);
        }
	}
}
