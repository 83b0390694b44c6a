/*
 * Creates physical connections; the DorroZaConnection constructor rejects a null source, target or
 * target device port.
 */
namespace DorroZa.Models.PhysicalNetwork
{
    public class DorroZaConnectionFactory : IDorroZaConnectionFactory
    {
        public IDorroZaConnection Create(IDorroZaNode source, IDeviceNode target, IPort targetDevicePort)
        {
            return new DorroZaConnection(source, target, targetDevicePort);
        }
    }
}
