namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_1_1.AST
{
    /// <summary>
    /// One port of a device, with its LLDP identity and the raw text values from the file.
    /// </summary>
    public class Port
    {
        public LldpPortId LldpPortId { get; set; }
        public string Description { get; set; }
        public string Type { get; set; }
        public string Speed { get; set; }
        public string Duplex { get; set; }
        public int PortNumber { get; set; }
        public int InterfaceIndex { get; set; }
    }
}
