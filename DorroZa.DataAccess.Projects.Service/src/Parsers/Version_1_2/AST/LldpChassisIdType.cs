/*
 * The version 1.2 copy of the chassis ID subtypes, a distinct type, so moving values between
 * versions needs a cast.
 */
namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_1_2.AST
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
