/*
 * Builds an IDeviceDescription for a device node by wrapping that node in a new DeviceDescription
 * on every call.
 */
using VendorBranding;

namespace DorroZa.Models.PhysicalNetwork
{

    #region Classes

    public class DeviceDescriptionFactory : IDeviceDescriptionFactory
    {
        #region Public Methods

        public IDeviceDescription Create(IDeviceNode deviceNode)
        {
            return new DeviceDescription(deviceNode);
        }
        #endregion

    }

    #endregion

}
