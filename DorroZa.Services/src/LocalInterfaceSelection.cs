/*
 * Keeps the selected local interface address in a plain auto-property, with no validation or
 * change notification.
 */
using DorroZa.Common;

namespace DorroZa.Services
{
    public class LocalInterfaceSelection : ILocalInterfaceSelection
    {
        public CidrAddress CurrentInterfaceAddress { get; set; }
    }
}
