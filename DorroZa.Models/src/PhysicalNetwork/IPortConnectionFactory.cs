/*
 * Creates a port connection with an initial up state between two ports annotated as non-null.
 */
using JetBrains.Annotations;
using PhysicalNetworkExceptions = DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Models.PhysicalNetwork
{
    public interface IPortConnectionFactory
    {
        IPortConnection Create(
            bool up,
            [Escape, NotNull] IPort sourcePort,
            [Escape, NotNull] IPort targetPort
        );
    }
}
