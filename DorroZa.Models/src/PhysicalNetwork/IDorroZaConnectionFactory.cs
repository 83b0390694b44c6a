/*
 * Creates a DorroZa connection to a given port of a target device.
 */
namespace DorroZa.Models.PhysicalNetwork
{
    public interface IDorroZaConnectionFactory
    {
        IDorroZaConnection Create(IDorroZaNode source, IDeviceNode target, IPort targetDevicePort);
    }
}
