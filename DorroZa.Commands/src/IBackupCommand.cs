/*
 * A backup command that exposes its target device and the ConfigurationInfo it produced, alongside
 * its bool result.
 */
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Commands
{
    public interface IBackupCommand : ICommand<bool>
    {
        IDeviceNode TargetObject { get; }
        ConfigurationInfo Result { get; }
    }
}
