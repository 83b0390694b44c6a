using DorroZa.Common;

namespace DorroZa.Services
{
    /// <summary>
    /// The local interface address currently selected.
    /// </summary>
    public interface ILocalInterfaceSelection
    {
        CidrAddress CurrentInterfaceAddress { get; set; }
    }
}
