/*
 * Pairs an LLDP port ID type with its value kept as text.
 */
namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_1_6.AST
{
    using Common;

    public class LldpPortId
    {
        public LldpPortIdType Type { get; set; }
        public string Value { get; set; }
    }
}
