/*
 * Makes a DeviceBaseline for a device, pairing the device with a configuration baseline from the
 * configuration baseline factory. One backup service, given at construction, is shared by every
 * baseline this factory makes. Both dependencies are required, so the factory always has a backup
 * service to pass on.
 */
using System;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services.Backup;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.ConfigurationBaselines
{
    public class DeviceBaselineFactory : IDeviceBaselineFactory
    {
        private readonly IConfigurationBaselineFactory m_configurationBaselineFactory;
        private readonly IService m_backup;

        public DeviceBaselineFactory(IConfigurationBaselineFactory configurationBaselineFactory, IService backup)
        {
            if (configurationBaselineFactory == null) throw new ArgumentNullException(nameof(configurationBaselineFactory));
            if (backup == null) throw new ArgumentNullException(nameof(backup));

            m_configurationBaselineFactory = configurationBaselineFactory;
            m_backup = backup;
        }

        public IDeviceBaseline Create(IVendorDeviceNode device)
        {
            return new DeviceBaseline(device, m_configurationBaselineFactory.Create(device, m_backup));
        }
    }
}
