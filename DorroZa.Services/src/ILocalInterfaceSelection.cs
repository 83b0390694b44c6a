/*
 * Exposes the CIDR address of the currently selected local interface, readable and settable.
 */
using DorroZa.Common;

namespace DorroZa.Services
{
    public interface ILocalInterfaceSelection
    {
        CidrAddress CurrentInterfaceAddress { get; set; }
    }
}
