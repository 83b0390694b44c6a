/*
 * Declares reading 802.1X settings for many vendor devices at once, returned keyed by device, and
 * writing back a settings map keyed by device.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services.TaldeVik.Security.PortAccess8021x;

namespace DorroZa.ApplicationServices.Security.PortAccess
{
    public interface IService
    {
        Task<IDictionary<IVendorDeviceNode, Settings>> Get8021XSettings(IEnumerable<IVendorDeviceNode> devices);

        Task Set8021XSettings(
            IDictionary<IVendorDeviceNode, Settings> settingsPerDevice);
    }
}
