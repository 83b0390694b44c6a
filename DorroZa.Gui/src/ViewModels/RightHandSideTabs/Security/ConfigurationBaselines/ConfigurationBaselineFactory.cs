/*
 * Builds a configuration baseline for a device from three things: that device, the given backup
 * service, and a device reference that the injected reference factory makes for the same device. A
 * new reference is made on every call to Create.
 */
using System;
using DorroZa.Models.Extensions;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services.Backup;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.ConfigurationBaselines
{
    public class ConfigurationBaselineFactory : IConfigurationBaselineFactory
    {
        private readonly IDeviceReferenceFactory m_deviceReferenceFactory;

        public ConfigurationBaselineFactory(IDeviceReferenceFactory deviceReferenceFactory)
        {
            if (deviceReferenceFactory == null) throw new ArgumentNullException(nameof(deviceReferenceFactory));
            m_deviceReferenceFactory = deviceReferenceFactory;
        }

        public IConfigurationBaseline Create(IVendorDeviceNode device, IService backup)
        {
            return new ConfigurationBaseline(device, backup, m_deviceReferenceFactory.Create(device));
        }
    }
}
