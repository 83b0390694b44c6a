/*
 * Builds a device descriptor by asking the injected measurement descriptor factory for the
 * device's descriptors. It then wraps them together with the device. The experimental flag is
 * passed through unchanged.
 */
using System;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Diagnostics.Descriptors
{
    public class DeviceDescriptorFactory : IDeviceDescriptorFactory
    {
        private readonly IMeasurementDescriptorFactory m_measurementDescriptorFactory;

        public DeviceDescriptorFactory(IMeasurementDescriptorFactory measurementDescriptorFactory)
        {
            if (measurementDescriptorFactory == null)
            {
                throw new System.ArgumentNullException("measurementDescriptorFactory");
            }

            m_measurementDescriptorFactory = measurementDescriptorFactory;
        }
        /// <summary>
        /// The measurement factory is called before the DeviceDescriptor constructor checks device
        /// for null, so a null device reaches that factory first.
        /// </summary>
        public IDeviceDescriptor Create(IKnownDeviceNode device, bool enableExperimentalFeatures)
        {
            return new DeviceDescriptor(device, m_measurementDescriptorFactory.Create(device, enableExperimentalFeatures));
        }
    }
}
