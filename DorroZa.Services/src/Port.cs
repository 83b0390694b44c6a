/*
 * Holds what is known about one switch port: its LLDP chassis and port IDs, name, number,
 * interface index, type and physical layer. ToString leaves out the interface index and physical
 * layer.
 */
using DorroZa.Common;

namespace DorroZa.Services
{
    public class Port
    {
        public LldpChassisId ChassisId { get; set; }
        public PortType PortType { get; set; }
        public BasePortName PortName { get; set; }
        public int PortNumber { get; set; }
        public LldpPortId PortId { get; set; }
        public int InterfaceIndex { get; set; }

        public PhysicalLayer PhysicalLayer { get; set; }

        public override string ToString()
        {
            return string.Format("Port description: {0}, Port number: {1}, Port id: {2}, ChassisId: {3}, Type: {4}", PortName, PortNumber, PortId, ChassisId, PortType);
        }
    }
}
