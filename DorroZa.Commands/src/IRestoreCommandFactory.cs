/*
 * Builds a restore command that pairs a vendor device with the ConfigurationInfo to restore.
 */
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Commands
{
    public interface IRestoreCommandFactory
    {
        ICommand Create(IVendorDeviceNode node, ConfigurationInfo config);
    }
}
