/*
 * Declares a device port: its base name, port type, LLDP port id and an integer interface index.
 */
using DorroZa.Common;

namespace DorroZa.ApplicationServices.Alarms
{
    public interface IPort
    {
        BasePortName Name { get; }
        PortType PortType { get; }
        LldpPortId PortId { get; }
        int TaldeVikInterfaceIndex { get; }
    }
}
