/*
 * Records which template device, and which typed port on it, the DorroZa connection attaches to.
 */
using Common = DorroZa.Common;
using PhysicalNetwork = DorroZa.Models.PhysicalNetwork;
using ProjectTemplates = DorroZa.Models.ProjectTemplates;

namespace DorroZa.Models.ProjectTemplates
{
    public interface IDorroZaConnection
    {
        IDevice Device { get; }
        Common.TypedSinglePortName Port { get; }
    }
}
