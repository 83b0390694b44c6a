namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_1_5.AST
{
    /// <summary>
    /// Values 0..7 match the LLDP port ID subtypes; the numbers are what the file stores, so keep
    /// them unchanged.
    /// </summary>
    public enum LldpPortIdType
    {
        Reserved = 0,

        InterfaceAlias = 1,

        PortComponent = 2,

        MacAddress = 3,

        NetworkAddress = 4,

        InterfaceName = 5,

        AgentCircuitId = 6,

        LocallyAssigned = 7
    }
}
