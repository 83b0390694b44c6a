/*
 * The LLDP chassis ID subtype codes for version 1.1, numbered 0 to 7 as in IEEE 802.1AB.
 */
namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_1_1.AST
{
    public enum LldpChassisIdType
    {
        Reserved = 0,

        ChassisComponent =  1,

        InterfaceAlias = 2,

        PortComponent = 3,

        MacAddress = 4,

        NetworkAddress = 5,

        InterfaceName = 6,

        LocallyAssigned = 7
    }
}
