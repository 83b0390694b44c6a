/*
 * Declares turning a trap OID and its bindings into a TrapId.
 */
using SnmpSharpNet;

namespace DorroZa.Services
{
    public interface ISnmpTrapParser
    {
        TrapId Parse(Oid trapOid, VbCollection vbCollection);
    }
}
