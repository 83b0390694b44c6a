/*
 * Creates an aggregate connection between two device nodes, both annotated as non-null.
 */
using JetBrains.Annotations;
using Common = DorroZa.Common;

namespace DorroZa.Models.PhysicalNetwork
{
    public interface IAggregatePortConnectionFactory
    {
        IAggregatePortConnection Create([Escape, NotNull] IDeviceNode source, [Escape, NotNull] IDeviceNode target);
    }
}
