namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_1_0.AST
{
    /// <summary>
    /// One port of a device as held in a version 1.0 project file; PortId is the raw MAC text.
    /// </summary>
    public class Port
    {
        public string PortId { get; set; }
        public string Description { get; set; }
        public string Type { get; set; }
        public string Speed { get; set; }
        public string Duplex { get; set; }
        public int PortNumber { get; set; }
        public int InterfaceIndex { get; set; }
    }
}
