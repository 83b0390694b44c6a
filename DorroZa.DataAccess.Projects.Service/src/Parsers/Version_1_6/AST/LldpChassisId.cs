/*
 * Pairs an LLDP chassis ID type with its value kept as text.
 */
namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_1_6.AST
{
    public class LldpChassisId
    {
        public LldpChassisIdType Type { get; set; }
        public string Value { get; set; }
    }
}
