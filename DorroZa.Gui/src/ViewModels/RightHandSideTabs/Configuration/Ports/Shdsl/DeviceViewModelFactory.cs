/*
 * Creates SHDSL device view models, giving each one the port view model factory it received at
 * construction. That factory must not be null.
 */
using System;

using JetBrains.Annotations;

using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services.TaldeVik.Shdsl;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Ports.Shdsl
{
    public class DeviceViewModelFactory : IDeviceViewModelFactory
    {
        [NotNull]
        private readonly IPortViewModelFactory m_portViewModelFactory;

        public DeviceViewModelFactory([NotNull] IPortViewModelFactory portViewModelFactory)
        {
            if (portViewModelFactory == null)
                throw new ArgumentNullException("portViewModelFactory");
            m_portViewModelFactory = portViewModelFactory;
        }

        public IDeviceViewModel Create(IVendorDeviceNode deviceNode, Status status)
        {
            // Argument checks for the node and status happen in the DeviceViewModel constructor.
            return new DeviceViewModel(deviceNode, m_portViewModelFactory, status);
        }
    }
}
