/*
 * Creates the topology checker that the configuration view model uses. It offers a lax variant and
 * a bus variant, and both receive the caller's device collection. Each call reads the physical
 * network of the currently open project at that moment, so a topology stays bound to the network
 * that was open when it was built. The bus variant also gets the vendor and the device description
 * factory.
 */
using System.Collections.ObjectModel;
using DorroZa.ApplicationServices;
using VendorBranding;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Frnt
{
    public interface ITopologyFactory
    {
        ITopology CreateLaxTopology(ObservableCollection<IDeviceViewModel> devices);
        ITopology CreateBusTopology(ObservableCollection<IDeviceViewModel> devices);
    }

    public class TopologyFactory : ITopologyFactory
    {
        private readonly IGlobalState m_globalState;
        private readonly IVendor m_vendor;
        private readonly IDeviceDescriptionFactory m_deviceDescriptionFactory;

        /// <summary>
        /// All three dependencies are required; a null argument throws ArgumentNullException before
        /// any field is set.
        /// </summary>
        public TopologyFactory(IGlobalState globalState, IVendor vendor, IDeviceDescriptionFactory deviceDescriptionFactory)
        {
            if (globalState == null) throw new System.ArgumentNullException(nameof(globalState));
            if (vendor == null) throw new System.ArgumentNullException(nameof(vendor));
            if (deviceDescriptionFactory == null) throw new System.ArgumentNullException(nameof(deviceDescriptionFactory));

            m_globalState = globalState;
            m_vendor = vendor;
            m_deviceDescriptionFactory = deviceDescriptionFactory;
        }

        public ITopology CreateLaxTopology(ObservableCollection<IDeviceViewModel> devices)
        {
            // CurrentlyOpenProject is read on every call, which is why ViewModel rebuilds its
            // topology in OnProjectChanged.
            return new LaxTopology(devices, m_globalState.CurrentlyOpenProject.PhysicalNetwork);
        }

        public ITopology CreateBusTopology(ObservableCollection<IDeviceViewModel> devices)
        {
            return new BusTopology(devices, m_globalState.CurrentlyOpenProject.PhysicalNetwork, m_vendor, m_deviceDescriptionFactory);
        }
    }
}
