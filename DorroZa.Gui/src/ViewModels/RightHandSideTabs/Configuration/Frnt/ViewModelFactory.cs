/*
 * Holds the factories and vendor services shared by all Frnt device view models and rejects null
 * for any of them at construction. Create combines them with a per-device node, status and
 * topology. The DeviceViewModel constructor then checks those three per-call arguments.
 */
using System;
using VendorBranding;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services.TaldeVik.Frnt;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Frnt
{
    public class ViewModelFactory : IViewModelFactory
    {
        private readonly ICouplingViewModelFactory m_couplingViewModelFactory;
        private readonly IPortViewModelFactory m_portViewModelFactory;
        private readonly IVendor m_vendor;
        private readonly IDeviceDescriptionFactory m_deviceDescriptionFactory;

        public ViewModelFactory(ICouplingViewModelFactory couplingViewModelFactory, IPortViewModelFactory portViewModelFactory, IVendor vendor, IDeviceDescriptionFactory deviceDescriptionFactory)
        {
            if (couplingViewModelFactory == null) throw new ArgumentNullException("couplingViewModelFactory");
            if (portViewModelFactory == null) throw new ArgumentNullException("portViewModelFactory");
            if (vendor == null) throw new ArgumentNullException("vendor");
            if (deviceDescriptionFactory == null) throw new ArgumentNullException("deviceDescriptionFactory");

            m_couplingViewModelFactory = couplingViewModelFactory;
            m_portViewModelFactory = portViewModelFactory;
            m_vendor = vendor;
            m_deviceDescriptionFactory = deviceDescriptionFactory;
        }

        public IDeviceViewModel Create(IVendorDeviceNode networkNode, Status status, ITopology topology)
        {
            // Every device built by one factory shares the same coupling and port factories,
            // vendor and description factory. Only the node, status and topology differ per call.
            return new DeviceViewModel(networkNode, status, m_couplingViewModelFactory, m_portViewModelFactory, topology, m_vendor, m_deviceDescriptionFactory);
        }
    }
}
