/*
 * Creates DeviceViewModel instances that share one vendor and one device description factory, both
 * null-checked once here.
 */
using System;
using VendorBranding;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.Common
{
    public class DeviceViewModelFactory : IDeviceViewModelFactory
    {
        private readonly IVendor m_vendor;
        private readonly IDeviceDescriptionFactory m_deviceDescriptionFactory;

        public DeviceViewModelFactory(IVendor vendor, IDeviceDescriptionFactory deviceDescriptionFactory)
        {
            if (vendor == null) throw new ArgumentNullException("vendor");
            if (deviceDescriptionFactory == null) throw new ArgumentNullException("deviceDescriptionFactory");

            m_vendor = vendor;
            m_deviceDescriptionFactory = deviceDescriptionFactory;
        }

        public IDeviceViewModel Create(ISortableDeviceListViewModel parentList, IKnownDeviceNode node)
        {
            // Passes a null validator, so only the built-in field checks apply.
            return new DeviceViewModel(parentList, node, m_vendor, null, m_deviceDescriptionFactory);
        }

        /// <summary>
        /// The validator runs after the built-in checks pass and receives the view model and the
        /// property name. Its return value is the error text.
        /// </summary>
        public IDeviceViewModel Create(ISortableDeviceListViewModel parentList, IKnownDeviceNode node, Func<IDeviceViewModel, string, string> propertyValidator)
        {
            return new DeviceViewModel(parentList, node, m_vendor, propertyValidator, m_deviceDescriptionFactory);
        }
    }
}
