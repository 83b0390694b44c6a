/*
 * Builds a CLI script command for a vendor device from a single commands string.
 */
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Commands
{
    public interface ICliScriptCommandFactory
    {
        ICliScriptCommand Create(IVendorDeviceNode device, string commands);
    }
}
