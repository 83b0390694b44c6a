/*
 * Describes one port of a Device: LLDP port ID, name, type, number, interface index, physical
 * layer, a manually-added flag, and speed and duplex.
 */
namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_1_6.AST
{
    using Common;

    public class Port
    {
        public LldpPortId LldpPortId { get; set; }
        public BasePortName PortName { get; set; }
        public PortType PortType { get; set; }
        /// <summary>
        /// Speed and duplex are kept as plain strings rather than parsed values.
        /// </summary>
        public string Speed { get; set; }
        public string Duplex { get; set; }
        public int PortNumber { get; set; }
        public int InterfaceIndex { get; set; }
        public bool IsManuallyAdded { get; set; }
        public PhysicalLayer PhysicalLayer { get; set; }
    }
}
