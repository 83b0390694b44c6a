/*
 * An edge between two template devices that also names the typed port used at each end.
 */
using Common = DorroZa.Common;
using QuikGraph;
using PhysicalNetwork = DorroZa.Models.PhysicalNetwork;
using ProjectTemplates = DorroZa.Models.ProjectTemplates;

namespace DorroZa.Models.ProjectTemplates
{
    public interface IConnection : IEdge<IDevice>
    {
        Common.TypedSinglePortName SourcePort { get; }
        Common.TypedSinglePortName TargetPort { get; }
    }
}
