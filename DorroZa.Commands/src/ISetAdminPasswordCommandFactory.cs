/*
 * Builds a command that sets the given admin password on a vendor device.
 */
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Commands
{
    public interface ISetAdminPasswordCommandFactory
    {
        ICommand Create(IVendorDeviceNode vendorDeviceNode, string password);
    }
}
